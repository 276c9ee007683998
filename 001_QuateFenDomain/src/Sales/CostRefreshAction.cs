/*
 * Lists five outcomes: three skip reasons, an already-fresh case, and Refresh.
 */
namespace QuateFen.Domain.Sales
{
    /// <summary>قرار تحديث تكلفة الصنف.</summary>
    public enum CostRefreshAction
    {
        SkipNotTracked,
        SkipEntityState,
        SkipPendingEdit,
        AlreadyFresh,
        Refresh
    }
}
