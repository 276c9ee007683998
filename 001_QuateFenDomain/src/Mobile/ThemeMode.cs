namespace QuateFen.Domain.Mobile;

/// <summary>ثيم الموبايل؛ System يعني زي الجهاز.</summary>
public enum ThemeMode
{
    System = 0,
    Light,
    Dark
}
