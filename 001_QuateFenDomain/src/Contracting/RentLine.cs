/*
 * Holds one row of a rent contract's payment schedule, with its paid amount, posting flag and
 * status code.
 */
using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>سطر في جدول دفعات عقد الإيجار.</summary>
    public sealed class RentLine
    {
        public int SeqNo { get; set; }
        public int Kind { get; set; }
        public DateTime DueDate { get; set; }
        public decimal Amount { get; set; }
        public decimal PaidAmount { get; set; }
        public bool Posted { get; set; }
        public int Status { get; set; }
    }
}
