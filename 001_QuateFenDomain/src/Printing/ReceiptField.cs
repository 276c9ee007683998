namespace QuateFen.Domain.Printing
{
    /// <summary>حقول الإيصال اللي ممكن تتضاف أو تستخبى؛ الرقم بيرتب المفاتيح.</summary>
    public enum ReceiptField
    {
        Logo = 0,
        ShopName = 1,
        Address = 2,
        Phone = 3,
        BillNumber = 4,
        DateTime = 5,
        Mandob = 6,
        Customer = 7,
        CustomerPhone = 8,
        Balances = 9,
        Barcode = 10,
        Footer = 11,
        CustomerCode = 12,
        ShippingVat = 13,
        TotalQty = 14
    }
}
