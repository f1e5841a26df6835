namespace PromotSystem
{
    /// <summary>
    /// 用於指定廣告類型。
    /// </summary>
    /// <remarks>
    /// <para>0: 角標(Icon).</para>
    /// <para>1: 插頁廣告(InterstitialHouseAd).</para>
    /// <para>2: 長方形廣告(RectangleHouseAd).</para>
    /// <para>3: 全屏廣告(FullScreenHouseAd).</para>
    /// </remarks>
    public enum PromotResourceType
    {
        /// <summary>
        /// Values match the numbered remarks above; keep them fixed, since ShortVideo at 4 has no
        /// remark entry.
        /// </summary>
        Icon = 0,
        InterstitialHouseAd = 1,
        RectangleHouseAd = 2,
        FullScreenHouseAd = 3,
        ShortVideo = 4,
    }
}
