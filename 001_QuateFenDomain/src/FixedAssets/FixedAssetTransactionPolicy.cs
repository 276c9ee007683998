using System;
using System.Linq;

namespace QuateFen.Domain.FixedAssets
{
    /// <summary>
    /// أنواع حركة الأصل الثابت — النص المحفوظ كنوع الحركة، ولازم يفضل مطابق حرفياً.
    /// </summary>
    public static class FixedAssetTxKinds
    {
        public const string PurchaseCash = "شراء أصل ثابت نقدي";
        public const string PurchaseBank = "شراء أصل ثابت بنكي";
        public const string PurchaseCredit = "شراء أصل ثابت آجل";
        public const string Depreciation = "إهلاك أصل ثابت";

        public static readonly string[] All =
        {
            PurchaseCash, PurchaseBank, PurchaseCredit, Depreciation,
        };
    }

    /// <summary>
    /// القانون الوحيد لأثر كل حركة أصل ثابت على الدرج/البنك/رصيد المورد/الأرباح.
    /// الاتجاه بيتحدد من الـkind نفسه والمبلغ دايماً موجب.
    /// </summary>
    public static class FixedAssetLedger
    {
        public static FixedAssetTxEffect Effect(string kind, decimal amount)
        {
            // The amount is checked before the kind, so a bad amount throws even for an unknown
            // kind.
            if (amount <= 0m)
            {
                throw new ArgumentException("المبلغ لازم يكون أكبر من صفر.", nameof(amount));
            }

            switch (kind)
            {
                case FixedAssetTxKinds.PurchaseCash:
                    return new FixedAssetTxEffect { DrawerDelta = -amount, JournalPaid = amount };
                case FixedAssetTxKinds.PurchaseBank:
                    return new FixedAssetTxEffect { BankDelta = -amount, JournalPaid = amount };
                case FixedAssetTxKinds.PurchaseCredit:
                    // A credit purchase pays nothing now and is recorded as a debt on the
                    // supplier's wallet.
                    return new FixedAssetTxEffect { SupplierWalletDelta = -amount, JournalPaid = 0m };
                case FixedAssetTxKinds.Depreciation:
                    return new FixedAssetTxEffect { ProfitDelta = -amount, JournalPaid = 0m };
                default:
                    throw new ArgumentException("نوع حركة أصل ثابت غير معروف: " + (kind ?? "(null)"), nameof(kind));
            }
        }

        /// <summary>
        /// أثر الحركة على الدرج: الشراء النقدي بس بيخرج من الدرج (−المبلغ)، والباقي صفر.
        /// </summary>
        public static decimal DrawerDeltaOf(string kind, decimal amount)
        {
            // This gives the same drawer result as Effect, but it doesn't throw on an unknown kind
            // or a non-positive amount.
            if (kind == FixedAssetTxKinds.PurchaseCash && amount > 0m)
            {
                return -amount;
            }

            return 0m;
        }

        /// <summary>
        /// أثر الحركة على الأرباح: الإهلاك بس هو اللي بيخصم منها (−المبلغ)، والباقي صفر.
        /// </summary>
        public static decimal ProfitDeltaOf(string kind, decimal amount)
        {
            if (kind == FixedAssetTxKinds.Depreciation && amount > 0m)
            {
                return -amount;
            }

            return 0m;
        }

        /// <summary>حسبة الإهلاك: النسبة من القيمة الدفترية الحالية، متقرّبة لقرشين، ومقفولة على القيمة الدفترية (تتصفّر بالكامل ولا تنزل منها).</summary>
        public static FixedAssetDepreciationResult Depreciate(decimal bookValue, decimal ratePercent)
        {
            if (bookValue <= 0m)
            {
                throw new ArgumentException("الأصل اتهلك بالكامل — مفيش قيمة دفترية.", nameof(bookValue));
            }

            if (ratePercent <= 0m || ratePercent > 100m)
            {
                throw new ArgumentException("نسبة الإهلاك لازم تكون أكبر من صفر ومش أكتر من 100.", nameof(ratePercent));
            }

            // Example: book value 1000 at 15% gives 150.00, leaving 850.
            var dep = Math.Round(bookValue * ratePercent / 100m, 2, MidpointRounding.AwayFromZero);
            if (dep > bookValue)
            {
                dep = bookValue; // مبيخليش النسبة تنزل القيمة لتحت الصفر
            }

            // Rounding can give 0 on a tiny base (0.01 at 10% gives 0.00); forcing at least 0.01
            // keeps the entry recordable without going past the book value.
            if (dep <= 0m)
            {
                dep = Math.Min(0.01m, bookValue); // الحد الأدنى قرش عشان الحركة تتسجل
            }

            return new FixedAssetDepreciationResult { Amount = dep, BookValueBefore = bookValue, BookValueAfter = bookValue - dep };
        }

        /// <summary>
        /// القيمة الدفترية المتسجلة لو موجودة، وإلا مبلغ الشراء كتقدير للبداية.
        /// </summary>
        public static decimal BookValueOf(decimal? bookValue, decimal amount) => bookValue ?? amount;

        /// <summary>
        /// قرار موحّد بين الشاشات: الأصل متابَع محاسبياً لو ليه طريقة دفع، أو إهلاك متراكم
        /// غير صفر، أو قيمة دفترية متسجلة.
        /// </summary>
        public static bool IsLedgerManaged(string payMethod, decimal accumulatedDepreciation, bool hasBookValue)
        {
            // Any one of the three signals makes the asset ledger-managed; a zero book value still
            // counts if hasBookValue is true.
            return !string.IsNullOrWhiteSpace(payMethod) || accumulatedDepreciation != 0m || hasBookValue;
        }

        /// <summary>
        /// طريقة الدفع (النص العربي المحفوظ) → نوع حركة الشراء.
        /// </summary>
        public static string PurchaseKindFor(string method)
        {
            // Only the exact stored Arabic words match after trimming; anything else throws.
            switch ((method ?? "").Trim())
            {
                case "نقدي": return FixedAssetTxKinds.PurchaseCash;
                case "بنك": return FixedAssetTxKinds.PurchaseBank;
                case "آجل": return FixedAssetTxKinds.PurchaseCredit;
                default:
                    throw new ArgumentException("طريقة دفع غير معروفة: " + (method ?? "(null)"), nameof(method));
            }
        }
    }
}
