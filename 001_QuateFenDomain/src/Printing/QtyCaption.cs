namespace QuateFen.Domain.Printing
{
    /// <summary>عنوان عمود الكمية؛ بيتخزن كرقم.</summary>
    public enum QtyCaption
    {
        Pieces = 0,
        Count = 1
    }
}
