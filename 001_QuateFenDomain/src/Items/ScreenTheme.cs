namespace QuateFen.Domain.Items
{
    /// <summary>ثيم الشاشة؛ FollowApp يعني زي البرنامج.</summary>
    public enum ScreenTheme
    {
        FollowApp = 0,
        Light,
        Dark
    }
}
