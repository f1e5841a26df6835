/*
 * Serializable pair of banner position and banner type; the parameterless constructor defaults to
 * Top and Banner.
 */
using System;

namespace PromotSystem
{
    [Serializable]
    public class PromotBannerShowOptions
    {
        public PromotBannerPosition Position;
        public PromotBannerType Size;

        public PromotBannerShowOptions()
        {
            Position = PromotBannerPosition.Top;
            Size = PromotBannerType.Banner;
        }

        public PromotBannerShowOptions(PromotBannerPosition targetPosition, PromotBannerType targetSize)
        {
            Position = targetPosition;
            Size = targetSize;
        }
    }
}
