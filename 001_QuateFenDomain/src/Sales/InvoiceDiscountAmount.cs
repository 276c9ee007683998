using System;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// قيمة خصم الفاتورة للطباعة والعرض: بتتحسب من النسبة
    /// round(إجمالي الفاتورة × النسبة ÷ 100, 2).
    /// </summary>
    public static class InvoiceDiscountAmount
    {
        /// <summary>الحد الأقصى للنسبة (١٠٠٪).</summary>
        public const decimal MaxPercent = 100m;

        /// <summary>قيمة الخصم من النسبة: round2(إجمالي الفاتورة × النسبة ÷ 100).
        /// صفر لو الإجمالي أو النسبة مش أكبر من صفر.</summary>
        /// <param name="sigmaTotal">إجمالي الفاتورة بدون الضريبة.</param>
        /// <param name="discountPercent">النسبة المخزنة أو المكتوبة حالياً.</param>
        public static decimal FromPercent(decimal sigmaTotal, decimal discountPercent)
        {
            if (sigmaTotal <= 0m || discountPercent <= 0m)
                return 0m;
            // Midpoints round away from zero. Example: 333.33 × 15 / 100 = 49.9995 → 50.00.
            return Math.Round(sigmaTotal * discountPercent / 100m, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// قيمة الخصم للطباعة: لو القيمة المخزنة أكبر من الحد الأقصى للنسبة
        /// بتتعامل كمبلغ، غير كده كنسبة من إجمالي الفاتورة.
        /// </summary>
        /// <param name="sigmaTotal">إجمالي الفاتورة بدون الضريبة.</param>
        /// <param name="storedDiscount">قيمة الخصم المخزنة.</param>
        public static decimal ForPrint(decimal sigmaTotal, decimal storedDiscount)
        {
            if (storedDiscount <= 0m)
                return 0m;
            // Only a value above 100 is read as an amount. Exactly 100 is a percent, which is the
            // full total. Example: total 500, stored 20 gives 100.00; stored 150 gives 150.00.
            if (storedDiscount > MaxPercent)
                return Math.Round(storedDiscount, 2, MidpointRounding.AwayFromZero);
            return FromPercent(sigmaTotal, storedDiscount);
        }
    }
}
