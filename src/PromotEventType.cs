namespace PromotSystem
{
    /// <summary>
    /// 廣告埋點類型。
    /// </summary>
    public enum PromotEventType
    {
        /// <summary>
        /// 曝光
        /// </summary>
        Impression,
        /// <summary>
        /// 點擊
        /// </summary>
        Click,
        /// <summary>
        /// 啟動
        /// </summary>
        StartUp
    }
}
