/*
 * Turns each VoidDocumentKind into a fixed snake_case text code with one switch.
 */
namespace QuateFen.Domain.Documents
{
    /// <summary>أكواد سجل الملغيات المتخزنة في DeletedDocumentRow.DocKind.</summary>
    public static class DocumentVoidSchema
    {
        public static string KindCode(VoidDocumentKind kind)
        {
            switch (kind)
            {
                case VoidDocumentKind.Sale: return "sale";
                case VoidDocumentKind.Purchase: return "purchase";
                case VoidDocumentKind.SalesReturn: return "sales_return";
                case VoidDocumentKind.PurchaseReturn: return "purchase_return";
                // Expense has no case of its own: the default returns "expense" for it and for any
                // out-of-range value cast to the enum.
                default: return "expense";
            }
        }
    }
}
