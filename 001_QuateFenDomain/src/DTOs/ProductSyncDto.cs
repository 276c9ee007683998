/*
 * Carries a product's integer ID, its name and a Deleted flag.
 */
namespace QuateFen.Domain.DTOs
{
    /// <summary>صنف من بيانات المزامنة.</summary>
    public sealed class ProductSyncDto
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool Deleted { get; set; }
    }
}
