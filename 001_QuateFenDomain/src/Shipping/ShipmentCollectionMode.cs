namespace QuateFen.Domain.Shipping
{
    /// <summary>طريقة تحصيل الشحنة؛ بتتخزن كرقم (1 = تحصيل عند الاستلام).</summary>
    public enum ShipmentCollectionMode
    {
        Prepaid = 0,
        Cod = 1
    }
}
