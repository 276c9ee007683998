using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Investors
{
    /// <summary>
    /// أنواع حركة المستثمر — النص المحفوظ كنوع الحركة، ولازم يفضل مطابق حرفياً.
    /// </summary>
    public static class InvestorTxKinds
    {
        public const string Deposit = "إيداع رأس مال مستثمر";
        public const string ProfitPayout = "صرف أرباح مستثمر";
        public const string CapitalWithdraw = "سحب رأس مال مستثمر";
        public const string ProfitAccrued = "أرباح مستحقة لمستثمر";
        public const string Adjustment = "تسوية حساب مستثمر";

        /// <summary>
        /// Lookups compare against this array ordinally, so the stored kind text must match these
        /// constants character for character.
        /// </summary>
        public static readonly string[] All =
        {
            Deposit, ProfitPayout, CapitalWithdraw, ProfitAccrued, Adjustment,
        };
    }

    public sealed class InvestorTxEffect
    {
        public decimal CapitalDelta { get; set; }
        public decimal PaidProfitsDelta { get; set; }
        public decimal AccruedProfitsDelta { get; set; }
        public decimal DrawerDelta { get; set; }

        /// <summary>حركات المستثمر مش مصروف ولا ربح على المحل.</summary>
        public bool CountsAsExpense { get; set; }
    }

    /// <summary>
    /// القانون الوحيد لكل حركة أموال على المستثمر — قيم الـ delta دي هي اللي بيقراها أي حساب
    /// بعدها (رأس المال الحالي، الأرباح المصروفة/المستحقة، أثر الدرج).
    /// </summary>
    public static class InvestorLedger
    {
        public static InvestorTxEffect Effect(string kind, decimal amount)
        {
            if (kind == null)
            {
                throw new ArgumentNullException(nameof(kind));
            }

            // Only Adjustment may be zero or negative, since its sign carries the direction; every
            // other kind takes its direction from the kind.
            if (kind != InvestorTxKinds.Adjustment && amount <= 0m)
            {
                throw new ArgumentOutOfRangeException(nameof(amount), "المبلغ لازم يكون موجباً — الاتجاه بيتحدد من نوع الحركة مش من إشارة الرقم.");
            }

            switch (kind)
            {
                case InvestorTxKinds.Deposit:
                    return new InvestorTxEffect { CapitalDelta = amount, DrawerDelta = amount, CountsAsExpense = false };
                case InvestorTxKinds.ProfitPayout:
                    // A payout moves profit from accrued to paid and takes cash from the drawer,
                    // leaving capital unchanged.
                    return new InvestorTxEffect { PaidProfitsDelta = amount, CapitalDelta = 0m, AccruedProfitsDelta = -amount, DrawerDelta = -amount, CountsAsExpense = false };
                case InvestorTxKinds.CapitalWithdraw:
                    return new InvestorTxEffect { CapitalDelta = -amount, DrawerDelta = -amount, CountsAsExpense = false };
                case InvestorTxKinds.ProfitAccrued:
                    // سجل محاسبي خالص — مفيش دفعة فعلية من الدرج.
                    return new InvestorTxEffect { AccruedProfitsDelta = amount, DrawerDelta = 0m, CountsAsExpense = false };
                case InvestorTxKinds.Adjustment:
                    // An adjustment changes capital by the signed amount without touching the
                    // drawer.
                    return new InvestorTxEffect { CapitalDelta = amount, DrawerDelta = 0m, CountsAsExpense = false };
                default:
                    throw new ArgumentException("نوع حركة مستثمر غير معروف: " + kind, nameof(kind));
            }
        }

        /// <summary>
        /// هل النوع المخزّن واحد من أنواع حركة المستثمر الخمسة — عشان يتفلتر من صافي الربح
        /// والمصاريف اليومية.
        /// </summary>
        public static bool IsInvestorEntry(string typeSand)
        {
            if (string.IsNullOrWhiteSpace(typeSand))
            {
                return false;
            }

            // The stored type is trimmed before comparing; the constants themselves must match
            // exactly.
            return InvestorTxKinds.All.Any(k => string.Equals(k, typeSand.Trim(), StringComparison.Ordinal));
        }

        /// <summary>الخمسة أنواع حركة مستثمر — مركز الحركات بيستبعدهم قبل تجميع الإيرادات/المصاريف حسب النوع.</summary>
        public static IReadOnlyList<string> ProfitNeutralTypes => InvestorTxKinds.All;

        /// <summary>اقتراح ربح الفترة — capital × (percent/100) متقرب لقرشين؛ مش بيتكتب تلقائياً. null لو مفيش نسبة موجبة أو رأس المال مش موجب.</summary>
        public static decimal? SuggestProfit(decimal capital, decimal? profitPercent)
        {
            if (!profitPercent.HasValue)
            {
                return null;
            }

            if (profitPercent.Value <= 0m)
            {
                return null;
            }

            if (capital <= 0m)
            {
                return null;
            }

            // Example: capital 10000 at 2.5% gives 250.00; midpoints round away from zero.
            return Math.Round(capital * (profitPercent.Value / 100m), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>التحقق الموحّد: مبلغ موجب، إلا التسوية (إشارة حرة) + سحب مايتجاوزش رأس المال الحالي. رسالة الخطأ أو null.</summary>
        public static string Validate(string kind, decimal amount, decimal currentCapital)
        {
            if (kind != InvestorTxKinds.Adjustment && amount <= 0m)
            {
                return "المبلغ لازم يكون أكبر من صفر.";
            }

            // A withdrawal equal to the current capital is allowed and takes capital to zero.
            if (kind == InvestorTxKinds.CapitalWithdraw && amount > currentCapital)
            {
                return "مينفعش تسحب أكتر من رأس المال الحالي (" + currentCapital.ToString("0.##") + ").";
            }

            return null;
        }
    }
}
