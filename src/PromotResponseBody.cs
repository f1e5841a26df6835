/*
 * Shapes of the promotion server's replies and the client-side state built from them. Replies are
 * parsed with JsonCustom.ToObject, whose importers let quoted numbers fill the bool, double and
 * PromotResourceType fields here. When called, CheckAndFixNullError replaces missing lists with
 * empty ones and decodes &amp; in game names. Resources are wrapped in PromotResourceInfoLoader
 * objects, grouped by resource type, which track request state, accept MD5-checked bytes and build
 * a sprite on demand. GetGameInfoRequest describes a queued game-info request with its callback.
 */
using System;
using System.Collections.Generic;
namespace PromotSystem
{
    #region 一般
    [Serializable]
    public class PromotResponseBodyMessage
    {
        //返回结果code (状态码), msg (描述)
        public string code;
        public string msg;

        public override string ToString()
        {
            return ResponeState();
        }
        public string ResponeState()
        {
            // Formats the reply as {code,msg}, so code 200 with msg ok gives {200,ok}.
            return "{" + code + "," + msg + "}";
        }

        //兼容以前的错误数据格式  兼容不到位正式用比较麻烦
        public virtual void CheckAndFixNullError()
        {

        }
    }


    [Serializable]
    public class PromotResponseBodyPromotFlag : PromotResponseBodyMessage
    {
        public bool enable_promote_other;
        public string account_url;
        public string game_url;
    }


