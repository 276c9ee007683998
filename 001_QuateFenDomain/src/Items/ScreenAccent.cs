namespace QuateFen.Domain.Items
{
    /// <summary>لون تمييز الشاشة؛ بيتخزن باسمه.</summary>
    public enum ScreenAccent
    {
        Default = 0,
        LightGreen,
        SkyBlue,
        Orange
    }
}
