namespace QuateFen.Domain.Items
{
    /// <summary>شكل شاشة الصنف؛ بيتخزن كرقم.</summary>
    public enum ItemFormLayout
    {
        Classic = 0,
        Ordered = 1,
        Cards = 2
    }
}
