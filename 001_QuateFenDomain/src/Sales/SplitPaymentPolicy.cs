using System;
using System.Linq;
using System.Globalization;

namespace QuateFen.Domain.Sales
{
    public static class SaleStampCalculator
    {
        public static SaleStampResult Compute(decimal sigmaTotal, decimal vatPercent, decimal discountValue, bool discountByPound)
        {
            return Compute(sigmaTotal, vatPercent, discountValue, discountByPound, 0m);
        }

        public static SaleStampResult Compute(decimal sigmaTotal, decimal vatPercent, decimal discountValue, bool discountByPound, decimal shippingFee)
        {
            // VAT is taken on the total before the discount and rounded to 2 places. For example,
            // 1000 at 14% gives 140.00, and a 100 discount leaves VAT at 140, so the final is 900
            // + 140 = 1040.
            decimal vat = Math.Round(sigmaTotal * vatPercent / 100m, 2);
            // When the discount is in pounds, the percent is derived from it. For example, 50 off
            // 200 gives 25. A zero total yields 0 instead of dividing by zero. The result is not
            // rounded.
            decimal dp = discountByPound
                ? (sigmaTotal == 0 ? 0 : discountValue * 100m / sigmaTotal)
                : discountValue;

            // When the discount is a percent, the amount is derived from it. For example, 10% of
            // 200 gives 20. The result is not rounded.
            decimal da = discountByPound
                ? discountValue
                : sigmaTotal * discountValue / 100m;

            decimal net = sigmaTotal - da;
            // A negative fee counts as zero. The fee is added after the discount and is neither
            // discounted nor taxed.
            decimal fee = Math.Max(0m, shippingFee);
            decimal final = net + vat + fee;

            // The clamped fee is stored, not the raw argument.
            return new SaleStampResult(sigmaTotal, vat, dp, da, net, final, fee);
        }
    }

    public sealed class SaleStampResult
    {
        public SaleStampResult(
            decimal sigmaTotal,
            decimal vat,
            decimal discountPercent,
            decimal discountAmount,
            decimal netBeforeVat,
            decimal finalTotal,
            decimal shippingFee = 0m)
        {
            SigmaTotal = sigmaTotal;
            Vat = vat;
            DiscountPercent = discountPercent;
            DiscountAmount = discountAmount;
            NetBeforeVat = netBeforeVat;
            FinalTotal = finalTotal;
            ShippingFee = shippingFee;
        }

        public decimal SigmaTotal { get; }
        public decimal Vat { get; }
        public decimal DiscountPercent { get; }
        public decimal DiscountAmount { get; }
        public decimal NetBeforeVat { get; }
        public decimal FinalTotal { get; }
        public decimal ShippingFee { get; }
    }
    /// <summary>
    /// نتيجة تقسيم الدفع (نقدي + محفظة) على فاتورة معينة.
    /// المبدأ: اللي بيّن على الفاتورة بالظبت = اللي بيدخل نقدية/محفظة بالظبط.
    /// </summary>
    public sealed class SplitPaymentDecision
    {
        /// <summary>true لو التقسيم مظبوط ومسموح بالحفظ.</summary>
        public bool IsValid { get; set; }

        /// <summary>المبلغ اللي المفروض يروح النقدية.</summary>
        public decimal CashPart { get; set; }

        /// <summary>المبلغ اللي المفروض يروح المحفظة.</summary>
        public decimal WalletPart { get; set; }

        /// <summary>
        /// الفرق بين مجموع التقسيم والإجمالي. صفر = مظبوط.
        /// موجب = زيادة، سالب = ناقص.
        /// </summary>
        public decimal Difference { get; set; }

        /// <summary>رسالة واضحة للمستخدم لما التقسيم غلط، عشان يعرف يصلّحه.</summary>
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// منطق تقسيم الدفع — مفصول عن الواجهة عشان يتختبر بوحدات عادي.
    /// </summary>
    public static class SplitPaymentPolicy
    {
        /// <summary>
        /// هامش التسامح من الأخطاء العشرية للأرقام المخزّنة عشرة 10,2.
        /// أصغر قيمة مخزّنة ممكن (0.01) ضعف الهامش ده، فأي
        /// فرق حقيقي مابيضيعش في التقريب.
        /// </summary>
        public static readonly decimal Tolerance = 0.005m;

