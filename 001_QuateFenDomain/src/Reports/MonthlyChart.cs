using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Reports
{
    /// <summary>
    /// Bar-chart data for the monthly-close screen. Pure: rows in, points out.
    /// A month with more than one close sums into one bar.
    /// </summary>
    public static class MonthlyChart
    {
        /// <summary>
        /// Twelve points for <paramref name="year"/>, Jan..Dec. Sales and profit sum over that
        /// month's closes; the year-end row is the latest-ending close's EndRased. Bars scale
        /// 0..1 against the richest month.
        /// </summary>
        public static IReadOnlyList<MonthlyChartPoint> Build(IEnumerable<MonthlyCloseRow> rows, int year)
        {
            // Null rows are dropped and the year is taken from StartDate only, so a close that
            // ends in the next year still counts in its starting month.
            var inYear = (rows ?? Enumerable.Empty<MonthlyCloseRow>())
                         .Where(r => r != null && r.StartDate.Year == year).ToList();

            var points = Enumerable.Range(1, 12)
                .Select(m =>
                {
                    // A month with no closes yields zero sums, Closings 0 and EndRased 0, so the
                    // list always holds exactly twelve points.
                    var month = inYear.Where(r => r.StartDate.Month == m).ToList();

                    // Latest-ending close wins the year-end rased; the higher id breaks an ending-day tie.
                    var latest = month.OrderByDescending(r => r.EndDate).ThenByDescending(r => r.Id)
                                      .FirstOrDefault();

                    return new MonthlyChartPoint
                    {
                        Month = m,
                        Sales = month.Sum(r => r.Sales),
                        Profit = month.Sum(r => r.Profit),
                        EndRased = latest?.EndRased ?? 0m,
                        Closings = month.Count,
                    };
                })
                .ToList();

            // Range always gives twelve points, so Max never runs on an empty list.
            var peak = points.Max(p => p.Sales);
            foreach (var p in points)
                p.BarRatio = peak <= 0 || p.Sales <= 0 ? 0d : (double)(p.Sales / peak);
            return points;
        }

        /// <summary>True when the year has at least one close to draw.</summary>
        public static bool HasAny(IReadOnlyList<MonthlyChartPoint> points)
            => points != null && points.Any(p => p.Closings > 0);

        /// <summary>
        /// Years offered in the picker: every year that has a close, plus the current one.
        /// Newest first.
        /// </summary>
        public static IReadOnlyList<int> Years(IEnumerable<MonthlyCloseRow> rows, int currentYear)
            => (rows ?? Enumerable.Empty<MonthlyCloseRow>())
                .Where(r => r != null).Select(r => r.StartDate.Year)
                .Concat(new[] { currentYear })
                .Distinct().OrderByDescending(y => y).ToList();
    }
}
