/*
 * Lists five printable document kinds, numbered 0 to 4 in order.
 */
namespace QuateFen.Domain.Printing
{
    /// <summary>نوع المستند المطبوع.</summary>
    public enum PrintDocKind
    {
        SaleInvoice,
        SaleReturn,
        PurchaseInvoice,
        StockTransfer,
        DayBookList
    }
}
