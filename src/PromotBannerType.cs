/*
 * Lists the two banner kinds, a smart banner and a plain banner.
 */
namespace PromotSystem
{
    public enum PromotBannerType
    {
        SmartBanner,
        Banner,
    }
}
