using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// أنواع قيود المقاولات في حافظة العميل (نوع المعاملة sand):
    ///   - استلام مبلغ حجز وحدة
    ///   - رد مبلغ حجز وحدة
    ///   - مصادرة مبلغ حجز وحدة
    ///   - عقد بيع وحدة
    ///   - تحصيل مستحقات وحدة
    ///   - فسخ عقد وحدة
    ///   - رد مبالغ عقد وحدة مفسوخ
    ///   - مصادرة من عقد وحدة مفسوخ
    /// 
    /// أنواع الإيجار:
    ///   - استحقاق إيجار وحدة
    ///   - تحصيل إيجار وحدة
    ///   - استلام تأمين إيجار وحدة              : التزام (ليس إيرادًا)
    ///   - رد تأمين إيجار وحدة
    /// </summary>
    public static class ContractingTxKinds
    {
        /// <summary>
        /// The kind constants are the exact transaction-type strings matched ordinally after
        /// trimming, so changing any text breaks recognition of stored rows.
        /// </summary>
        public const string ReservationReceived = "استلام مبلغ حجز وحدة";
        public const string ReservationRefund = "رد مبلغ حجز وحدة";
        public const string ReservationForfeit = "مصادرة مبلغ حجز وحدة";
        public const string SaleContract = "عقد بيع وحدة";
        public const string UnitPayment = "تحصيل مستحقات وحدة";
        public const string SaleCancelReversal = "فسخ عقد وحدة";
        public const string SaleCancelRefund = "رد مبالغ عقد وحدة مفسوخ";
        public const string SaleCancelForfeit = "مصادرة من عقد وحدة مفسوخ";

        // أنواع الإيجار
        public const string RentDepositReceived = "استلام تأمين إيجار وحدة";
        public const string RentDepositRefund = "رد تأمين إيجار وحدة";
        public const string RentDue = "استحقاق إيجار وحدة";
        public const string RentCollection = "تحصيل إيجار وحدة";

        /// <summary>
        /// Every kind the ledger and summaries accept must be listed here; a kind missing from this
        /// array is treated as unknown and yields a zero effect.
        /// </summary>
        public static readonly string[] All =
        {
            ReservationReceived, ReservationRefund, ReservationForfeit,
            SaleContract, UnitPayment, SaleCancelReversal, SaleCancelRefund, SaleCancelForfeit,
            RentDepositReceived, RentDepositRefund, RentDue, RentCollection
        };

        /// <summary>الأنواع اللي بتدخل فلوس للخزينة.</summary>
        public static readonly string[] CashInTypes = { ReservationReceived, UnitPayment, RentDepositReceived, RentCollection };
        /// <summary>
        /// Forfeits, sale contracts, cancellations and rent due move no cash, so they appear in
        /// neither cash list.
        /// </summary>
        public static readonly string[] CashOutTypes = { ReservationRefund, SaleCancelRefund, RentDepositRefund };

        /// <summary>الأنواع اللي بتتحسب تحصيلات في ملخص الفترة.</summary>
        public static readonly string[] CollectionTypes = { ReservationReceived, UnitPayment, RentCollection };

        /// <summary>الأنواع اللي بتتحسب مرتجعات في ملخص الفترة.</summary>
        public static readonly string[] RefundTypes = { ReservationRefund, SaleCancelRefund };

        /// <summary>أنواع النشاط اللي بتدخل ربح المقاولات في الملخص الدوري.</summary>
        public static readonly string[] ProfitSources =
        {
            SaleContract, ReservationForfeit, SaleCancelReversal, SaleCancelForfeit, RentDue
        };
    }

    /// <summary>تأثير قيد مقاولات على رصيد العميل والخزينة والربح واليومية.</summary>
    public sealed class ContractingTxEffect
    {
        /// <summary>التأثير على المحفظة (رصيد العميل): +مدين / -دائن.</summary>
        public decimal WalletDelta { get; set; }

        /// <summary>التأثير على الخزينة: +داخل / -خارج.</summary>
        public decimal DrawerDelta { get; set; }

        /// <summary>التأثير على ربح المقاولات: البيع/المصادرة/استحقاق الإيجار = +؛ الفسخ = −.</summary>
        public decimal ProfitDelta { get; set; }

        /// <summary>المبلغ النقدي اللي بيتسجل في اليومية (صفر للقيود غير النقدية).</summary>
        public decimal JournalPaid { get; set; }

        /// <summary>
        /// قيد التزام (تأمين إيجار): بيأثر على الخزينة بس، والحافظة مش بتتأثر.
        /// </summary>
        public bool IsLiability { get; set; }
    }

    /// <summary>
    /// تأثير قيود المقاولات:
    ///  - المبلغ لازم يكون موجبًا؛ الاتجاه بيتحدد من "نوع القيد" مش من إشارة الرقم.
    /// </summary>
    public static class ContractingLedger
    {
        /// <summary>
        /// Returns the wallet, drawer, profit and journal effect for one entry; the sign comes from
        /// the kind, so amount must be positive. For example, a 500 reservation refund gives wallet
        /// -500, drawer -500 and journal paid 500.
        /// </summary>
        public static ContractingTxEffect Effect(string kind, decimal amount)
        {
            if (kind == null) throw new ArgumentNullException("kind");
            if (amount <= 0) throw new ArgumentOutOfRangeException(
                "amount", "المبلغ لازم يكون موجباً - الاتجاه بيتحدد من نوع القيد مش من إشارة الرقم.");

            switch (kind)
            {
                case ContractingTxKinds.ReservationReceived:
                    return new ContractingTxEffect { WalletDelta = amount, DrawerDelta = amount, ProfitDelta = 0, JournalPaid = amount };
                case ContractingTxKinds.ReservationRefund:
                    return new ContractingTxEffect { WalletDelta = -amount, DrawerDelta = -amount, ProfitDelta = 0, JournalPaid = amount };
                case ContractingTxKinds.ReservationForfeit:
                    // Forfeiting a reservation turns money already held into profit without moving
                    // cash, so only the wallet and profit change.
                    return new ContractingTxEffect { WalletDelta = -amount, DrawerDelta = 0, ProfitDelta = amount, JournalPaid = 0 };
                case ContractingTxKinds.SaleContract:
                    return new ContractingTxEffect { WalletDelta = -amount, DrawerDelta = 0, ProfitDelta = amount, JournalPaid = 0 };
                case ContractingTxKinds.UnitPayment:
                    return new ContractingTxEffect { WalletDelta = amount, DrawerDelta = amount, ProfitDelta = 0, JournalPaid = amount };
                case ContractingTxKinds.SaleCancelReversal:
                    // A cancellation reverses the sale's wallet debit and profit, mirroring
                    // SaleContract with opposite signs.
                    return new ContractingTxEffect { WalletDelta = amount, DrawerDelta = 0, ProfitDelta = -amount, JournalPaid = 0 };
                case ContractingTxKinds.SaleCancelRefund:
                    return new ContractingTxEffect { WalletDelta = -amount, DrawerDelta = -amount, ProfitDelta = 0, JournalPaid = amount };
                case ContractingTxKinds.SaleCancelForfeit:
                    return new ContractingTxEffect { WalletDelta = -amount, DrawerDelta = 0, ProfitDelta = amount, JournalPaid = 0 };

                case ContractingTxKinds.RentDepositReceived:
                    // A rent deposit is a liability: it moves the drawer only and leaves the
                    // wallet at zero, which AffectsCustomerWallet relies on.
                    return new ContractingTxEffect { WalletDelta = 0, DrawerDelta = amount, ProfitDelta = 0, JournalPaid = amount, IsLiability = true };
                case ContractingTxKinds.RentDepositRefund:
                    return new ContractingTxEffect { WalletDelta = 0, DrawerDelta = -amount, ProfitDelta = 0, JournalPaid = amount, IsLiability = true };
                case ContractingTxKinds.RentDue:
                    return new ContractingTxEffect { WalletDelta = -amount, DrawerDelta = 0, ProfitDelta = amount, JournalPaid = 0 };
                case ContractingTxKinds.RentCollection:
                    return new ContractingTxEffect { WalletDelta = amount, DrawerDelta = amount, ProfitDelta = 0, JournalPaid = amount };

                default:
                    throw new ArgumentException("نوع قيد مقاولات غير معروف: " + kind, "kind");
            }
        }

        /// <summary>
        /// This is the non-throwing form: a blank kind, an unknown kind or a non-positive amount
        /// returns null instead of raising an exception.
        /// </summary>
        private static ContractingTxEffect SafeEffect(string typeSand, decimal amount)
        {
            if (string.IsNullOrWhiteSpace(typeSand) || amount <= 0) return null;
            string kind = typeSand.Trim();
            if (Array.IndexOf(ContractingTxKinds.All, kind) < 0) return null;
            return Effect(kind, amount);
        }

        /// <summary>تأثير القيد على الخزينة.</summary>
        public static decimal DrawerDeltaOf(string typeSand, decimal amount)
        {
            ContractingTxEffect e = SafeEffect(typeSand, amount);
            return e == null ? 0m : e.DrawerDelta;
        }

        /// <summary>تأثير القيد على رصيد العميل (المحفظة).</summary>
        public static decimal WalletDeltaOf(string typeSand, decimal amount)
        {
            ContractingTxEffect e = SafeEffect(typeSand, amount);
            return e == null ? 0m : e.WalletDelta;
        }

        /// <summary>هل نوع القيد بيأثر على رصيد العميل (تأمين الإيجار لا).</summary>
        public static bool AffectsCustomerWallet(string typeSand)
        {
            // A probe amount of 1 only tests whether the kind's wallet delta is non-zero; the size
            // of the amount has no bearing on the answer.
            ContractingTxEffect e = SafeEffect(typeSand, 1m);
            return e != null && e.WalletDelta != 0;
        }

        /// <summary>هل نوع المعاملة واحد من قيود المقاولات.</summary>
        public static bool IsContractingEntry(string typeSand)
        {
            // The kind is trimmed before the ordinal comparison, so padded stored values still
            // match.
            if (string.IsNullOrWhiteSpace(typeSand)) return false;
            string kind = typeSand.Trim();
            for (int i = 0; i < ContractingTxKinds.All.Length; i++)
                if (string.Equals(ContractingTxKinds.All[i], kind, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// Unlike the other checks here, this does not trim, so a padded kind is reported as
        /// unknown. It returns null when the entry is valid.
        /// </summary>
        public static string Validate(string kind, decimal amount)
        {
            if (string.IsNullOrEmpty(kind) || Array.IndexOf(ContractingTxKinds.All, kind) < 0)
                return "نوع قيد مقاولات غير معروف.";
            if (amount <= 0) return "المبلغ لازم يكون أكبر من صفر.";
            return null;
        }
    }
}
