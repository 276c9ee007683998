/*
 * Holds one monthly close: id, start and end dates, and decimal sales, profit and EndRased for
 * that span.
 */
using System;

namespace QuateFen.Domain.Reports
{
    /// <summary>صف إقفال شهري.</summary>
    public sealed class MonthlyCloseRow
    {
        public int Id { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal Sales { get; set; }
        public decimal Profit { get; set; }
        public decimal EndRased { get; set; }
    }
}
