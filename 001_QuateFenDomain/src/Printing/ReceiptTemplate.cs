namespace QuateFen.Domain.Printing
{
    /// <summary>قالب الإيصال؛ بيتخزن كرقم.</summary>
    public enum ReceiptTemplate
    {
        Classic = 0,
        Professional = 1
    }
}
