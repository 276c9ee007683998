namespace QuateFen.Domain.Sales
{
    /// <summary>وضع السعر في السلة؛ QuantityOnly بيصفّر الأسعار.</summary>
    public enum CartPriceMode
    {
        Priced = 0,
        QuantityOnly = 1
    }
}
