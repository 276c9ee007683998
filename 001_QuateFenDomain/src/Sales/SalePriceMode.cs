namespace QuateFen.Domain.Sales
{
    /// <summary>نوع سعر البيع؛ Retail هو الافتراضي.</summary>
    public enum SalePriceMode
    {
        Retail = 0,
        Wholesale,
        WholesaleCredit,
        Cash,
        Cost
    }
}
