/*
 * Names platforms with fixed numeric values, with Unknown held at minus one.
 */
namespace PromotSystem
{
    public enum PromotPlatformType
    {
        Unknown = -1,
        Android = 0,
        IOS = 1,
        Android_TapTap = 2,
    }
}
