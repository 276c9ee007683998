using System.Collections.Generic;

namespace QuateFen.Domain.Documents
{
    /// <summary>سطر من سطور الفاتورة بالأصناف: رقم الصنف (connector) + الكمية.</summary>
    public sealed class VoidDocLine
    {
        public int ConnectorId { get; set; }
        public decimal Quantity { get; set; }
    }

    /// <summary>صف دفتر اليومية المتحمّل على الفاتورة.</summary>
    public sealed class VoidJournalRow
    {
        public int Id { get; set; }
        public string TypeSand { get; set; }
        public decimal Amount { get; set; }
        public decimal Paid { get; set; }
        public decimal Profit { get; set; }
        public decimal TotalQ { get; set; }
        public decimal TotalDisLE { get; set; }
        public decimal TotalVat { get; set; }
        /// <summary>
        /// OldRased and RasedNow are the balance before and after this row, copied onto the contra
        /// row.
        /// </summary>
        public decimal OldRased { get; set; }
        public decimal RasedNow { get; set; }
        public int? BillId { get; set; }
        public string Description { get; set; }
    }

    /// <summary>صف دفتر يومية الصندوق اللي متحمّل على الفاتورة دي.</summary>
    public sealed class VoidDrawerRow
    {
        public int Id { get; set; }
        public string TypeSand { get; set; }
        public decimal Incoming { get; set; }
        public decimal Issued { get; set; }
        public int? BillId { get; set; }
    }

    /// <summary>
    /// لقطة من الفاتورة والأثر المحاسبي المترحّل عليها، مقروءة قبل الإلغاء.
    /// PartyWalletNow = رصيد الطرف وقت الفحص (null لو مفيش طرف).
    /// </summary>
    public sealed class VoidDocSnapshot
    {
        /// <summary>
        /// Which kind of document this is decides the stock label and which locator is used.
        /// </summary>
        public VoidDocumentKind Kind { get; set; }
        public int DocId { get; set; }
        public bool PartyIsSupplier { get; set; }
        /// <summary>
        /// Null means the document has no party, which leaves the plan's HasParty false.
        /// </summary>
        public decimal? PartyWalletNow { get; set; }
        public List<VoidDocLine> Lines { get; set; }
        public List<VoidJournalRow> Journal { get; set; }
        public List<VoidDrawerRow> Drawer { get; set; }
    }

    /// <summary>حركة مخزن عكسية.</summary>
    public sealed class ContraStockMove
    {
        public int ConnectorId { get; set; }
        public decimal Delta { get; set; }
        public string Label { get; set; }
    }

    /// <summary>صف عكسي لقيد في دفتر اليومية، مربوط بالصف الأصلي عن طريق SourceId.</summary>
    public sealed class ContraJournalRow
    {
        public int SourceId { get; set; }
        public string TypeSand { get; set; }
        public decimal Amount { get; set; }
        public decimal Paid { get; set; }
        public decimal Profit { get; set; }
        public decimal TotalQ { get; set; }
        public decimal TotalDisLE { get; set; }
        public decimal TotalVat { get; set; }
        public string Description { get; set; }
        public int? BillId { get; set; }
        /// <summary>
        /// When set, the contra row is attached to the new contra document instead of keeping the
        /// source BillId.
        /// </summary>
        public bool LinkToContraDocument { get; set; }
        public bool Stamped { get; set; }
        public decimal OldRased { get; set; }
        public decimal RasedNow { get; set; }
    }

    /// <summary>نفس الفكرة لكن لصف دفتر الصندوق.</summary>
    public sealed class ContraDrawerRow
    {
        public int SourceId { get; set; }
        public string TypeSand { get; set; }
        public decimal Incoming { get; set; }
        public decimal Issued { get; set; }
        public int? BillId { get; set; }
        public bool LinkToContraDocument { get; set; }
    }

    /// <summary>
    /// خطة الإلغاء العكسي: حركات المخزن، أثر محفظة الطرف، والصفوف العكسية لدفتر اليومية والصندوق.
    /// المشاكل اللي تمنع التنفيذ بتتضاف لقايمة Problems عشان الشاشة تعرضها.
    /// </summary>
    public sealed class ContraPlan
    {
        /// <summary>
        /// Stock moves reverse the item lines; each Delta has the opposite sign to the original
        /// movement.
        /// </summary>
        public List<ContraStockMove> Stock { get; } = new List<ContraStockMove>();
        public bool HasParty { get; set; }
        public decimal WalletBefore { get; set; }
        public decimal WalletDelta { get; set; }
        /// <summary>
        /// WalletAfter is expected to equal WalletBefore plus WalletDelta, e.g. 500 plus -200 gives
        /// 300.
        /// </summary>
        public decimal WalletAfter { get; set; }
        public List<ContraJournalRow> Journal { get; } = new List<ContraJournalRow>();
        public decimal DrawerLogDelta { get; set; }
        public List<ContraDrawerRow> Drawer { get; } = new List<ContraDrawerRow>();
        /// <summary>
        /// A plan with any problem listed is shown but must not be carried out.
        /// </summary>
        public List<string> Problems { get; } = new List<string>();
    }

    /// <summary>نصوص حركات المخزن المتولدة للعكسيات.</summary>
    public static class VoidStockLabels
    {
        public const string SaleContra = "استرجاع كمية - إلغاء فاتورة مبيعات";
        public const string PurchaseContra = "حذف كمية - إلغاء فاتورة شراء";
        public const string SalesReturnContra = "إلغاء مرتجع مبيعات";
        public const string PurchaseReturnContra = "إلغاء مرتجع مشتريات";

        public static string For(VoidDocumentKind kind)
        {
            switch (kind)
            {
                case VoidDocumentKind.Sale: return SaleContra;
                case VoidDocumentKind.Purchase: return PurchaseContra;
                case VoidDocumentKind.SalesReturn: return SalesReturnContra;
                case VoidDocumentKind.PurchaseReturn: return PurchaseReturnContra;
                // Kinds without stock lines, such as expenses, get an empty label.
                default: return "";
            }
        }
    }
}
