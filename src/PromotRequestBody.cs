/*
 * Request and event bodies sent to the promotion server; JsonCustom.ToJson serializes them, so
 * their public field names become JSON keys. Platform and resource types are stored as strings of
 * their numeric values. Game-key bodies carry a bundle and a platform, resource bodies add the
 * requested resource types and optionally a page, and event bodies carry a device id with game and
 * resource ids.
 */
using System;
using System.Collections.Generic;
namespace PromotSystem
{
    #region 游戏请求相关
    /// <summary>
    /// 测试用的请求参数 类
    /// </summary>
    public class PromotRequestBodyExample
    {
        public string id1;
        public string id2;
        public PromotRequestBodyExample(string _bundle, PromotPlatformType _platform)
        {
            id1 = _bundle;
            // The platform is sent as its number in text, so a platform value of 1 becomes "1".
            id2 = ((int)_platform).ToString();
        }
    }

    /// <summary>
    /// 游戏标签  类
    /// </summary>
    public class PromotRequestBodyGameKey
    {
        public string bundle;
        public string platform;//PromotPlatformType
        public PromotRequestBodyGameKey(string _bundle, PromotPlatformType _platform)
        {
            bundle = _bundle;
            platform = ((int)_platform).ToString();
        }
    }

    /// <summary>
    /// 请求图标参数 类  v3
    /// </summary>
    public class PromotRequestBodyResourceType : PromotRequestBodyGameKey
    {
        /// <summary>
        /// Holds numeric strings such as "2" and "4", in the order the types were given.
        /// </summary>
        public List<string> resource_type = new List<string>();
        public PromotRequestBodyResourceType(string _bundle, PromotPlatformType _platform, params PromotResourceType[] _resource_type)
            : base(_bundle, _platform)
        {
            resource_type = JsonCustom.EnumIntToString(_resource_type);
        }
        /// <summary>
        /// Clears and refills the caller's list in place with numeric strings, so every reference
        /// to that list sees the new types.
        /// </summary>
        public static void SetResourceTypesJson(ref List<string> resource_type, params PromotResourceType[] _resource_type)
        {
            resource_type.Clear();
            for (int i = 0; i < _resource_type.Length; i++)
            {
                resource_type.Add(((int)_resource_type[i]).ToString());
            }
        }
    }
    /// <summary>
    ///     {
	///	    "platform": "1",
	///	    "resource_type": "2",
	///	    "page": "1"
	///     }
    /// </summary>
    public class PromotRequestBodyResourceTypeAndPage : PromotRequestBodyResourceType
    {
        public string page;
        public PromotRequestBodyResourceTypeAndPage(string _bundle, PromotPlatformType _platform, int _page, params PromotResourceType[] _resource_type) : base(_bundle, _platform, _resource_type)
        {
            // The page is sent as text, so page 1 becomes "1".
            page = _page.ToString();
        }
    }

    /// <summary>
    ///      {"game_id":"dab80cc28ec555efa8acee16625323b3","resource_type":[2, 4, 9, 10]},
    /// </summary>
    public class PromotRequestBodyGameResource
    {
        public string game_id;
        public PromotRequestBodyGameResource(string game_id, params PromotResourceType[] _resource_type)
            : this(game_id, JsonCustom.EnumIntToString(_resource_type))
        {

        }

        public List<string> resource_type = new List<string>();
        public PromotRequestBodyGameResource(string game_id, List<string> _resource_type)
        {
            this.game_id = game_id;
            // Stores the given list itself, not a copy, so later changes to that list show up in
            // this body.
            this.resource_type = _resource_type;
        }
    }

    /// <summary>
    ///  "game_ids": [
    ///                  {"game_id":"dab80cc28ec555efa8acee16625323b3","resource_type":[2, 4, 9, 10]},
    ///                  {"game_id":"dab80cc28ec555efa8acee16625323b4","resource_type":[2, 4]},
    ///                  {"game_id":"dab80cc28ec555efa8acee16625323b5","resource_type":[2, 4]}
    ///                ]
    /// </summary>
    public class PromotRequestBodyGameResourceList
    {
        public List<PromotRequestBodyGameResource> game_ids = new List<PromotRequestBodyGameResource>();

        public PromotRequestBodyGameResourceList(params PromotRequestBodyGameResource[] _game_ids)
        {
            // Entries stay in the order passed, and duplicates are kept.
            game_ids.Clear();
            game_ids.AddRange(_game_ids);
        }
    }

    #endregion



    #region  事件 信息
    [Serializable]
    public class PromotEventBodyPromotIDs
    {
        public string game_id;
        public List<string> resource_ids = new List<string>();

        public PromotEventBodyPromotIDs(PromotDetailFillItem item)
        {
            game_id = item.gameInfo.game_id;
            // Shares the fill item's list instead of copying it, so changes to either one show in
            // the other.
            resource_ids = item.resource_ids;
        }
    }
    [Serializable]
    public class PromotEventBodyDeviceAndPromotIds
    {
        public string device_id = "";
        public List<PromotEventBodyPromotIDs> info = new List<PromotEventBodyPromotIDs>();

        public PromotEventBodyDeviceAndPromotIds(string _device_id, params PromotEventBodyPromotIDs[] ids)
        {
            device_id = _device_id;
            // Appends the ids in the order passed.
            info.AddRange(ids);
        }
    }

    [Serializable]
    public class PromotEventBodyClientDevice : PromotRequestBodyGameKey
    {
        public string device_id = "";

        /// <summary>
        /// Adds a device id alongside the bundle and numeric platform inherited from the game key.
        /// </summary>
        public PromotEventBodyClientDevice(string _device_id, string _bundle, PromotPlatformType _platform) : base(_bundle, _platform)
        {
            device_id = _device_id;
        }

    }
    #endregion


}
