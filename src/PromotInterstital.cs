namespace PromotSystem
{
    //插頁廣告
    public class PromotInterstital : PromotItem
    {
        protected override bool IsPromotInfoReady()
        {
            return PromotSystemManagers.Instance().IsPromotInterstitialReady();
        }

        protected override PromotResponseBodyGameInfoAndResource GetPromotInfo(PromotResponseBodyGameInfoAndResource cullItem)
        {
            return PromotSystemManagers.Instance().GetPromotInterstitialInfo(cullItem);
        }
    }
}
