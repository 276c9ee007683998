/*
 * Carries one item edit keyed by ProductId. Text fields are plain strings and every numeric field
 * is a nullable decimal, so a null can be told apart from zero; this class does not say what a
 * null means to the receiver.
 */
namespace QuateFen.Domain.DTOs
{
    /// <summary>طلب تعديل صنف من الموبايل.</summary>
    public sealed class EditItemRequestMessage
    {
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Barcode { get; set; }
        public string Color { get; set; }
        public string Marka { get; set; }
        public string TypeQty { get; set; }
        public string ExpectedBarcode { get; set; }
        public decimal? FullExport { get; set; }
        public decimal? Price { get; set; }
        public decimal? RetailPrice { get; set; }
        public decimal? ConsumerPrice { get; set; }
        public decimal? PriceCash { get; set; }
        public decimal? Demandlimit { get; set; }
        public decimal? QtyInQty { get; set; }
        public decimal? MidInBig { get; set; }
        public decimal? PriceMid { get; set; }
        public decimal? Discount { get; set; }
    }
}
