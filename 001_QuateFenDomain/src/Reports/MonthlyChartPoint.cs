/*
 * Holds one month's chart values: month, closing count, decimal sales, profit and EndRased, and a
 * double BarRatio.
 */
namespace QuateFen.Domain.Reports
{
    /// <summary>نقطة شهر في رسم الإقفالات.</summary>
    public sealed class MonthlyChartPoint
    {
        public int Month { get; set; }
        public int Closings { get; set; }
        public decimal Sales { get; set; }
        public decimal Profit { get; set; }
        public decimal EndRased { get; set; }
        public double BarRatio { get; set; }
    }
}
