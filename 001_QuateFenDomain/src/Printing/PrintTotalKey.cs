namespace QuateFen.Domain.Printing
{
    /// <summary>مفاتيح صفوف الإجماليات في المستند المطبوع.</summary>
    public enum PrintTotalKey
    {
        TotalQty,
        Subtotal,
        Discount,
        Shipping,
        Vat,
        Net,
        Refunded,
        Summary,
        ItemsCount
    }
}
