/*
 * Gives each column an explicit number, 0 to 6, so reordering the members keeps their values.
 */
namespace QuateFen.Domain.Printing
{
    /// <summary>أعمدة الإيصال بترتيب الطباعة.</summary>
    public enum ReceiptColumn
    {
        Index = 0,
        Code = 1,
        Name = 2,
        Unit = 3,
        Qty = 4,
        Price = 5,
        Total = 6
    }
}
