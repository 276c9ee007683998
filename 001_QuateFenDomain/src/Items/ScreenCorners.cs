namespace QuateFen.Domain.Items
{
    /// <summary>شكل أركان الشاشة.</summary>
    public enum ScreenCorners
    {
        Normal = 0,
        Rounded
    }
}
