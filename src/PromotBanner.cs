/*
 * Sizes and places a promotion banner in its canvas. FreshLayout takes the preset for the current
 * type from the list that matches the screen orientation. It derives the width from the
 * CanvasScaler reference width and pins the detail item to the top or bottom centre.
 * SetToTargetLayout and Load set type and position first and then call FreshLayout, and readiness
 * and banner data come from the PromotSystemManagers singleton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    //從促銷模組取得促銷項目
    public class PromotBanner : PromotItem
    {

        /// <summary>
        /// When this is left empty, the getter searches this object and its parents and caches what
        /// it finds; FreshLayout needs one to be found.
        /// </summary>
        [SerializeField]
        private CanvasScaler _canvasScaler;
        public CanvasScaler canvasScaler
        {
            get
            {
                if (_canvasScaler == null)
                {
                    _canvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
                }

                return _canvasScaler;
            }
        }

        [SerializeField]
        List<PromotBannerSizePreset> bannerSizeLandscapePreset = new List<PromotBannerSizePreset>();

        [SerializeField]
        List<PromotBannerSizePreset> bannerSizePortraitPreset = new List<PromotBannerSizePreset>();

        [Serializable]
        private class PromotBannerSizePreset
        {
            public PromotBannerType type = PromotBannerType.Banner;
            public float lengthRation = 0.6f;
            public float heightPreset = 100;

            /// <summary>
            /// Returns the first preset of the given type, so any later duplicates are ignored.
            /// Returns null when none matches, which FreshLayout logs instead of laying out.
            /// </summary>
            public static PromotBannerSizePreset GetSizePreset(List<PromotBannerSizePreset> list, PromotBannerType type)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].type == type)
                        return list[i];
                }

                return null;
            }

            public Vector2 GetBannerSize(float canvasWidth)
            {
                // The width is cut to an integer before scaling, so 1080.5 with lengthRation 0.6
                // gives 648; the height is the fixed preset value.
                return new Vector2((int)canvasWidth * lengthRation, heightPreset);
            }
        }


        [SerializeField]
        PromotBannerType nowType;

        [SerializeField]
        PromotBannerPosition nowPosition;


        List<PromotBannerSizePreset> bannerSizePreset
        {
            get
            {
                // Only Portrait picks the portrait list, and screenOrientation returns nothing but
                // Portrait or Landscape.
                if (PromotCanvasOrientation.screenOrientation == ScreenOrientation.Portrait)
                    return bannerSizePortraitPreset;
                else
                    return bannerSizeLandscapePreset;
            }
        }

        [ContextMenu("FreshLayout")]
        public void FreshLayout()
        {
            var sizePreset = PromotBannerSizePreset.GetSizePreset(bannerSizePreset, nowType);

            PromotDebug.Log(string.Format("Type {0}, Position {1}",nowType,nowPosition),this.gameObject);

            if (sizePreset != null)
            {
                Vector2 bannerSize = sizePreset.GetBannerSize(canvasScaler.referenceResolution.x);
                detailItem.rectTransform.pivot = Vector2.one * 0.5f;
                PromotDebug.Log(gameObject.name + " -> banner size :" + bannerSize, detailItem.gameObject);

                detailItem.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bannerSize.x);
                detailItem.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bannerSize.y);
                // With the centred pivot, moving by half the height puts the banner's outer edge
                // on the canvas edge. Height 100 gives -50 under a top anchor or +50 over a bottom
                // anchor.
                float posOffsetY = 0.5f * bannerSize.y;
                if (nowPosition == PromotBannerPosition.Top)
                {
                    posOffsetY *= -1f;
                    detailItem.rectTransform.anchorMin = new Vector2(0.5f, 1f);
                }
                else
                {
                    detailItem.rectTransform.anchorMin = new Vector2(0.5f, 0f);
                }
                detailItem.rectTransform.anchorMax = detailItem.rectTransform.anchorMin;
                detailItem.rectTransform.anchoredPosition = Vector2.up * posOffsetY;
            }
            else
            {
                PromotDebug.Log("Not Such Type Banner:" + nowType, gameObject);
            }
        }

        public void SetToTargetLayout(PromotBannerType type, PromotBannerPosition position)
        {
            nowType = type;
            nowPosition = position;
            FreshLayout();
        }

        /// <summary>
        /// Display runs on the referenced item first, and the layout is applied to whatever
        /// instance the reference holds afterwards.
        /// </summary>
        public static void Load(ref PromotBanner item, PromotBannerType type, PromotBannerPosition position)
        {
            PromotItem.Display<PromotBanner>(ref item);

            item.SetToTargetLayout(type, position);
        }

        /// <summary>
        /// Both overrides pass the readiness check and the info lookup to the manager's
        /// banner-specific methods.
        /// </summary>
        protected override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotBannerReady();
        }

        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotBannerInfo(cullItem);
        }


    }
}
