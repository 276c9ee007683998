/*
 * Carries one purchase line: product and store ids, name, barcode, unit, and decimal price and
 * quantity; no line total is stored.
 */
namespace QuateFen.Domain.DTOs
{
    /// <summary>سطر فاتورة شراء مبعوتة من فرع.</summary>
    public sealed class PurchaseInvoiceItemDto
    {
        public int Product_ID { get; set; }
        public int StoreId { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string Unit { get; set; }
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }
}
