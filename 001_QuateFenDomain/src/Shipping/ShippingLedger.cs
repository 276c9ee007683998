using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Shipping
{
    /// <summary>
    /// Deltas are signed changes to each balance. JournalPaid is never negative: it is either the
    /// amount or zero.
    /// </summary>
    public sealed class ShippingTxEffect
    {
        public decimal WalletDelta { get; set; }

        public decimal DrawerDelta { get; set; }

        public decimal BankDelta { get; set; }

        public decimal JournalPaid { get; set; }
    }

    /// <summary>
    /// أثر مرتجع شحنة على المستحق ومحفظة العميل ومحفظة شركة الشحن والخزنة.
    /// </summary>
    public sealed class ShippingReturnEffect
    {
        public decimal JournalPaid { get; set; }

        public decimal CustomerWalletDelta { get; set; }

        public decimal CompanyWalletDelta { get; set; }

        public decimal DrawerDelta { get; set; }
    }

    public static class ShippingLedger
    {
        /// <summary>
        /// أثر المرتجع: لو التحصيل عند شركة الشحن بيتخصم من مستحق الشركة،
        /// غير كده المبلغ بيرجع لمحفظة العميل.
        /// </summary>
        public static ShippingReturnEffect ReturnEffect(bool collectionModeCod, decimal amount)
        {
            // A zero or negative amount is rejected. The direction comes from collectionModeCod,
            // never from the sign.
            if (amount <= 0m) throw new ArgumentOutOfRangeException("amount", "قيمة المرتجع لازم تكون موجبة.");
            // A COD return lowers the company wallet and is recorded as paid. A non-COD return
            // credits the customer wallet only. Neither branch touches the drawer.
            if (collectionModeCod)
            {
                return new ShippingReturnEffect
                {
                    JournalPaid = amount,
                    CustomerWalletDelta = 0m,
                    CompanyWalletDelta = -amount,
                    DrawerDelta = 0m
                };
            }
            return new ShippingReturnEffect
            {
                JournalPaid = 0m,
                CustomerWalletDelta = amount,
                CompanyWalletDelta = 0m,
                DrawerDelta = 0m
            };
        }
        /// <summary>أثر حركة شركة شحن واحدة. amount دايماً موجب - الـkind هو اللي
        /// بيقرر اتجاه الحركة وليس إشارة الـamount.</summary>
        public static ShippingTxEffect Effect(string kind, decimal amount)
        {
            if (kind == null) throw new ArgumentNullException("kind");
            if (amount <= 0m) throw new ArgumentOutOfRangeException("amount", "المبلغ لازم يكون موجباً - الاتجاه بيتحدد من نوع الحركة مش من إشارة الرقم.");

            // Every kind in ShippingTxKinds.All needs a case here. A kind added to All without one
            // passes Validate but throws in Effect.
            switch (kind)
            {
                // The wallet rises on a receivable or a payment to the company and falls on every
                // other kind. Example: CodReceivable 500, then CollectionCash 500, leaves the
                // wallet at 0 and the drawer at +500.
                case ShippingTxKinds.CodReceivable:
                    // تحميل مستحق COD - مش حركة نقدية فعلاً
                    return new ShippingTxEffect { WalletDelta = amount, DrawerDelta = 0m, BankDelta = 0m, JournalPaid = amount };
                case ShippingTxKinds.CollectionCash:
                    // استلام نقدي من الشركة - بيدخل الخزنة
                    return new ShippingTxEffect { WalletDelta = -amount, DrawerDelta = amount, BankDelta = 0m, JournalPaid = amount };
                case ShippingTxKinds.CollectionBank:
                    // تحصيل على حساب بنكي - مش بنعدّل الخزنة
                    return new ShippingTxEffect { WalletDelta = -amount, DrawerDelta = 0m, BankDelta = amount, JournalPaid = amount };
                case ShippingTxKinds.CostDeduction:
                    // خصم تكلفة شحن من المستحق على الشركة
                    return new ShippingTxEffect { WalletDelta = -amount, DrawerDelta = 0m, BankDelta = 0m, JournalPaid = amount };
                case ShippingTxKinds.PaymentCash:
                    // تسديد للشركة بالكاش من الخزنة
                    return new ShippingTxEffect { WalletDelta = amount, DrawerDelta = -amount, BankDelta = 0m, JournalPaid = amount };
                case ShippingTxKinds.PaymentBank:
                    return new ShippingTxEffect { WalletDelta = amount, DrawerDelta = 0m, BankDelta = -amount, JournalPaid = amount };
                case ShippingTxKinds.ReceivableReversal:
                    return new ShippingTxEffect { WalletDelta = -amount, DrawerDelta = 0m, BankDelta = 0m, JournalPaid = amount };
                // This is the only kind that records nothing as paid.
                case ShippingTxKinds.PurchaseFreightDue:
                    // رسوم شحن بضاعة محمّلة على المحل - مش حركة نقدية ومفيش مدفوع
                    return new ShippingTxEffect { WalletDelta = -amount, DrawerDelta = 0m, BankDelta = 0m, JournalPaid = 0m };
                default:
                    throw new ArgumentException("نوع حركة شركة شحن غير معروف: " + kind, "kind");
            }
        }

        /// <summary>تحقق لحركة شركة شحن قبل الحفظ. null = السليم.</summary>
        public static string Validate(string kind, decimal amount, string method, int? bankAccountId)
        {
            // Membership in All mirrors Effect's switch. A null or empty kind returns a message
            // here instead of throwing.
            if (string.IsNullOrEmpty(kind) || !ShippingTxKinds.All.Contains(kind))
                return "نوع حركة شركة شحن غير معروف.";
            if (amount <= 0m) return "المبلغ لازم يكون أكبر من صفر.";
            // Only the two bank kinds need an account id. Cash kinds pass without one.
            if ((kind == ShippingTxKinds.CollectionBank || kind == ShippingTxKinds.PaymentBank) && !bankAccountId.HasValue)
                return "برجاء اختيار الحساب البنكي/المحفظة.";
            return null;
        }

        /// <summary>قيمة التحصيل COD لفاتورة: المتبقي على العميل بعد العربون.
        /// ما بيبقاش سالب.</summary>
        public static decimal CodAmount(decimal finalTotal, decimal deposit)
        {
            // Example: total 1000 with deposit 1200 gives 0, not -200.
            return Math.Max(0m, finalTotal - deposit);
        }

        public static decimal ShippingProfit(decimal fee, decimal cost)
        {
            return fee - cost;
        }

        /// <summary>
        /// Only a positive cost is posted. Zero and negative costs are skipped.
        /// </summary>
        public static bool ShouldPostCost(decimal cost)
        {
            return cost > 0m;
        }

        /// <summary>أجرة الشحن المحققة لشحنة واحدة: الملغاة ومرتجع التحصيل عند
        /// شركة الشحن مالهمش أجرة.</summary>
        public static decimal EarnedFee(decimal fee, int status, int collectionMode)
        {
            // A non-positive fee earns 0 whatever the status. Shipped and Delivered keep the full
            // fee.
            if (fee <= 0m) return 0m;
            // ملغاة قبل الشحن: لا ربح ولا مصروف
            if (status == ShippingStatus.Cancelled) return 0m;
            // مرتجع COD: مفيش أجرة محققة
            if (status == ShippingStatus.Returned && collectionMode == 1) return 0m;
            return fee;
        }

        /// <summary>ربح الشحن للفترة: مجموع أجرة الشحن المحققة مطروح منها
        /// خصومات التكلفة.</summary>
        public static decimal PeriodShippingProfit(IEnumerable<ShipmentFeeRow> shipments, decimal costDeductions)
        {
            // Null shipments or null rows add nothing. The result goes negative when deductions
            // exceed fees. Example: fees 300 and 200 (the second cancelled), deductions 120, gives
            // 300 - 120 = 180.
            var fees = new decimal();
            if (shipments != null)
                foreach (var s in shipments)
                    if (s != null) fees += EarnedFee(s.Fee, s.Status, s.CollectionMode);
            return fees - costDeductions;
        }

        /// <summary>هل نوع القيد واحد من أنواع حركات شركة الشحن.</summary>
        public static bool IsShippingCompanyEntry(string typeSand)
        {
            if (string.IsNullOrWhiteSpace(typeSand)) return false;
            // The input is trimmed, then compared ordinally. Surrounding whitespace is ignored,
            // but any other difference fails the match.
            return ShippingTxKinds.All.Any(k => string.Equals(k, typeSand.Trim(), StringComparison.Ordinal));
        }

        /// <summary>فاتورة مبيعات تحصيلها عند شركة الشحن.</summary>
        public static bool IsCodSaleRow(string typeSand, string description)
        {
            // The type must match exactly, untrimmed. The description only has to contain the
            // marker, so any text holding it qualifies.
            if (typeSand != "فاتورة مبيعات") return false;
            return !string.IsNullOrEmpty(description) && description.Contains(ShippingTxKinds.CodSaleMarker);
        }
    }
}
