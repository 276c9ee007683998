/*
 * Holds the set of journal type labels the system recognises. The set is built once from Core, the
 * All collections of the contracting, shipping, fixed-asset and investor kind classes, and Extra.
 * IsKnown answers membership by exact ordinal text, and All hands out a copy; categorising a label
 * is left to JournalEntryClassifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Journal
{
    public static class JournalTypeRegistry
    {
        public static readonly string[] Core = new[]
        {
            "فاتورة مبيعات", "فاتورة مبيعات نقدي الدفع بواسطة محفظة الكترونية",
            "فاتورة مبيعات عرض أسعار", "مرتجع مبيعات", "صرف مرتجع مبيعات",
            "فاتورة مشتريات", "فاتورة مشتريات نقدي الدفع بواسطة محفظة الكترونية",
            "فاتورة مشتريات الدفع بواسطة الحساب البنكي",
            "مرتجع مشتريات", "صرف مرتجع مشتريات",
            "تحصيل دفعة من عميل", "تحصيل دفعة من العميل فودافون كاش",
            "تحصيل دفعة من العميل الي الحساب البنكي", "تحصيل دفعة من العميل بشيك",
            "تسديد دفعة لعميل", "تسديد دفعة للعميل",
            "تسديد دفعة الي العميل فودافون كاش", "تسديد دفعة الي العميل من الحساب البنكي",
            "دفعة مدفوعة", "رصيد أول المده", "رصيد افتتاحي", "تم إلغاء التذكير",
            "تسديد دفعة للمورد", "تسديد دفعة للمورد بشيك", "تسديد للموردين",
            "تحصيل دفعة من المورد",
            "تحصيل شيك", "دفع شيك", "شيك",
            "سند مصروفات", "تكاليف خدمة", "إعدام مخزون", "أمر تصنيع",
            "ترحيل الي الخزنة", "رصيد مستلم من درج النقدية",
            "رصيد إفتتاحي لدرج النقدية", "صادر من حساب درج النقدية",
            "رصيد إفتتاحي للخزنة", "رصيد مستلم من الخزنة", "رصيد مضاف للخزنة",
            "رصيد منصرف من الخزنة", "وارد من حساب الصندوق - الخزنة",
            "ايداع بنكي", "سحب بنكي", "قرض بنكي",
            "سحب الأرباح من حساب الصندوق - الخزنة", "سحب الأرباح من المشروع",
            "صيانة", "تحصيل دفعة صيانة", "إنهاء صيانة", "إلغاء صيانة", "حذف أمر صيانة",
            "جلسات", "⚠ معاملة معلّقة (تالفة)",
        };

        /// <summary>
        /// Extra is empty; any label added to this initializer is merged by Build together with the
        /// other sources.
        /// </summary>
        public static readonly string[] Extra = new string[] { };

        static HashSet<string> Build()
        {
            // Ordinal comparison matches JournalEntryClassifier's exact-text rule; a label
            // repeated across sources collapses into one entry.
            var set = new HashSet<string>(Core, StringComparer.Ordinal);
            foreach (string kind in QuateFen.Domain.Contracting.ContractingTxKinds.All)
                set.Add(kind);
            foreach (string kind in QuateFen.Domain.Shipping.ShippingTxKinds.All)
                set.Add(kind);
            foreach (string kind in QuateFen.Domain.FixedAssets.FixedAssetTxKinds.All)
                set.Add(kind);
            foreach (string kind in QuateFen.Domain.Investors.InvestorTxKinds.All)
                set.Add(kind);
            foreach (string kind in Extra) set.Add(kind);
            return set;
        }

        /// <summary>
        /// Static initializers run in textual order, so Known must stay below Core and Extra. If it
        /// were moved above them, Build would read null arrays and type initialization would fail.
        /// Because the set is built once, later writes into the public Core or Extra arrays do not
        /// change it.
        /// </summary>
        static readonly HashSet<string> Known = Build();

        public static bool IsKnown(string typeSand)
            => !string.IsNullOrEmpty(typeSand) && Known.Contains(typeSand);

        /// <summary>
        /// Returns a new list on each call, in HashSet enumeration order, which need not follow
        /// Core's order.
        /// </summary>
        public static IReadOnlyCollection<string> All => Known.ToList();
    }
}
