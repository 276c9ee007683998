/*
 * Lists three cart line kinds; Normal is 0 and so the default.
 */
namespace QuateFen.Domain.Sales
{
    /// <summary>نوع سطر السلة.</summary>
    public enum CartLineKind
    {
        Normal,
        SoldUnit,
        RetailPiece
    }
}