        /// <summary>
        /// يحدد إن التقسيم صحيح ولا لأ، ولايهم الطريقة اللي المستخدم عدّل بيها.
        /// فرق صفر = مظبوط. فرق موجب أو سالب = كلام واضح.
        /// </summary>
        public static SplitPaymentDecision Evaluate(decimal total, decimal cashPart, decimal walletPart)
        {
            var inv = CultureInfo.InvariantCulture;
            // Difference is filled before any check, so callers get it even when the decision is
            // invalid.
            var d = new SplitPaymentDecision
            {
                CashPart = cashPart,
                WalletPart = walletPart,
                Difference = (cashPart + walletPart) - total
            };

            // Checked first, so a zero or negative total never reaches the part checks.
            if (total <= 0)
            {
                d.Message = "إجمالي الفاتورة لازم يكون أكبر من صفر عشان يتقسّم.";
                return d;
            }

            // Both sides must be positive even if the sum matches. A split with one empty side is
            // rejected.
            if (cashPart <= 0 || walletPart <= 0)
            {
                d.Message = "الدفع المقسَّم لازم مبلغ **موجب** في الخانتين.\n\n"
                          + "لو الدفع كله بطريقة واحدة، شيل علامة «دفع مقسَّم» واستخدم النوع المناسب.";
                return d;
            }

            decimal diff = d.Difference;
            // Within half a cent counts as exact. For example, total 100, cash 60, wallet 40.004
            // passes (0.004), but wallet 40.01 fails (0.01).
            if (Math.Abs(diff) > Tolerance)
            {
                d.Message = "مجموع التقسيم لازم يساوي إجمالي الفاتورة بالظبط.\n\n"
                          + "الإجمالي: " + total.ToString("0.##", inv) + " ج\n"
                          + "نقدي: " + cashPart.ToString("0.##", inv) + " ج\n"
                          + "فودافون: " + walletPart.ToString("0.##", inv) + " ج\n"
                          + "المجموع: " + (cashPart + walletPart).ToString("0.##", inv) + " ج\n\n"
                          + (diff > 0
                              ? "زيادة " + diff.ToString("0.##", inv) + " ج"
                              : "ناقص " + (-diff).ToString("0.##", inv) + " ج")
                          + "\n\nمفيش «متبقٍّ» في الدفع المقسَّم — أي فرق بيبقى مبلغاً مش محسوباً في أي دفتر.";
                return d;
            }

            d.IsValid = true;
            return d;
        }

        /// <summary>
        /// نص حالة التقسيم الظاهر تحت الخانتين في الواجهة.
        /// مظبوط = مجموع التقسيم = الإجمالي، غلط = ناقص/زيادة واضحة.
        /// </summary>
        public static string StatusText(decimal total, decimal cashPart, decimal walletPart)
        {
            var inv = CultureInfo.InvariantCulture;
            decimal sum = cashPart + walletPart;
            decimal diff = sum - total;

            // The match branch also needs both parts positive, so a matching sum with a zero side
            // falls through to the warning below.
            if (Math.Abs(diff) <= Tolerance && cashPart > 0 && walletPart > 0)
                return "✅ المجموع " + sum.ToString("0.##", inv) + " = الإجمالي";

            if (cashPart <= 0 || walletPart <= 0)
                return "⚠️ لازم مبلغ موجب في الخانتين";

            // Here both parts are positive and the gap exceeds Tolerance, so diff is never zero
            // and its sign picks the label.
            return (diff > 0 ? "⚠️ زيادة " : "⚠️ ناقص ")
                 + Math.Abs(diff).ToString("0.##", inv)
                 + " ج  (المجموع " + sum.ToString("0.##", inv)
                 + " / الإجمالي " + total.ToString("0.##", inv) + ")";
        }

        /// <summary>
        /// المتبقي بعد الدفعة المبدئية. ضمان إن ما يرجعش سالب.
        /// </summary>
        public static decimal RemainderAfterDeposit(decimal finalTotal, decimal deposit)
        {
            // A negative deposit counts as zero, and the result is floored at zero. For example,
            // total 500 with deposit 600 gives 0.
            decimal d = deposit > 0 ? deposit : 0;
            decimal r = finalTotal - d;
            return r > 0 ? r : 0m;
        }

