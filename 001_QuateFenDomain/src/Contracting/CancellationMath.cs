using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>Figures for cancelling a contract: the sale is reversed, part of what was paid may be
    /// kept as a forfeit and the rest is refunded.</summary>
    public sealed class CancellationPlan
    {
        /// <summary>The full price being reversed.</summary>
        public decimal ReversalAmount { get; set; }
        /// <summary>The part of the paid amount that is kept.</summary>
        public decimal ForfeitAmount { get; set; }
        /// <summary>Cash returned to the customer: paid − forfeit.</summary>
        public decimal RefundAmount { get; set; }
        /// <summary>ReversalAmount − Forfeit − Refund.</summary>
        public decimal NetWalletDelta { get; set; }
        /// <summary>−ReversalAmount + Forfeit.</summary>
        public decimal NetProfitDelta { get; set; }
        /// <summary>Equals −RefundAmount.</summary>
        public decimal NetDrawerDelta { get; set; }
    }

    public static class CancellationMath
    {
        /// <param name="price">the contract price</param>
        /// <param name="paidTotal">everything paid so far, between zero and the price</param>
        /// <param name="forfeit">amount kept, between zero and the paid total</param>
        public static CancellationPlan Plan(decimal price, decimal paidTotal, decimal forfeit)
        {
            // Inputs must satisfy 0 ≤ forfeit ≤ paidTotal ≤ price, so the refund is never
            // negative.
            if (price <= decimal.Zero)
                throw new ArgumentOutOfRangeException(nameof(price), "ثمن الوحدة لازم يكون أكبر من صفر.");
            if (paidTotal < decimal.Zero || paidTotal > price)
                throw new ArgumentOutOfRangeException(nameof(paidTotal), "المدفوع لازم يكون بين صفر وثمن الوحدة.");
            if (forfeit < decimal.Zero || forfeit > paidTotal)
                throw new ArgumentOutOfRangeException(nameof(forfeit), "المصادَر لازم يكون بين صفر والمدفوع.");

            // With a price of 1000, 600 paid and 100 forfeit: the refund is 500, the wallet delta
            // is 400, the profit delta is −900 and the drawer delta is −500. The wallet delta
            // always equals price − paidTotal.
            decimal refund = paidTotal - forfeit;
            return new CancellationPlan
            {
                ReversalAmount = price,
                ForfeitAmount = forfeit,
                RefundAmount = refund,
                NetWalletDelta = price - forfeit - refund,
                NetProfitDelta = -price + forfeit,
                NetDrawerDelta = -refund
            };
        }
    }
}
