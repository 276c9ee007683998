/*
 * Maps journal entry type labels, stored as exact Arabic text, onto JournalCategory values through
 * a single ordinal dictionary, and exposes the labels other journal code needs as named constants.
 * Classify is the only lookup, and every IsX helper is Classify followed by one category
 * comparison, so changing a map entry changes the matching helper too. The constants feed this
 * map, the switch statements in PendingWalletProjection and the pairing in
 * PairedReturnEffectResolver, so the same text must be used wherever a label is written or
 * compared. Any label not in the map, including null and empty, classifies as Other.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    public static class JournalEntryClassifier
    {
        /// <summary>
        /// Labels are const rather than static readonly because the case labels in
        /// PendingWalletProjection's switch statements need compile-time constants. The text must
        /// match stored journal rows character for character, since lookups are ordinal with no
        /// trimming or normalisation.
        /// </summary>
        public const string SALE = "فاتورة مبيعات";
        /// <summary>
        /// Several labels share one category: SALE, SALE_INSTALLMENT and SALE_LEGACY_ALT all
        /// classify as Sale, so code that must tell them apart has to compare the label itself, not
        /// the category.
        /// </summary>
        public const string SALE_INSTALLMENT = "فاتورة تقسيط";
        public const string SALE_LEGACY_ALT = "فاتورة بيع";
        /// <summary>
        /// QUOTATION's text begins with SALE's text but is a separate key, and matching is
        /// whole-string, so it classifies as Quotation and IsSale is false for it.
        /// </summary>
        public const string QUOTATION = "فاتورة مبيعات عرض أسعار";
        public const string SALES_RETURN = "مرتجع مبيعات";
        public const string SALES_RETURN_ALT = "مرتجع بيع";
        public const string SALES_RETURN_DISBURSE = "صرف مرتجع مبيعات";
        public const string PURCHASE = "فاتورة مشتريات";
        public const string PURCHASE_RETURN = "مرتجع مشتريات";
        public const string PURCHASE_RETURN_DISBURSE = "صرف مرتجع مشتريات";
        public const string COLLECT_CUSTOMER = "تحصيل دفعة من عميل";
        public const string COLLECT_CUSTOMER_VCASH = "تحصيل دفعة من العميل فودافون كاش";
        public const string COLLECT_CUSTOMER_BANK = "تحصيل دفعة من العميل الي الحساب البنكي";
        public const string COLLECT_MEMBER = "تحصيل دفعة من المشترك";
        public const string COLLECT_MAINTENANCE = "تحصيل دفعة صيانة";
        public const string COLLECT_CUSTOMER_SHORT = "تحصيل من عميل";
        public const string PAYOUT_CUSTOMER = "تسديد دفعة لعميل";
        public const string PAYOUT_CUSTOMER_2 = "تسديد دفعة للعميل";
        public const string PAYOUT_CUSTOMER_VCASH = "تسديد دفعة الي العميل فودافون كاش";
        public const string PAYOUT_CUSTOMER_BANK = "تسديد دفعة الي العميل من الحساب البنكي";
        public const string PAY_SUPPLIER = "تسديد دفعة للمورد";
        public const string PAY_SUPPLIERS = "تسديد للموردين";
        public const string REFUND_FROM_SUPPLIER = "تحصيل دفعة من المورد";
        public const string CHEQUE_COLLECT = "تحصيل شيك";
        public const string CHEQUE_COLLECT_POS = "تحصيل دفعة من العميل بشيك";
        /// <summary>
        /// The CHEQUE_*_LEGACY labels classify like their current counterparts here but do not
        /// appear in PendingWalletProjection's switches, so there they get no party kind and no
        /// wallet delta.
        /// </summary>
        public const string CHEQUE_COLLECT_LEGACY_DR = "رصيد مستلم من شيك";
        public const string CHEQUE_COLLECT_LEGACY_RES = "تحصيل شيك من الخزنة";
        public const string CHEQUE_COLLECT_LEGACY_BNK = "تحصيل شيك من البنك";
        public const string CHEQUE_PAY = "دفع شيك";
        public const string CHEQUE_PAY_POS = "تسديد دفعة للمورد بشيك";
        public const string CHEQUE_PAY_LEGACY_RES = "دفع شيك من الخزنة";
        public const string CHEQUE_PAY_LEGACY_BNK = "دفع شيك من البنك";
        /// <summary>
        /// The three *_MIRROR labels classify as TreasuryMovement, so IsSale and IsPurchase return
        /// false for them even though their text extends SALE and PURCHASE.
        /// </summary>
        public const string SALE_WALLET_MIRROR = "فاتورة مبيعات نقدي الدفع بواسطة محفظة الكترونية";
        public const string PURCHASE_WALLET_MIRROR = "فاتورة مشتريات نقدي الدفع بواسطة محفظة الكترونية";
        public const string PURCHASE_BANK_MIRROR = "فاتورة مشتريات الدفع بواسطة الحساب البنكي";
        public const string EXPENSE = "سند مصروفات";
        /// <summary>
        /// Ordinal comparison makes lookups exact: letter forms, spacing and case all have to
        /// match. The indexer-style initializer assigns rather than adds, so a repeated key would
        /// keep the last category instead of throwing during type initialization, and
        /// KnownLabelCount counts distinct keys only.
        /// </summary>
        static readonly Dictionary<string, JournalCategory> Map =
            new Dictionary<string, JournalCategory>(StringComparer.Ordinal)
            {
                [(SALE)] = JournalCategory.Sale,
                [(SALE_INSTALLMENT)] = JournalCategory.Sale,
                [(SALE_LEGACY_ALT)] = JournalCategory.Sale,
                [(QUOTATION)] = JournalCategory.Quotation,
                [(SALES_RETURN)] = JournalCategory.SalesReturn,
                [(SALES_RETURN_ALT)] = JournalCategory.SalesReturn,
                [(SALES_RETURN_DISBURSE)] = JournalCategory.SalesReturnDisbursement,
                [(PURCHASE)] = JournalCategory.Purchase,
                [(PURCHASE_RETURN)] = JournalCategory.PurchaseReturn,
                [(PURCHASE_RETURN_DISBURSE)] = JournalCategory.PurchaseReturnDisbursement,
                [(COLLECT_CUSTOMER)] = JournalCategory.CustomerCollection,
                [(COLLECT_CUSTOMER_VCASH)] = JournalCategory.CustomerCollection,
                [(COLLECT_CUSTOMER_BANK)] = JournalCategory.CustomerCollection,
                [(COLLECT_MEMBER)] = JournalCategory.CustomerCollection,
                [(COLLECT_MAINTENANCE)] = JournalCategory.CustomerCollection,
                [(COLLECT_CUSTOMER_SHORT)] = JournalCategory.CustomerCollection,
                [(PAYOUT_CUSTOMER)] = JournalCategory.CustomerPayout,
                [(PAYOUT_CUSTOMER_2)] = JournalCategory.CustomerPayout,
                [(PAYOUT_CUSTOMER_VCASH)] = JournalCategory.CustomerPayout,
                [(PAYOUT_CUSTOMER_BANK)] = JournalCategory.CustomerPayout,
                [(PAY_SUPPLIER)] = JournalCategory.SupplierPayment,
                [(PAY_SUPPLIERS)] = JournalCategory.SupplierPayment,
                [(REFUND_FROM_SUPPLIER)] = JournalCategory.SupplierRefund,
                [(CHEQUE_COLLECT)] = JournalCategory.ChequeCollection,
                [(CHEQUE_COLLECT_POS)] = JournalCategory.ChequeCollection,
                [(CHEQUE_COLLECT_LEGACY_DR)] = JournalCategory.ChequeCollection,
                [(CHEQUE_COLLECT_LEGACY_RES)] = JournalCategory.ChequeCollection,
                [(CHEQUE_COLLECT_LEGACY_BNK)] = JournalCategory.ChequeCollection,
                [(CHEQUE_PAY)] = JournalCategory.ChequePayment,
                [(CHEQUE_PAY_POS)] = JournalCategory.ChequePayment,
                [(CHEQUE_PAY_LEGACY_RES)] = JournalCategory.ChequePayment,
                [(CHEQUE_PAY_LEGACY_BNK)] = JournalCategory.ChequePayment,
                [(SALE_WALLET_MIRROR)] = JournalCategory.TreasuryMovement,
                [(PURCHASE_WALLET_MIRROR)] = JournalCategory.TreasuryMovement,
                [(PURCHASE_BANK_MIRROR)] = JournalCategory.TreasuryMovement,
                [(EXPENSE)] = JournalCategory.Expense,
                ["تكاليف خدمة"] = JournalCategory.Expense,
                ["إعدام مخزون"] = JournalCategory.Expense,
                ["أمر تصنيع"] = JournalCategory.Expense,
                ["حذف أمر صيانة"] = JournalCategory.Expense,
                ["ترحيل الي الخزنة"] = JournalCategory.TreasuryMovement,
                ["رصيد مستلم من الخزنة"] = JournalCategory.TreasuryMovement,
                ["رصيد مستلم من درج النقدية"] = JournalCategory.TreasuryMovement,
                ["قرض بنكي"] = JournalCategory.TreasuryMovement,
                ["ايداع بنكي"] = JournalCategory.TreasuryMovement,
                ["سحب بنكي"] = JournalCategory.TreasuryMovement,
                ["رصيد مضاف للخزنة"] = JournalCategory.TreasuryMovement,
                ["رصيد منصرف من الخزنة"] = JournalCategory.TreasuryMovement,
                ["رصيد إفتتاحي للخزنة"] = JournalCategory.TreasuryMovement,
                ["رصيد إفتتاحي لدرج النقدية"] = JournalCategory.TreasuryMovement,
                ["رصيد أول المده"] = JournalCategory.TreasuryMovement,
                ["رصيد افتتاحي"] = JournalCategory.TreasuryMovement,
                ["صادر من حساب درج النقدية"] = JournalCategory.TreasuryMovement,
                ["وارد من حساب الصندوق - الخزنة"] = JournalCategory.TreasuryMovement,
                ["سحب الأرباح من المشروع"] = JournalCategory.TreasuryMovement,
                ["سحب الأرباح من حساب الصندوق - الخزنة"] = JournalCategory.TreasuryMovement,
                ["إستلام فودافون كاش"] = JournalCategory.TreasuryMovement,
                ["جلسات"] = JournalCategory.Other,
                ["تجديد إشتراك"] = JournalCategory.Other,
                ["تسجيل مشترك"] = JournalCategory.Other,
                ["تمرينة"] = JournalCategory.Other,
                ["إيقاف إشتراك"] = JournalCategory.Other,
                ["أصول ثابتة"] = JournalCategory.Other,
                ["تم إلغاء التذكير"] = JournalCategory.Other,
                ["شيك"] = JournalCategory.Other,
                ["صيانة"] = JournalCategory.Other,
                ["دفعة مدفوعة"] = JournalCategory.Other,
                ["⚠ معاملة معلّقة (تالفة)"] = JournalCategory.Other,
                ["تحصيل دفعة"] = JournalCategory.CustomerCollection,
                ["تحصيل قسط"] = JournalCategory.CustomerCollection,
                ["طلب إضافة صنف"] = JournalCategory.Other,
                ["غير معروف"] = JournalCategory.Other,
                ["مستحق شحنة على شركة شحن"] = JournalCategory.ShippingCompany,
                ["تحصيل من شركة شحن"] = JournalCategory.ShippingCompany,
                ["تحصيل من شركة شحن بنك"] = JournalCategory.ShippingCompany,
                ["خصم تكلفة شحن من شركة شحن"] = JournalCategory.ShippingCompany,
                ["تسديد لشركة شحن"] = JournalCategory.ShippingCompany,
                ["تسديد لشركة شحن بنك"] = JournalCategory.ShippingCompany,
                ["عكس مستحق شحنة"] = JournalCategory.ShippingCompany,
                ["رسوم شحن بضاعة على المحل"] = JournalCategory.ShippingCompany,
            };

        /// <summary>
        /// Null is folded into the empty string, and both return Other before the lookup, because
        /// Dictionary.TryGetValue throws on a null key. Any other text is looked up as-is; for
        /// example, a stored label with a trailing space misses the map and returns Other, the same
        /// result as an unrecognised label.
        /// </summary>
        public static JournalCategory Classify(string typeSand) {
            var key = typeSand ?? string.Empty;
            if (key.Length == 0) return JournalCategory.Other;
            return Map.TryGetValue(key, out JournalCategory cat) ? cat : JournalCategory.Other;
        }

        /// <summary>
        /// Each helper tests one category, so IsSale is true for any of the three sale labels. Null
        /// and empty input make every helper return false because they classify as Other.
        /// </summary>
        public static bool IsSale(string typeSand)
            => Classify(typeSand) == JournalCategory.Sale;
        public static bool IsSalesReturn(string typeSand)
            => Classify(typeSand) == JournalCategory.SalesReturn;
        public static bool IsPurchase(string typeSand)
            => Classify(typeSand) == JournalCategory.Purchase;
        public static bool IsPurchaseReturn(string typeSand)
            => Classify(typeSand) == JournalCategory.PurchaseReturn;
        public static bool IsCustomerCollection(string typeSand)
            => Classify(typeSand) == JournalCategory.CustomerCollection;
        public static bool IsSupplierPayment(string typeSand)
            => Classify(typeSand) == JournalCategory.SupplierPayment;
        public static bool IsQuotation(string typeSand)
            => Classify(typeSand) == JournalCategory.Quotation;
        /// <summary>
        /// ShippingCompany covers only the shipping labels written as literals in the map; none of
        /// them has a named constant here.
        /// </summary>
        public static bool IsShippingCompany(string typeSand)
            => Classify(typeSand) == JournalCategory.ShippingCompany;
        /// <summary>
        /// True for EXPENSE and for the four literal labels mapped to Expense after it.
        /// </summary>
        public static bool IsExpense(string typeSand)
            => Classify(typeSand) == JournalCategory.Expense;
        public static bool IsSalesReturnDisbursement(string typeSand)
            => Classify(typeSand) == JournalCategory.SalesReturnDisbursement;

        /// <summary>
        /// Counts the map's keys, which are exactly the labels Classify recognises. A label known
        /// to JournalTypeRegistry but absent from this map still classifies as Other.
        /// </summary>
        public static int KnownLabelCount => Map.Count;
    }
}
