using System;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// تقسيم الباقي بعد الدفعة الأولى بالتساوي على الفترات، مقرّب لقرشين،
    /// والفترة الأخيرة بتاخد الباقي بالظبط عشان المجموع يطابق.
    /// </summary>
    public static class InstallmentAmountCalculator
    {
        /// <param name="total">الفاتورة الكلية.</param>
        /// <param name="firstPaid">الدفعة الأولى - الباقي بعدها هو اللي بيتقسم
        /// على الفترات.</param>
        /// <param name="periods">عدد الفترات.</param>
        /// <param name="periodIndex">الفترة موضوع الحساب (بصفر).</param>
        public static decimal AmountAt(decimal total, decimal firstPaid, int periods, int periodIndex)
        {
            // Non-positive periods give 0. periodIndex is not range-checked: any index other than
            // the last returns the equal share.
            if (periods <= 0) return 0m;
            decimal remaining = total - firstPaid;
            // Math.Round here uses the default banker's rounding. Example: total 1000, first 100,
            // 7 periods: 900/7 = 128.571… → 128.57, and the last period is 900 - 6×128.57 =
            // 128.58.
            decimal equal = Math.Round(remaining / periods, 2);
            return periodIndex == periods - 1
                ? remaining - equal * (periods - 1)
                : equal;
        }

        /// <summary>كل مبالغ الجدول بالترتيب - مجموعها + الدفعة الأولى = total.</summary>
        public static decimal[] Schedule(decimal total, decimal firstPaid, int periods)
        {
            if (periods <= 0) return new decimal[0];
            var result = new decimal[periods];
            for (int i = 0; i < periods; i++)
                result[i] = AmountAt(total, firstPaid, periods, i);
            return result;
        }
    }
}
