namespace QuateFen.Domain.Sales
{
    /// <summary>نوع السطر الصفري: كمية صفر، سعر صفر، أو الاتنين.</summary>
    public enum ZeroLineKind
    {
        ZeroQuantity,
        ZeroPrice,
        ZeroQtyAndPrice
    }
}
