/*
 * Reports one depreciation: the amount and the book value before and after it.
 */
namespace QuateFen.Domain.FixedAssets
{
    /// <summary>نتيجة إهلاك أصل ثابت.</summary>
    public sealed class FixedAssetDepreciationResult
    {
        public decimal Amount { get; set; }
        public decimal BookValueBefore { get; set; }
        public decimal BookValueAfter { get; set; }
    }
}
