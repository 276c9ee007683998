using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>Result of settling one cheque line.</summary>
    public struct ChequeSettlementResult
    {
        public decimal Paid { get; set; }
        public bool IsPaid { get; set; }
        /// <summary>1 when the line is settled, otherwise 0.</summary>
        public int Status { get; set; }
    }

    /// <summary>Settles a cheque line against its amount; profit is not touched here.</summary>
    public static class ContractChequeSettlement
    {
        /// <summary>End a line's outstanding balance rather than push an overpayment past the line
        /// amount.</summary>
        public static ChequeSettlementResult Settle(decimal lineAmount, decimal paidSoFar, decimal collected)
        {
            // Both guards throw rather than clamp. paidSoFar itself is not validated.
            if (lineAmount <= decimal.Zero)
                throw new ArgumentOutOfRangeException(nameof(lineAmount), "مبلغ السطر لازم يكون أكبر من صفر.");
            if (collected <= decimal.Zero)
                throw new ArgumentOutOfRangeException(nameof(collected), "المبلغ المحصَّل لازم يكون أكبر من صفر.");

            // Collected money is capped at the line amount. For a line of 1000 with 800 already
            // paid and 500 collected, Paid becomes 1000, and the extra 300 is not recorded here.
            decimal paid = Math.Min(lineAmount, paidSoFar + collected);
            // A reprice that LOWERS lineAmount below what is already recorded must never make Paid
            // move backwards — money already booked stays booked, the line simply settles.
            if (paid < paidSoFar) paid = paidSoFar;
            // Status and IsPaid always agree; any caller reading either sees the same answer.
            bool settled = paid >= lineAmount;
            return new ChequeSettlementResult
            {
                Paid = paid,
                IsPaid = settled,
                Status = settled ? 1 : 0
            };
        }
    }
}