    /// <summary>
    /// 返回结果code (状态码), msg (描述), games (游戏结果集)
    /// </summary>
    [Serializable]
    public class PromotResponseBodyOnPromotGames : PromotResponseBodyMessage
    {
        public List<PromotResponseBodyGameInfoAndResource> inner_games = new List<PromotResponseBodyGameInfoAndResource>();
        public List<PromotResponseBodyGameInfoAndResource> ext_games = new List<PromotResponseBodyGameInfoAndResource>();
        /// <summary>
        /// Both lists are made non-null before each game is normalized, so they can be iterated
        /// without null checks.
        /// </summary>
        public override void CheckAndFixNullError()
        {
            if (inner_games == null)
            {
                inner_games = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(inner_games);
            if (ext_games == null)
            {
                ext_games = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(ext_games);
        }
    }

    /// <summary>
    /// 返回结果code (状态码), msg (描述), games (游戏结果集),首次载入接口使用
    /// </summary>
    [Serializable]
    public class PromotResponseBodyUnPromotGames : PromotResponseBodyMessage
    {
        public List<PromotResponseBodyGameInfoAndResource> games = new List<PromotResponseBodyGameInfoAndResource>();
        public override void CheckAndFixNullError()
        {
            if (games == null)
            {
                games = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(games);
        }
    }
    /// <summary>
    /// 返回结果code (状态码), msg (描述), resultcode (内容), 后续载入使用
    /// </summary>
    [Serializable]
    public class PromotResponseBodyAdditionPromotGames : PromotResponseBodyMessage
    {
        public List<PromotResponseBodyGameInfoAndResource> results = new List<PromotResponseBodyGameInfoAndResource>();
        public override void CheckAndFixNullError()
        {
            if (results == null)
            {
                results = new List<PromotResponseBodyGameInfoAndResource>();
            }
            PromotResponseBodyGameInfoAndResource.CheckAndFixNullError(results);
        }
    }
    #endregion

    #region  游戏信息
    /// <summary>
    ///  "game_id": "b525490ef1b7526505667caf5824e1bd",
    ///  "price": "1000",
    /// </summary>
    [Serializable]
    public class PromotResponseBodyGameInfo
    {
        public string name;
        public string game_id;
        public string price;
        public string url;
        public bool interstitial;
        public string install;
        public double rating_value;
        public string rating_count;
        /// <summary>
        /// An empty or missing price means free; any text, even "0", counts as paid.
        /// </summary>
        public bool IsFreeDownload()
        {
            return string.IsNullOrEmpty(price);
        }
        /// <summary>
        /// (2232)  闭合括号
        /// </summary>
        public string GetRatingCountShowString()
        {
            // An empty count gives an empty string, so nothing is shown; "2232" gives "(2232)".
            if (string.IsNullOrEmpty(rating_count))
            {
                return "";
            }
            return string.Format("({0})", rating_count);
        }
        /// <summary>
        /// (2232)  闭合括号
        /// </summary>
        public string GetInstallCountShowString()
        {
            if (string.IsNullOrEmpty(install))
            {
                return "";
            }
            string targetValue = install;
            // A range keeps only its lower bound, so "1000 - 5000" gives "(1000)". Text without a
            // dash is wrapped whole.
            if (targetValue.Contains("-"))
            {
                targetValue = targetValue.Substring(0, targetValue.IndexOf("-"));
                targetValue = targetValue.Trim();
            }
            return string.Format("({0})", targetValue);
        }
        public override string ToString()
        {
            return string.Format("{0}, {1}, {2}", game_id, name, url, interstitial);
        }
    }

    /// <summary>
    ///  "game_id": "aa98e51f225c5832db27d0461e8a2a8c",
    /// 		"resources": [
    ///			{
    ///				"resource_id": "2",
    ///				"resource_type": "3",
    ///				"name": "",
    ///				"size": "",
    ///				"md5": "",
    ///				"url": ""
    /// 			},
    ///         ...........
    /// 
    /// 
    /// </summary>
    [Serializable]
    public class PromotResponseBodyGameInfoAndResource : PromotResponseBodyGameInfo
    {
        public List<PromotResponseBodyResourceInfo> resources = new List<PromotResponseBodyResourceInfo>();

        /// <summary>
        /// Returns the first resource of the requested type. It returns null with an error log when
        /// the list is missing, empty or has no resource of that type.
        /// </summary>
        public PromotResponseBodyResourceInfo GetResource(PromotResourceType resource_type)
        {
            if (resources == null || resources.Count == 0)
            {
                PromotDebug.LogError(name + " Empty Resource List, Require " + resource_type.ToString());
            }
            else
            {
                for (int i = 0; i < resources.Count; i++)
                {
                    if (resources[i].resource_type == resource_type)
                    {
                        return resources[i];
                    }
                }
                PromotDebug.LogError(name + " Not Find Target Resource type " + resource_type.ToString());
            }
            return null;
        }
        public override string ToString()
        {
            return base.ToString() + " " + resources.Count;
        }
        

        /// <summary>
        /// This is not an override, because this type derives from the game info class and not the
        /// message class. The reply classes reach it through the static list version below.
        /// </summary>
        public void CheckAndFixNullError()
        {
            try
            {
               
                // Decodes only the &amp; entity, so "A &amp; B" becomes "A & B".
                if(!string.IsNullOrEmpty(name) && name.Contains("&amp;"))
                {
                    name = name.Replace("&amp;", "&");
                }
                if (resources == null)
                {
                    resources = new List<PromotResponseBodyResourceInfo>();
                }
            }
            catch(Exception e)
            {
                PromotDebug.LogError(" CheckAndFixNullError " + name + " Exception " + e.Message);
            }
        }
        /// <summary>
        /// A null or empty list is left alone. An exception from any item ends the loop; it is
        /// logged, and the items after it are not processed.
        /// </summary>
        public static void CheckAndFixNullError(List<PromotResponseBodyGameInfoAndResource> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                {
                    return;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].CheckAndFixNullError();
                }
            }
            catch (Exception e)
            {
                PromotDebug.LogError("List CheckAndFixNullError  Exception " + e.Message);
            }
        }
    }

