using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// Values are ordered so the default (zero) is Unknown; an unset identity is never mistaken for
    /// a side.
    /// </summary>
    public enum PartySide
    {
        Unknown = 0,
        Customer = 1,
        Supplier = 2,
        NotParty = 3
    }

    /// <summary>
    /// هوية طرف قيد الدفتر (العميل ولّا المورد)، من الحقائق الثابتة بس
    /// لا من الاسم المكرّر ولا من الكود المتصادم:
    /// <para>① الفاتورة: فاتورة/مرتجع مبيعات ⇒ عميل، فاتورة/مرتجع مشتريات ⇒ مورد.</para>
    /// <para>② نوع الحركة لو خاص بجانب واحد.</para>
    /// <para>③ افتتاحي «له/عليه»، وبعدها الاسم لو موجود في جدول واحد بس.</para>
    /// </summary>
    public sealed class PartyIdentity
    {
        public PartySide Side;                 // Customer | Supplier | NotParty | Unknown
        public int PartyId;                    // id الحقيقي لو اتحسم
        /// <summary>الهوية جاية من فاتورة الطرف المباشرة (مش افتراضي نوع القيد).</summary>
        public bool FromBill;

        public string Basis = "";              // طريقة الحسم (للعرض)

        /// <summary>القيد مرسوم عند الطرف المالك نفسه (بالكود/الاسم) — يعني ظاهر في دفتره.</summary>
        public bool OwnerSeesRow;

        /// <summary>
        /// Zero or negative ids mean the party could not be pinned down.
        /// </summary>
        public bool HasPartyId { get { return PartyId > 0; } }
    }

    /// <summary>
    /// الخرائط اللي بتتجمَّع مرة واحدة من الداتا كلها.
    /// </summary>
    public sealed class PartyIdentityMaps
    {
        // فاتورة ⇒ العميل/المورد
        public IDictionary<int, int> SalesBillToCustomer = new Dictionary<int, int>();     // فاتورة مبيعات ⇒ عميل
        public IDictionary<int, int> PurchaseBillToSupplier = new Dictionary<int, int>();  // فاتورة مشتريات ⇒ مورد
        public IDictionary<int, int> SalesReturnToCustomer = new Dictionary<int, int>();   // مرتجع مبيعات + صرف مرتجع مبيعات ⇒ عميل
        public IDictionary<int, int> PurchaseReturnToSupplier = new Dictionary<int, int>(); // مرتجع مشتريات + صرف مرتجع مشتريات ⇒ مورد
        public IDictionary<int, int> QuoteBillToCustomer = new Dictionary<int, int>();     // عرض سعر ⇒ عميل
        // الأكواد والأسماء ⇒ الطرف
        public IDictionary<string, int> CustomerCodeToId = new Dictionary<string, int>(StringComparer.Ordinal);  // كود عميل ⇒ العميل
        public IDictionary<string, int> SupplierCodeToId = new Dictionary<string, int>(StringComparer.Ordinal);  // كود مورد ⇒ المورد
        public IDictionary<string, int> CustomerNameToId = new Dictionary<string, int>(StringComparer.Ordinal);
        public IDictionary<string, int> SupplierNameToId = new Dictionary<string, int>(StringComparer.Ordinal);
        // بيانات الطرف المالك نفسه — لتحديد هل القيد مرسوم عنده
        public IDictionary<int, string> CustomerIdToCode = new Dictionary<int, string>();                          // عميل ⇒ كوده
        public IDictionary<int, string> SupplierIdToName = new Dictionary<int, string>();                          // مورد ⇒ اسمه
        public ISet<string> CustomerCodes = new HashSet<string>(StringComparer.Ordinal);                           // كل أكواد العملاء
        public ISet<string> SupplierNames = new HashSet<string>(StringComparer.Ordinal);
        public IDictionary<int, string> CustomerIdToName = new Dictionary<int, string>();
        public IDictionary<string, IList<string>> NamesByCode = new Dictionary<string, IList<string>>(StringComparer.Ordinal);
    }

    public static class PartyIdentityResolver
    {
        // وصف القيد الافتتاحي: «له» ⇒ مورد · «عليه» ⇒ عميل.
        public const string OpeningCredit = "له";
        public const string OpeningDebit = "عليه";

        /// <summary>مين صاحب القيد ده — بترتيب اليقين.</summary>
        public static PartyIdentity Resolve(string typeSand, int? billId, string description,
            string xCode, string nameX, PartyIdentityMaps maps)
        {
            // The side is decided first, then visibility is marked on the result; visibility never
            // changes the side.
            var id = ResolveCore(typeSand, billId, description, xCode, nameX, maps);
            MarkOwnerVisibility(id, xCode, nameX, maps);
            return id;
        }

        /// <summary>علامة الرؤية: العميل بيتطابق بكوده ثم باسم الصف، والمورد باسمه.
        /// من غير id محسوم: الكود من أكواد العملاء / الاسم من أسماء الموردين.</summary>
        static void MarkOwnerVisibility(PartyIdentity id, string xCode, string nameX, PartyIdentityMaps maps)
        {
            if (id == null || maps == null) return;
            if (id.Side != PartySide.Customer && id.Side != PartySide.Supplier) return;
            // With a resolved id, a customer must match both by code and by row name; a supplier
            // by name only.
            if (id.PartyId > 0)
            {
                string code;
                if (id.Side == PartySide.Customer)
                {
                    if (maps.CustomerIdToCode != null && maps.CustomerIdToCode.TryGetValue(id.PartyId, out code)
                        && string.Equals(code, xCode, StringComparison.Ordinal))
                        id.OwnerSeesRow = OwnerRendersRow(id.PartyId, xCode, nameX, maps);
                }
                else if (maps.SupplierIdToName != null && maps.SupplierIdToName.TryGetValue(id.PartyId, out code))
                    id.OwnerSeesRow = string.Equals(code, nameX, StringComparison.Ordinal);
                return;
            }
            if (id.Side == PartySide.Customer)
                id.OwnerSeesRow = xCode != null && maps.CustomerCodes != null && maps.CustomerCodes.Contains(xCode);
            else
                id.OwnerSeesRow = nameX != null && maps.SupplierNames != null && maps.SupplierNames.Contains(nameX);
        }

        /// <summary>هل الصف مرسوم عند العميل ده فعلاً (بقواعد LedgerOwnershipScope):
        /// اسم الصف مقارن بأسماء الأطراف التانية على نفس الكود.</summary>
        static bool OwnerRendersRow(int customerId, string xCode, string nameX, PartyIdentityMaps maps)
        {
            // A row with no counterpart name is treated as shown to the customer.
            if (string.IsNullOrWhiteSpace(nameX)) return true; // حركة بلا اسم مقابل
            if (maps.CustomerIdToName == null || maps.NamesByCode == null) return false;
            string selfName;
            if (!maps.CustomerIdToName.TryGetValue(customerId, out selfName)) return false;
            IList<string> others;
            // The row counts as the customer's only if its name is not one of the other names
            // recorded on the same code.
            if (!maps.NamesByCode.TryGetValue((xCode ?? "").Trim(), out others) || others == null) return false;
            return LedgerOwnershipScope.BelongsToParty(nameX, LedgerOwnershipScope.OtherPartyNameSet(selfName, others));
        }

        static PartyIdentity ResolveCore(string typeSand, int? billId, string description,
            string xCode, string nameX, PartyIdentityMaps maps)
        {
            var id = new PartyIdentity { Side = PartySide.Unknown, PartyId = 0, Basis = "" };
            var t = (typeSand ?? "").Trim();
            if (maps == null) { id.Basis = "مفيش خرائط"; return id; }

            // The type is tested against both scopes; a type in neither is cash or expense and
            // never resolves to a party.
            bool isCustomerType = AccountLedgerConsistency.IsInScope(false, t);
            bool isSupplierType = AccountLedgerConsistency.IsInScope(true, t);
            if (!isCustomerType && !isSupplierType) { id.Side = PartySide.NotParty; id.Basis = "نوع مش بتاع طرف (خزنة/مصروفات)"; return id; }

            // ① الفاتورة الصريحة (أقوى دليل)
            if (billId.HasValue && billId.Value > 0)
            {
                int p; var map = BillMapFor(t, maps);
                // A bill id that maps to no party falls through to the type rule instead of
                // failing.
                if (map != null && map.TryGetValue(billId.Value, out p) && p > 0)
                {
                    // When the type is in both scopes, a bill match defaults to customer.
                    id.Side = (isSupplierType && !isCustomerType) ? PartySide.Supplier : PartySide.Customer;
                    id.PartyId = p; id.Basis = "من الفاتورة رقم " + billId.Value; id.FromBill = true; return id;
                }
            }
            // ② نوع القيد واضح
            if (isCustomerType ^ isSupplierType)
            {
                id.Side = isCustomerType ? PartySide.Customer : PartySide.Supplier; id.Basis = "من نوع القيد";
                id.PartyId = LookupCode(id.Side, xCode, maps);
                if (id.PartyId > 0) id.Basis += " + الكود";
                else { int p = LookupName(id.Side, nameX, maps); if (p > 0) { id.PartyId = p; id.Basis += " + الاسم"; } }
                return id;
            }
            // ③ القيد المحايد — الافتتاحي «له/عليه» أولاً
            var descT = (description ?? "").Trim();
            // The opening description must equal "له" or "عليه" exactly after trimming; anything
            // else falls to the name rule.
            if (descT == OpeningCredit || descT == OpeningDebit)
            {
                id.Side = descT == OpeningCredit ? PartySide.Supplier : PartySide.Customer;
                id.Basis = "افتتاحي «" + descT + "»";
                id.PartyId = LookupCode(id.Side, xCode, maps);
                if (id.PartyId > 0) id.Basis += " + الكود";
                else { int p = LookupName(id.Side, nameX, maps); if (p > 0) { id.PartyId = p; id.Basis += " + الاسم"; } }
                return id;
            }

            var name = (nameX ?? "").Trim();
            if (name.Length > 0)
            {
                int cId, sId;
                bool isC = maps.CustomerNameToId.TryGetValue(name, out cId) && cId > 0;
                bool isS = maps.SupplierNameToId.TryGetValue(name, out sId) && sId > 0;
                // A name in both tables, or in neither, decides nothing and falls through to
                // Unknown.
                if (isC ^ isS) { id.Side = isC ? PartySide.Customer : PartySide.Supplier; id.PartyId = isC ? cId : sId; id.Basis = "من الاسم (موجود في جدول واحد بس)"; return id; }
                // اسم موجود في الجدولين أو مش موجود ⇒ مش بيحسم.
            }
            id.Side = PartySide.Unknown; id.PartyId = 0; id.Basis = "غير محسوم — محتاج قرارك";
            return id;
        }

        static IDictionary<int, int> BillMapFor(string t, PartyIdentityMaps m)
        {
            // Matching is exact on the trimmed type; types not listed get no bill map, so the bill
            // rule is skipped.
            switch (t)
            {
                case "فاتورة مبيعات": case "فاتورة مبيعات نقدي الدفع بواسطة محفظة الكترونية": return m.SalesBillToCustomer;
                case "فاتورة مبيعات عرض أسعار": return m.QuoteBillToCustomer;
                case "مرتجع مبيعات": case "صرف مرتجع مبيعات": return m.SalesReturnToCustomer;
                case "فاتورة مشتريات": case "فاتورة مشتريات نقدي الدفع بواسطة محفظة الكترونية": return m.PurchaseBillToSupplier;
                case "مرتجع مشتريات": case "صرف مرتجع مشتريات": return m.PurchaseReturnToSupplier;
                default: return null;
            }
        }

        // الكود قبل الاسم.
        static int LookupCode(PartySide side, string code, PartyIdentityMaps m)
        {
            var key = (code ?? "").Trim(); if (key.Length == 0) return 0;
            int v;
            var map = side == PartySide.Supplier ? m.SupplierCodeToId : m.CustomerCodeToId;
            return map != null && map.TryGetValue(key, out v) ? v : 0;
        }

        static int LookupName(PartySide side, string name, PartyIdentityMaps m)
        {
            var key = (name ?? "").Trim(); if (key.Length == 0) return 0;
            int v;
            var map = side == PartySide.Supplier ? m.SupplierNameToId : m.CustomerNameToId;
            return map != null && map.TryGetValue(key, out v) ? v : 0;
        }

        /// <summary>
        /// هل القيد ده يظهر في دفتر الطرف؛ لو القرار مش محسوم (<see cref="Decide"/> بيرجّع null) يفضل ظاهر.
        /// </summary>
        public static bool BelongsTo(PartyIdentity id, int myPartyId, bool iAmSupplier)
        {
            // Undecided rows stay visible so that nothing is hidden from the ledger by mistake.
            return Decide(id, myPartyId, iAmSupplier) ?? true;
        }

        /// <summary>قرار الانتماء: true/false لو محسوم، null لو يمشي بالفلتر العادي.</summary>
        public static bool? Decide(PartyIdentity id, int myPartyId, bool iAmSupplier)
        {
            if (id == null) return null;
            if (id.Side == PartySide.NotParty) return null; // خزنة/مصروفات
            if (id.Side == PartySide.Unknown) return null;   // غامض
            // A row that belongs to the other side is hidden only when its own owner shows it;
            // otherwise the normal filter decides.
            if ((id.Side == PartySide.Supplier) != iAmSupplier)
            {
                // طرف من الجانب التاني: لو مرسوم عند مالكه ⇒ مش بتاعنا، وإلا يمشي بالفلتر العادي
                return id.OwnerSeesRow ? false : (bool?)null;
            }
            if (id.PartyId > 0)
            {
                if (id.FromBill)
                    // فاتورة موثوقة: صاحبها هو الطرف ده، أو طرف تاني مرسوم عنده
                    return id.PartyId == myPartyId ? (bool?)true : (id.OwnerSeesRow ? false : (bool?)null);
                // A party id found only from the code or name is not trusted enough to decide.
                return null;
            }
            return null; // افتتاحي / بدون فاتورة ⇒ يمشي بالفلتر العادي
        }

        /// <summary>تسمية العرض.</summary>
        public static string SideLabel(PartySide side)
        {
            switch (side) { case PartySide.Customer: return "عميل"; case PartySide.Supplier: return "مورد"; case PartySide.NotParty: return "—"; default: return "؟"; }
        }
    }
}
