using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    /// <summary>
    /// Shows one game: the image of its resource type, its name, rating and install counts. A
    /// click is reported to the manager and opens the game's store page.
    /// </summary>
    public class PromotDetailFillItem : MonoBehaviour
    {
        public PromotResponseBodyGameInfoAndResource gameInfo;
        public List<string> resource_ids = new List<string>();

        public PromotResourceType resourceType = PromotResourceType.Icon;
        public Image image;
        public Text nameText;
        public Text ratingCountText;
        public Text installCountText;
        public List<GameObject> freeDownloadFlags = new List<GameObject>();

        public PromotClickEvent clickEvent = new PromotClickEvent();

        PromotResourceInfoLoader loader;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public void FillInfo(PromotResponseBodyGameInfoAndResource info)
        {
            gameInfo = info;
            PromotResponseBodyResourceInfo resourceInfo = info.GetResource(resourceType);
            // A new list, since events already queued share the old one.
            resource_ids = new List<string>();
            if (resourceInfo != null)
            {
                resource_ids.Add(resourceInfo.resource_id);
            }
            loader = PromotSystemManagers.Instance().GetResourceLoader(true, resourceInfo);

            SetText(nameText, info.name);
            SetText(ratingCountText, info.GetRatingCountShowString());
            SetText(installCountText, info.GetInstallCountShowString());
            SetActive(freeDownloadFlags, info.IsFreeDownload());
            FreshImage();
        }

        void Update()
        {
            FreshImage();
        }

        /// <summary>
        /// Shows the loader's sprite once it is loaded; a failed loader is loaded again after the
        /// manager's reconnect delay.
        /// </summary>
        void FreshImage()
        {
            if (loader == null)
            {
                return;
            }
            if (loader.state == PromotResourceInfoLoaderState.Failed)
            {
                PromotSystemManagers.Instance().StartReLoadFailResourceDatas(loader);
            }
            if (image != null)
            {
                image.sprite = loader.GetSprite();
            }
        }

        //點擊
        public void Click()
        {
            clickEvent.Invoke(this);
            PromotSystemManagers.Instance().AddClickEvent(this);
            PromotPlatForm.OpenMarketPage(gameInfo.url);
        }

        public void SendDisplayedPromotEvent(bool isLast)
        {
            PromotSystemManagers.Instance().AddDisplayedEvent(this, isLast);
        }

        static void SetText(Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }

        public static void SetActive(List<GameObject> list, bool active)
        {
            for (int i = 0; i < list.Count; i++)
            {
                SetActive(list[i], active);
            }
        }

        /// <summary>
        /// Skips null objects and changes only those whose state differs.
        /// </summary>
        public static void SetActive(GameObject item, bool active)
        {
            if (item != null && item.activeSelf != active)
            {
                item.SetActive(active);
            }
        }
    }
}
