namespace PromotSystem
{
    //全屏插頁廣告
    public class PromotFullScreenInterstital : PromotItem
    {
        protected override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotFullScreenInterstitialReady();
        }

        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotFullScreenInterstitialInfo(cullItem);
        }
    }
}
