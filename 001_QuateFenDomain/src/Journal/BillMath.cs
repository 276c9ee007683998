using System.Linq;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// Invoice-line / header arithmetic — one shared expression for the money math
    /// the on-screen summary and the posted amount both need.
    /// </summary>
    /// <remarks>
    /// <para>A non-installment invoice ignores <c>firstPaid</c> entirely: the pay
    /// control may hold a hidden positive value while the invoice is not marked as
    /// paid, and that value must not enter the total.</para>
    /// </remarks>
    public static class BillMath
    {
        /// <summary>
        /// Invoice grand total after the +(extra − disc)% markup/discount, plus VAT
        /// total and shipping fee. For an installment invoice the percentage applies
        /// only to the part left after the first payment. <c>isInstallment</c>
        /// decides the first-paid term — never rely on <c>firstPaid</c> happening to be 0.
        /// </summary>
        public static decimal Total(decimal itemsTotal, decimal extraPct, decimal discountPct,
                                    bool isInstallment, decimal firstPaid, decimal vat, decimal shippingFee) =>
            isInstallment
                ? (itemsTotal - firstPaid) * (1m + (extraPct - discountPct) / 100m) + firstPaid + vat + shippingFee
                : itemsTotal * (1m + (extraPct - discountPct) / 100m) + vat + shippingFee;

        /// <summary>
        /// Per-line gross: unit price * amount less the line discount % plus the per-unit
        /// other fees (ziada).
        /// </summary>
        public static decimal LineTotal(decimal price, decimal amount, decimal discountPct, decimal ziada) =>
            price * amount * (1m - discountPct / 100m) + ziada * amount;

        /// <summary>
        /// Gross profit for a bill: items total less items cost less the rounded discount.
        /// </summary>
        public static decimal Profit(decimal itemsTotal, decimal itemsCost, decimal discountPct) =>
            itemsTotal - itemsCost - System.Math.Round(discountPct / 100m * itemsTotal);

        /// <summary>
        /// The markup amount of a bill. Caller must pass <c>isInstallment</c> as the
        /// switch: a hidden firstPaid must not be deducted from a non-installment
        /// invoice's markup.
        /// </summary>
        public static decimal Markup(decimal itemsTotal, decimal extraPct, bool isInstallment, decimal firstPaid) =>
            (isInstallment ? itemsTotal - firstPaid : itemsTotal) * extraPct / 100m;
    }
}
