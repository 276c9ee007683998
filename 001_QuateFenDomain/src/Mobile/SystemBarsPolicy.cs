/*
 * Chooses colours and icon tones for the status and navigation bars. The status bar defaults to a
 * brand colour with light icons, while the navigation bar colour and its icon tone follow the
 * theme. The three-argument Resolve takes custom colours and falls back field by field to the
 * one-argument result when a value is not #RRGGBB. IsBrandStatusColor tests whether a colour lies
 * near the brand colour.
 */
using System;
using System.Globalization;

namespace QuateFen.Domain.Mobile;

public sealed class SystemBarsLook
{
    public string StatusBarHex { get; }

    public bool StatusIconsLight { get; }

    public string NavBarHex { get; }

    public bool NavIconsLight { get; }

    public SystemBarsLook(string statusBarHex, bool statusIconsLight,
                          string navBarHex, bool navIconsLight)
    {
        StatusBarHex = statusBarHex;
        StatusIconsLight = statusIconsLight;
        NavBarHex = navBarHex;
        NavIconsLight = navIconsLight;
    }
}

public static class SystemBarsPolicy
{
    public const string BrandStatusBarHex = "#1565C0";
    public const string LightBackgroundHex = "#F5F6FA";
    public const string DarkBackgroundHex = "#121212";

    /// <summary>
    /// The largest per-channel difference, on a 0–255 scale, that IsBrandStatusColor still accepts.
    /// </summary>
    public const int BrandTolerance = 28;

    public static SystemBarsLook Resolve(bool darkTheme)
        => new SystemBarsLook(BrandStatusBarHex,
                              statusIconsLight: true,
                              navBarHex: darkTheme ? DarkBackgroundHex : LightBackgroundHex,
                              navIconsLight: darkTheme);

    public static SystemBarsLook Resolve(bool darkTheme, string statusBarHex, string navBarHex)
    {
        var fallback = Resolve(darkTheme);
        return new SystemBarsLook(
            IsHex(statusBarHex) ? statusBarHex : fallback.StatusBarHex,
            statusIconsLight: true,
            navBarHex: IsHex(navBarHex) ? navBarHex : fallback.NavBarHex,
            navIconsLight: darkTheme);
    }

    /// <summary>
    /// Accepts exactly '#' plus six hex digits of either case. Shorthand forms, alpha digits or a
    /// missing '#' fail.
    /// </summary>
    private static bool IsHex(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex) || hex.Length != 7 || hex[0] != '#') return false;
        for (int i = 1; i < 7; i++) if (!Uri.IsHexDigit(hex[i])) return false;
        return true;
    }

    /// <summary>
    /// Checks only the length and the leading '#'. Non-hex digits make int.Parse throw
    /// FormatException.
    /// </summary>
    public static (int r, int g, int b) ToRgb(string hex)
    {
        if (string.IsNullOrWhiteSpace(hex) || hex.Length != 7 || hex[0] != '#')
            throw new ArgumentException("expected #RRGGBB", nameof(hex));

        int r = int.Parse(hex.Substring(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        int g = int.Parse(hex.Substring(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        int b = int.Parse(hex.Substring(5, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return (r, g, b);
    }

    /// <summary>
    /// The brand colour is (21, 101, 192). With the default of 28, (40, 110, 200) matches, but (60,
    /// 101, 192) does not, since 39 exceeds 28. All three channels must pass.
    /// </summary>
    public static bool IsBrandStatusColor(int r, int g, int b, int tolerance = BrandTolerance)
    {
        var (R, G, B) = ToRgb(BrandStatusBarHex);
        return Math.Abs(r - R) <= tolerance
            && Math.Abs(g - G) <= tolerance
            && Math.Abs(b - B) <= tolerance;
    }
}
