using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// A minimal row shape for the journal KPI fast-path. Only the columns the
    /// KPIs need are surfaced.
    /// </summary>
    public sealed class DashboardJournalRow
    {
        public string TypeSand { get; set; }
        public decimal Amount { get; set; }
        public decimal Profit { get; set; }
    }

    /// <summary>The three top-of-dashboard KPIs (revenue / profit / orders).</summary>
    public sealed class DashboardKpis
    {
        public decimal Revenue { get; set; }
        public decimal Profit { get; set; }
        public int Orders { get; set; }
    }

    public static class DashboardKpiPolicy
    {
        /// <summary>
        /// True when the row counts toward the dashboard's Revenue / Profit / Orders
        /// KPIs: only sale rows do.
        /// </summary>
        public static bool IsRevenueRow(string typeSand) =>
            !string.IsNullOrEmpty(typeSand) && JournalEntryClassifier.IsSale(typeSand);

        /// <summary>
        /// A null sequence or null rows give zeros rather than throwing.
        /// </summary>
        public static DashboardKpis Summarize(IEnumerable<DashboardJournalRow> rows)
        {
            var k = new DashboardKpis();
            if (rows == null) return k;
            foreach (var r in rows)
            {
                if (r == null) continue;
                // Rows with a null or empty type are skipped before IsSale is consulted.
                if (!IsRevenueRow(r.TypeSand)) continue;
                k.Revenue += r.Amount;
                k.Profit  += r.Profit;
                // One order per sale row.
                k.Orders++;
            }
            return k;
        }
    }
}
