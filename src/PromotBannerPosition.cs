namespace PromotSystem
{
    /// <summary>
    /// 横幅位置
    /// </summary>
    public enum PromotBannerPosition
    {
        /// <summary>
        /// 顶部
        /// </summary>
        Top,
        /// <summary>
        /// 底部
        /// </summary>
        Botton
    }
}
