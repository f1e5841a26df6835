namespace PromotSystem
{
    /// <summary>
    /// The "more games" page. Its prefab holds the promoted-games and the other-games scroll
    /// lists, which fill themselves from the manager when they start.
    /// </summary>
    public class PromotMoregames : PromotItem
    {
    }
}