        /// <summary>
        /// نفس <see cref="Evaluate"/> بس لو في دفعة مبدئية.
        /// بدل ما تتأكد من مجموع التقسيم يساوي <paramref name="finalTotal"/>،
        /// بنتأكد إنه يساوي المتبقي بعد الدفعة المبدئية، لأن الدفعة دي اتدفعت
        /// وقت الحجز.
        /// </summary>
        public static SplitPaymentDecision EvaluateWithDeposit(decimal finalTotal, decimal deposit, decimal cashPart, decimal walletPart)
        {
            // With no positive deposit, the split is checked against the full total.
            if (deposit <= 0)
                return Evaluate(finalTotal, cashPart, walletPart);

            var inv = CultureInfo.InvariantCulture;
            decimal remainder = RemainderAfterDeposit(finalTotal, deposit);
            var d = new SplitPaymentDecision
            {
                CashPart = cashPart,
                WalletPart = walletPart,
                Difference = (cashPart + walletPart) - remainder
            };

            // Checked before the parts, so a deposit that covers the whole total gets its own
            // message rather than a part error.
            if (remainder <= 0)
            {
                d.Message = "الدفعة المبدئية اللي اتدفعت وقت الحجز (" + deposit.ToString("0.##", inv) + " ج) بتغطي إجمالي الفاتورة (" + finalTotal.ToString("0.##", inv) + " ج) — مفيش متبقٍّ.\n\n"
                          + "شيل علامة «دفع مقسَّم» واحفظ الفاتورة بالدفع العادي.";
                return d;
            }

            if (cashPart <= 0 || walletPart <= 0)
            {
                d.Message = "الدفع المقسَّم لازم مبلغ **موجب** في الخانتين.\n\n"
                          + "لو الدفع كله بطريقة واحدة، شيل علامة «دفع مقسَّم» واستخدم النوع المناسب.";
                return d;
            }

            // The gap is measured against the remainder. For example, total 1000 and deposit 300
            // leave 700, so cash 400 plus wallet 300 is valid.
            decimal diff = d.Difference;
            if (Math.Abs(diff) > Tolerance)
            {
                d.Message = "مجموع التقسيم لازم يساوي المتبقي بعد الدفعة المبدئية بالظبط.\n\n"
                          + "إجمالي الفاتورة: " + finalTotal.ToString("0.##", inv) + " ج\n"
                          + "الدفعة المبدئية (اتدفعت وقت الحجز): " + deposit.ToString("0.##", inv) + " ج\n"
                          + "المتبقي للتقسيم: " + remainder.ToString("0.##", inv) + " ج\n"
                          + "نقدي: " + cashPart.ToString("0.##", inv) + " ج\n"
                          + "فودافون: " + walletPart.ToString("0.##", inv) + " ج\n"
                          + "المجموع: " + (cashPart + walletPart).ToString("0.##", inv) + " ج\n\n"
                          + (diff > 0
                              ? "زيادة " + diff.ToString("0.##", inv) + " ج"
                              : "ناقص " + (-diff).ToString("0.##", inv) + " ج")
                          + "\n\nالدفعة المبدئية اتدفعت قبل كده وبتتحسب مرة واحدة — قسّم المتبقي بس مش الإجمالي.";
                return d;
            }

            d.IsValid = true;
            return d;
        }

        /// <summary>
        /// نص حالة التقسيم لما في دفعة مبدئية — بيقارن مجموع التقسيم
        /// بالمتبقي مش بالإجمالي كله.
        /// </summary>
        public static string StatusTextWithDeposit(decimal finalTotal, decimal deposit, decimal cashPart, decimal walletPart)
        {
            if (deposit <= 0)
                return StatusText(finalTotal, cashPart, walletPart);

            var inv = CultureInfo.InvariantCulture;
            decimal remainder = RemainderAfterDeposit(finalTotal, deposit);
            decimal sum = cashPart + walletPart;
            decimal diff = sum - remainder;

            // Tested first, so a covering deposit is reported regardless of the part values.
            if (remainder <= 0)
                return "⚠️ الدفعة المبدئية بتغطي الإجمالي";
            if (Math.Abs(diff) <= Tolerance && cashPart > 0 && walletPart > 0)
                return "✅ المجموع " + sum.ToString("0.##", inv) + " = الباقي بعد الدفعة المبدئية";
            if (cashPart <= 0 || walletPart <= 0)
                return "⚠️ لازم مبلغ موجب في الخانتين";

            return (diff > 0 ? "⚠️ زيادة " : "⚠️ ناقص ")
                 + Math.Abs(diff).ToString("0.##", inv)
                 + " ج — الباقي " + remainder.ToString("0.##", inv);
        }

        /// <summary>
        /// المبلغ اللي بيتسجل لجزء النقدي — بيشمل الدفعة
        /// المبدئية لو في واحدة.
        /// </summary>
        public static decimal CashPaymentAmount(decimal cashPart, decimal deposit)
        {
            // The deposit is added to the cash part. For example, cash 400 with deposit 300
            // records 700.
            return cashPart + (deposit > 0 ? deposit : 0m);
        }

        /// <summary>
        /// المدفوع في حركة حساب العميل للفاتورة دي. لو في دفعة مبدئية،
        /// بتتطرح من الإجمالي عشان ماتتحسبش مرتين.
        /// </summary>
        public static decimal SaleLedgerPaid(decimal finalTotal, decimal deposit)
        {
            // For example, 1000 - 300 = 700. Unlike RemainderAfterDeposit, this is not floored at
            // zero.
            return finalTotal - (deposit > 0 ? deposit : 0m);
        }
    }
}
