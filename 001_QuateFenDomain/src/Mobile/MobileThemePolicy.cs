/*
 * Builds the mobile colour theme. A stored mode, accent key and home-tile preset id are each
 * resolved to a known value, with a fallback. Tokens then turns the dark flag, accent and preset
 * into a dictionary of colour strings keyed by the MobileThemeTokens names. Accent colours come
 * from inline values or ScreenAppearancePolicy palettes. Preset colours pass contrast checks so
 * header, tile and section text stay readable on their fills. Describe joins the three resolved
 * labels into one status line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Items;

namespace QuateFen.Domain.Mobile;

public sealed class ThemeAccentChoice
{
    public ThemeAccentChoice(string key, string name, string swatch) { Key = key; Name = name; Swatch = swatch; }

    public string Key { get; }

    public string Name { get; }

    public string Swatch { get; }
}

/// <summary>
/// Holds the colours for one home preset. Tokens passes Btn through SafeFill for the header and
/// tiles and uses Bg as the home background. It prefers Text for labels, and keeps Key only when
/// Key reaches 3.0 contrast against the adjusted Btn.
/// </summary>
public sealed class HomeTilePreset
{
    public HomeTilePreset(string id, string name, string btn, string bg, string text, string key)
    {
        Id = id;
        Name = name;
        Btn = btn;
        Bg = bg;
        Text = text;
        Key = key;
    }

    public string Id { get; }

    public string Name { get; }

    public string Btn { get; }

    public string Bg { get; }

    public string Text { get; }

    public string Key { get; }
}

/// <summary>
/// Resource key names for the theme. Tokens writes the same strings as literals, so renaming a
/// constant needs the matching literal in Tokens changed too.
/// </summary>
public static class MobileThemeTokens
{
    public const string Bg = "Soliq.Bg";
    public const string Card = "Soliq.Card";
    public const string CardAlt = "Soliq.CardAlt";
    public const string Input = "Soliq.Input";
    public const string Border = "Soliq.Border";
    public const string Text = "Soliq.Text";
    public const string Text2 = "Soliq.Text2";
    public const string Text3 = "Soliq.Text3";
    public const string Accent = "Soliq.Accent";
    public const string AccentInk = "Soliq.AccentInk";
    public const string AccentTint = "Soliq.AccentTint";
    public const string OnAccent = "Soliq.OnAccent";
    public const string OnAccent2 = "Soliq.OnAccent2";
    public const string Success = "Soliq.Success";
    public const string SuccessInk = "Soliq.SuccessInk";
    public const string SuccessTint = "Soliq.SuccessTint";
    public const string Danger = "Soliq.Danger";
    public const string DangerInk = "Soliq.DangerInk";
    public const string DangerTint = "Soliq.DangerTint";
    public const string Amber = "Soliq.Amber";
    public const string AmberInk = "Soliq.AmberInk";
    public const string AmberTint = "Soliq.AmberTint";
    public const string Shell = "Soliq.Shell";
    public const string Overlay = "Soliq.Overlay";
    public const string Disabled = "Soliq.Disabled";
    public const string HomeBg = "Soliq.HomeBg";
    public const string HomeHeader = "Soliq.HomeHeader";
    public const string HomeHeaderText = "Soliq.HomeHeaderText";
    public const string HomeTile = "Soliq.HomeTile";
    public const string HomeTileText = "Soliq.HomeTileText";
    public const string HomeTileKey = "Soliq.HomeTileKey";
    public const string HomeSectionText = "Soliq.HomeSectionText";
    public const string HomeStatsCard = "Soliq.HomeStatsCard";
    public const string HomeStatsText = "Soliq.HomeStatsText";

    /// <summary>
    /// Every branch of Tokens sets each of these 34 keys, so any entry here can be looked up in the
    /// returned dictionary.
    /// </summary>
    public static readonly string[] All =
    {
        Bg, Card, CardAlt, Input, Border, Text, Text2, Text3,
        Accent, AccentInk, AccentTint, OnAccent, OnAccent2,
        Success, SuccessInk, SuccessTint, Danger, DangerInk, DangerTint,
        Amber, AmberInk, AmberTint, Shell, Overlay, Disabled,
        HomeBg, HomeHeader, HomeHeaderText, HomeTile, HomeTileText, HomeTileKey,
        HomeSectionText, HomeStatsCard, HomeStatsText,
    };
}

public static class MobileThemePolicy
{
    public const string ModeKey = "app_theme";
    public const string AccentKey = "app_accent";
    public const string HomePresetKey = "home_tile_preset";

    public const string DefaultAccent = "Default";
    public const string ClassicAccent = "Classic";
    public const string DefaultPreset = "default";

    private const string White = "#FFFFFF";
    private const string Ink = "#1A1D27";

    /// <summary>
    /// Lookup follows list order. DefaultAccent must stay in this list: ResolveAccentKey falls back
    /// to it, and AccentName calls First on the result.
    /// </summary>
    public static readonly IReadOnlyList<ThemeAccentChoice> Accents = new List<ThemeAccentChoice>
    {
        new ThemeAccentChoice(DefaultAccent, "أزرق (الأساسي)", "#3F5FE8"),
        new ThemeAccentChoice("LightGreen", "أخضر", "#15803D"),
        new ThemeAccentChoice("SkyBlue", "سماوي", "#0369A1"),
        new ThemeAccentChoice("Orange", "برتقالي", "#C2410C"),
        new ThemeAccentChoice(ClassicAccent, "أزرق كلاسيك (القديم)", "#1565C0"),
    };

    /// <summary>
    /// The first entry is the fallback in ResolvePreset. Its id equals DefaultPreset, which makes
    /// Tokens derive the home colours from the accent rather than from this row.
    /// </summary>
    public static readonly IReadOnlyList<HomeTilePreset> HomePresets = new List<HomeTilePreset>
    {
        new HomeTilePreset("default", "🔷 افتراضي (أزرق داكن)", "#3F5FE8", "#1E1E1E", "#FFFFFF", "#FFEB3B"),
        new HomeTilePreset("dark", "⚫ ليلي (أسود فاحم)", "#424242", "#121212", "#E0E0E0", "#FFCA28"),
        new HomeTilePreset("ocean", "🌊 محيط (أزرق سماوي)", "#0277BD", "#01579B", "#E1F5FE", "#FFEE58"),
        new HomeTilePreset("purple", "🟣 بنفسجي (مالوكا)", "#6A1B9A", "#311B92", "#E1BEE7", "#FFD54F"),
        new HomeTilePreset("sunset", "🌅 غروب (دافئ)", "#E65100", "#3E2723", "#FFCCBC", "#FFEB3B"),
        new HomeTilePreset("forest", "🌲 غابة (أخضر)", "#2E7D32", "#1B5E20", "#C8E6C9", "#FFEB3B"),
        new HomeTilePreset("rose", "🌹 وردي (روز)", "#C2185B", "#880E4F", "#FCE4EC", "#FFD54F"),
        new HomeTilePreset("light", "☀ فاتح (للنهار)", "#1976D2", "#ECEFF1", "#FFFFFF", "#FF9800"),
    };

    /// <summary>
    /// Trims and lower-cases the input, so " Dark " gives Dark. Null, empty, "system" and any
    /// unknown text give System, so every output of ToStored round-trips.
    /// </summary>
    public static ThemeMode ResolveMode(string stored)
    {
        switch ((stored ?? string.Empty).Trim().ToLowerInvariant())
        {
            case "light": return ThemeMode.Light;
            case "dark": return ThemeMode.Dark;
            default: return ThemeMode.System;
        }
    }

    public static string ToStored(ThemeMode m)
    {
        switch (m)
        {
            case ThemeMode.Dark: return "dark";
            case ThemeMode.Light: return "light";
            default: return "system";
        }
    }

    public static string ModeLabel(ThemeMode m)
    {
        switch (m)
        {
            case ThemeMode.Dark: return "🌙 غامق";
            case ThemeMode.Light: return "☀\uFE0F فاتح";
            default: return "🌓 تلقائي (زي الجهاز)";
        }
    }

    /// <summary>
    /// Returns the table's own casing, so " skyblue " becomes "SkyBlue". Null or unknown input
    /// yields DefaultAccent.
    /// </summary>
    public static string ResolveAccentKey(string stored)
    {
        var hit = Accents.FirstOrDefault(a =>
            string.Equals(a.Key, (stored ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
        return hit != null ? hit.Key : DefaultAccent;
    }

    /// <summary>
    /// Matches Id ignoring case and surrounding spaces. Anything unmatched, including null, returns
    /// HomePresets[0] rather than null.
    /// </summary>
    public static HomeTilePreset ResolvePreset(string id)
    {
        var hit = HomePresets.FirstOrDefault(p =>
            string.Equals(p.Id, (id ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase));
        return hit ?? HomePresets[0];
    }

    /// <summary>
    /// Always finds a match, because ResolveAccentKey only returns keys present in Accents.
    /// </summary>
    public static string AccentName(string key) => Accents.First(a => a.Key == ResolveAccentKey(key)).Name;

    public static string Describe(ThemeMode mode, string accentKey, string presetId)
        => "الحالي: " + ModeLabel(mode) + " · " + AccentName(accentKey) + " · " + ResolvePreset(presetId).Name;

    /// <summary>
    /// Compares the key case-sensitively, so it expects an already resolved key, as Tokens passes.
    /// Any other string falls to the default blue set. The dark flag picks which fill, ink and tint
    /// triple is returned.
    /// </summary>
    private static (string fill, string ink, string tint) AccentColors(string key, bool dark)
    {
        switch (key)
        {
            case "LightGreen":
                return Pal(ScreenAppearancePolicy.PaletteFor(ScreenAccent.LightGreen, dark));
            case "SkyBlue":
                return Pal(ScreenAppearancePolicy.PaletteFor(ScreenAccent.SkyBlue, dark));
            case "Orange":
                return Pal(ScreenAppearancePolicy.PaletteFor(ScreenAccent.Orange, dark));
            case ClassicAccent:
                return dark ? ("#1565C0", "#90CAF9", "#0D2A42") : ("#1565C0", "#0D47A1", "#E3F2FD");
            default:
                return dark ? ("#3F5FE8", "#B4C4FF", "#232A45") : ("#3F5FE8", "#3451D1", "#ECF0FE");
        }
    }

    private static (string fill, string ink, string tint) Pal(AccentPalette p) => (p.Fill, p.Ink, p.Tint);

    /// <summary>
    /// Keeps preferred when its contrast against background is at least 4.5. Otherwise it returns
    /// White or Ink, whichever scores higher, and White wins ties.
    /// </summary>
    private static string Readable(string preferred, string background)
    {
        if (Contrast(preferred, background) >= 4.5) return preferred;
        return Contrast(White, background) >= Contrast(Ink, background) ? White : Ink;
    }

    private static double Contrast(string a, string b) => ScreenAppearancePolicy.Contrast(a, b);

    /// <summary>
    /// Returns hex unchanged when White or Ink already reaches 4.5 against it. Otherwise it scales
    /// all channels by 0.94 per step, for up to 20 steps, and returns the first shade on which
    /// White reaches 4.5; a channel of 200 becomes 188 ("BC") after one step. The factor ends near
    /// 0.29. If no step qualifies, Ink is returned.
    /// </summary>
    private static string SafeFill(string hex)
    {
        if (Contrast(White, hex) >= 4.5 || Contrast(Ink, hex) >= 4.5) return hex;
        var (r, g, b) = ScreenAppearancePolicy.Rgb(hex);
        double f = 1.0;
        for (int i = 0; i < 20; i++)
        {
            f *= 0.94;
            string c = "#" + ((int)(r * f)).ToString("X2") + ((int)(g * f)).ToString("X2") + ((int)(b * f)).ToString("X2");
            if (Contrast(White, c) >= 4.5) return c;
        }

        return Ink;
    }

    /// <summary>
    /// Starts with surface, text and status shades chosen by the dark flag, then adds the shared
    /// fills, the accent set and the home colours. Later steps read earlier entries (Soliq.Bg,
    /// Soliq.Text2, Soliq.Card, Soliq.OnAccent2), so this order must hold.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Tokens(bool dark, string accentKey, string presetId)
    {
        var t = new Dictionary<string, string>();

        if (!dark)
        {
            t["Soliq.Bg"] = "#F1F3F8";
            t["Soliq.Card"] = White;
            t["Soliq.CardAlt"] = "#F6F7FB";
            t["Soliq.Input"] = "#F1F3F8";
            t["Soliq.Border"] = "#E1E4EB";
            t["Soliq.Text"] = Ink;
            t["Soliq.Text2"] = "#5A6185";
            t["Soliq.Text3"] = "#6B7089";
            t["Soliq.SuccessInk"] = "#166534";
            t["Soliq.SuccessTint"] = "#E7F6EC";
            t["Soliq.DangerInk"] = "#B91C1C";
            t["Soliq.DangerTint"] = "#FDECEC";
            t["Soliq.AmberInk"] = "#92400E";
            t["Soliq.AmberTint"] = "#FDF3E1";
            t["Soliq.Disabled"] = "#B9BFD0";
        }
        else
        {
            t["Soliq.Bg"] = "#1E1E1E";
            t["Soliq.Card"] = "#2D2D2D";
            t["Soliq.CardAlt"] = "#262626";
            t["Soliq.Input"] = "#232323";
            t["Soliq.Border"] = "#3A3A3A";
            t["Soliq.Text"] = "#E0E0E0";
            t["Soliq.Text2"] = "#C0C0C0";
            t["Soliq.Text3"] = "#A0A0A0";
            t["Soliq.SuccessInk"] = "#4ADE80";
            t["Soliq.SuccessTint"] = "#1F3326";
            t["Soliq.DangerInk"] = "#FDB4B4";
            t["Soliq.DangerTint"] = "#3A2224";
            t["Soliq.AmberInk"] = "#FBBF24";
            t["Soliq.AmberTint"] = "#3A2F1C";
            t["Soliq.Disabled"] = "#4A4A4A";
        }

        t["Soliq.Success"] = "#15803D";
        t["Soliq.Danger"] = "#DC2626";
        t["Soliq.Amber"] = "#B45309";
        t["Soliq.OnAccent"] = White;
        t["Soliq.Overlay"] = "#80000000";

        // The key is resolved first because AccentColors needs exact casing. Shell reuses the
        // accent fill.
        var (fill, ink, tint) = AccentColors(ResolveAccentKey(accentKey), dark);
        t["Soliq.Accent"] = fill;
        t["Soliq.AccentInk"] = ink;
        t["Soliq.AccentTint"] = tint;
        t["Soliq.Shell"] = fill;
        // The pale tint is used only when it reaches 4.5 against the fill; otherwise plain white
        // is used.
        t["Soliq.OnAccent2"] = Contrast("#EEF1FF", fill) >= 4.5 ? "#EEF1FF" : White;

        var p = ResolvePreset(presetId);
        // The default preset ignores its own row colours and follows the accent and base theme, so
        // changing the accent recolours the home screen.
        if (p.Id == DefaultPreset)
        {
            t["Soliq.HomeBg"] = t["Soliq.Bg"];
            t["Soliq.HomeHeader"] = fill;
            t["Soliq.HomeHeaderText"] = White;
            t["Soliq.HomeTile"] = fill;
            t["Soliq.HomeTileText"] = White;
            t["Soliq.HomeTileKey"] = t["Soliq.OnAccent2"];
            t["Soliq.HomeSectionText"] = t["Soliq.Text2"];
            t["Soliq.HomeStatsCard"] = t["Soliq.Card"];
            t["Soliq.HomeStatsText"] = ink;
        }
        else
        {
            // The button colour is darkened until white reads on it. One text colour, chosen
            // against that result, serves both the header and the tiles.
            string btn = SafeFill(p.Btn);
            string tileText = Readable(p.Text, btn);
            t["Soliq.HomeBg"] = p.Bg;
            t["Soliq.HomeHeader"] = btn;
            t["Soliq.HomeHeaderText"] = tileText;
            t["Soliq.HomeTile"] = btn;
            t["Soliq.HomeTileText"] = tileText;
            // Key colours use the lower 3.0 threshold; below it, the tile text colour is reused.
            t["Soliq.HomeTileKey"] = Contrast(p.Key, btn) >= 3.0 ? p.Key : tileText;

            // A background with luminance above 0.5 is treated as light. The light preset's
            // #ECEFF1 gives about 0.84 and gets Ink section text and a white stats card. #1E1E1E
            // gives about 0.013 and keeps the preset text if readable, with the eight-digit
            // #1FFFFFFF card.
            bool lightSurface = Luminance(p.Bg) > 0.5;
            string sectionText = lightSurface ? Ink : Readable(p.Text, p.Bg);
            t["Soliq.HomeSectionText"] = sectionText;
            t["Soliq.HomeStatsCard"] = lightSurface ? White : "#1FFFFFFF";
            t["Soliq.HomeStatsText"] = lightSurface
                ? (Contrast(btn, White) >= 4.5 ? btn : Ink)
                : sectionText;
        }

        return t;
    }

    /// <summary>
    /// Computes sRGB relative luminance. Each 0–255 channel is scaled to 0–1 and linearised:
    /// divided by 12.92 at or below 0.03928, otherwise offset and raised to 2.4. The results are
    /// weighted 0.2126, 0.7152 and 0.0722 and summed, so black gives 0 and white gives 1.
    /// </summary>
    private static double Luminance(string hex)
    {
        var (r, g, b) = ScreenAppearancePolicy.Rgb(hex);
        Func<int, double> ch = v =>
        {
            double c = v / 255.0;
            return c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        };
        return 0.2126 * ch(r) + 0.7152 * ch(g) + 0.0722 * ch(b);
    }
}
