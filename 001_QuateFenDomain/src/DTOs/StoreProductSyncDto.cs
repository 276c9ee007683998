namespace QuateFen.Domain.DTOs
{
    /// <summary>رصيد صنف في مخزن من بيانات المزامنة.</summary>
    public sealed class StoreProductSyncDto
    {
        public int Id { get; set; }
        public int Product_ID { get; set; }
        public int Store_ID { get; set; }
        public decimal Amount { get; set; }
        public bool Deleted { get; set; }
    }
}
