namespace PromotSystem
{
    /// <summary>
    /// 廣告資源加載狀態。
    /// </summary>
    public enum PromotResourceInfoLoaderState
    {
        /// <summary>
        /// Default zero value, so an uninitialized loader reads as None before any request starts.
        /// </summary>
        None,
        /// <summary>
        /// 正在請求。
        /// </summary>
        InRequesting,
        /// <summary>
        /// 廣告資源已加載完成。
        /// </summary>
        Success,
        /// <summary>
        /// 廣告資源加載失敗。
        /// </summary>
        Failed,
        /// <summary>
        /// 延遲正在請求。
        /// </summary>
        DelayInRequesting
    }
}
