namespace QuateFen.Domain.DTOs
{
    /// <summary>مخزن من بيانات المزامنة.</summary>
    public sealed class StoreSyncDto
    {
        public int ID { get; set; }
        public bool Deleted { get; set; }
    }
}
