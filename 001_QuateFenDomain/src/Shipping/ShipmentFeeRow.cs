/*
 * Plain mutable holder for a decimal fee and two integer codes.
 */
namespace QuateFen.Domain.Shipping
{
    public sealed class ShipmentFeeRow
    {
        public decimal Fee { get; set; }

        public int Status { get; set; }

        public int CollectionMode { get; set; }
    }
}