    /// <summary>
    /// "resources": [
    ///			{
	///				"resource_id": "2",
	///				"resource_type": "3",
	///				"name": "loading",
	///				"size": "110",
	///				"md5": "",
	///				"url": ""
    /// 			},
    /// 			{
	///				"resource_id": "3",
	///				"resource_type": "7",
	///				"name": "",
	///				"size": "110",
	///				"md5": "",
	///				"url": ""
    /// 			},
    /// 			{
	///				"resource_id": "",
	///				"resource_type": "",
	///				"name": "",
	///				"size": "",
	///				"md5": "",
	///				"url": ""
    /// 			}
	///		],
    /// </summary>
    [Serializable]
    public class PromotResponseBodyResourceInfo
    {
        //"resource_id"
        public string resource_id;
        //"resource_type"
        public PromotResourceType resource_type;
        //"name"
        public string name;

        //"size"                  
        public string size;
        //"md5"
        public string md5;
        //"url"
        public string url;

        public override string ToString()
        {
            return string.Format("({0},{1},{2})", resource_id, resource_type.ToString(), url);
        }
        public string Info()
        {
            return string.Format("({0},{1},{2})", name, size, resource_type.ToString());
        }



    }
    #endregion

    #region 服务器端推广图标相关
    [Serializable]
    public class PromotResourceInfoLoaderArray
    {
        public PromotResourceType resourceType;
        public List<PromotResourceInfoLoader> loaders = new List<PromotResourceInfoLoader>();
        public PromotResourceInfoLoaderArray(PromotResourceType resourceType)
        {
            this.resourceType = resourceType;
        }
        /// <summary>
        /// Returns the loader list for a resource type, or appends a new empty group and returns
        /// its list. This gives one group per type, in the order the types are first asked for.
        /// </summary>
        public static List<PromotResourceInfoLoader> GetLoaders(ref List<PromotResourceInfoLoaderArray> list, PromotResourceType resourceType)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].resourceType == resourceType)
                {
                    return list[i].loaders;
                }
            }
            var info = new PromotResourceInfoLoaderArray(resourceType);
            list.Add(info);
            return info.loaders;
        }
    }

    [Serializable]
    public class PromotResourceInfoLoader
    {
        public bool InRequesting
        {
            get
            {
                // Both the immediate and the delayed request states count as in progress.
                return state == PromotResourceInfoLoaderState.InRequesting || state == PromotResourceInfoLoaderState.DelayInRequesting;
            }
        }
        public PromotResourceInfoLoaderState state;
        public PromotResponseBodyResourceInfo resourceInfo;
        UnityEngine.Sprite _sprite;
        byte[] data;
        public void SetData(byte[] array)
        {
            // Accepts the bytes when they are null, when no MD5 is listed, or when the hash
            // matches. Otherwise the data is dropped and an error is logged.
            if (array == null || string.IsNullOrEmpty(resourceInfo.md5) || CheckMd5(array, resourceInfo.md5))
            {
                data = array;
            }
            else
            {
                PromotDebug.LogError("Error Data File MD5" + resourceInfo.ToString());
                data = null;
            }
        }

        /// <summary>
        /// 检测数据和MD5码是否匹配
        /// </summary>
        /// <param name="bs">数据</param>
        /// <param name="fileMd5Value">MD5码</param>
        public static bool CheckMd5(byte[] bs, string fileMd5Value)
        {
            using System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] retVal = md5.ComputeHash(bs);
            string result = "";
            // Builds lowercase hex, two digits per byte, so the 16 MD5 bytes give 32 characters.
            // The comparison is ordinal and case-sensitive, so the expected value matches only in
            // lowercase.
            for (int i = 0; i < retVal.Length; i++)
            {
                result += Convert.ToString(retVal[i], 16).PadLeft(2, '0');
            }

            return string.Equals(fileMd5Value, result.PadLeft(32, '0'));
        }

        public PromotResourceInfoLoader(PromotResponseBodyResourceInfo resourceInfo)
        {
            this.resourceInfo = resourceInfo;
            state = PromotResourceInfoLoaderState.None;
        }
        /// <summary>
        /// Reuses this loader for another resource, clearing the cached sprite, the bytes and the
        /// state so nothing from the old resource remains.
        /// </summary>
        public void ResetInfo(PromotResponseBodyResourceInfo resourceInfo)
        {
            this.resourceInfo = resourceInfo;
            this._sprite = null;
            data = null;
            state = PromotResourceInfoLoaderState.None;
        }
        /// <summary>
        /// 获取资源的图像
        /// </summary>
        public UnityEngine.Sprite GetSprite()
        {
            // The sprite is built once and cached, and later calls return it until ResetInfo
            // clears it.
            if (_sprite != null)
            {
                return _sprite;
            }
            // Before Success there is nothing to decode, so null is returned and the state is left
            // as it is.
            if (state == PromotResourceInfoLoaderState.Success)
            {
                if (data != null && data.Length == 0)
                {
                    PromotDebug.LogError("Data Load Error with empty");
                    return _sprite;
                }
                try
                {
                    //创建图片对象，把读取数据填充进去    
                    UnityEngine.Texture2D texture = new UnityEngine.Texture2D(5125, 512, UnityEngine.TextureFormat.RGB24, false);
                    // LoadImage replaces the texture's size and contents with the decoded image,
                    // so the size passed to the constructor does not limit the result.
                    texture.LoadImage(data);
                    // The sprite covers the whole texture, with its pivot at the center.
                    _sprite = UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(0, 0, texture.width, texture.height), new UnityEngine.Vector2(0.5f, 0.5f));
                }
                catch (Exception e)
                {
                    // A decode failure marks the loader Failed and drops the bytes. Later calls
                    // then skip decoding and return null.
                    PromotDebug.LogError(resourceInfo.url + "except :" + e.Message);
                    _sprite = null;
                    data = null;
                    state = PromotResourceInfoLoaderState.Failed;
                }
            }
            return _sprite;
        }

        /// <summary>
        /// Matching is by resource_id, so the first loader with the same id is removed even if it
        /// is a different object. Returns whether one was found.
        /// </summary>
        public static bool RemoveWithCheck(ref List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            int index = IndexOf(list, infoLoader);
            if (index != -1)
            {
                list.RemoveAt(index);
            }
            return index != -1;
        }
        /// <summary>
        /// Skips the add when any loader in the list already has the same resource_id.
        /// </summary>
        public static void AddWithCheck(ref List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            if (!Contains(list, infoLoader))
            {
                list.Add(infoLoader);
            }
        }
        public static bool Contains(List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            return IndexOf(list, infoLoader) != -1;
        }

        public static int IndexOf(List<PromotResourceInfoLoader> list, PromotResourceInfoLoader infoLoader)
        {
            return IndexOf(list, infoLoader.resourceInfo);
        }
        public static int IndexOf(List<PromotResourceInfoLoader> list, PromotResponseBodyResourceInfo resourceInfo)
        {
            // Compares only resource_id strings, so the argument and every loader in the list need
            // a non-null resourceInfo.
            return list.FindIndex(x => x.resourceInfo.resource_id == resourceInfo.resource_id);
        }
        public override string ToString()
        {
            return string.Format("({0},{1})", resourceInfo != null ? resourceInfo.resource_id : "Null Resource Info", state.ToString());
        }
    }
    #endregion

    #region 请求队列相关
    [Serializable]
    public class GetGameInfoRequest
    {
        public delegate bool InvokRequestMethod(GetGameInfoRequest request);
        public UnityEngine.GameObject item;
        public System.Action<List<PromotResponseBodyGameInfoAndResource>> callback;
        public int targetIndex;
        public PromotResourceInfoLoaderState state;
        public bool isDone
        {
            get
            {
                // Done only on Success; a Failed request is neither done nor in progress.
                return state == PromotResourceInfoLoaderState.Success;
            }
        }
        public bool InRequesting
        {
            get
            {
                return state == PromotResourceInfoLoaderState.InRequesting || state == PromotResourceInfoLoaderState.DelayInRequesting;
            }
        }
    }
    #endregion
}
