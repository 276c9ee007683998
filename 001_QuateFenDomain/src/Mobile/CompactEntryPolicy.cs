/*
 * An entry is compact only with a transparent background and a requested height above zero, up to
 * 46.
 */
namespace QuateFen.Domain.Mobile;

public static class CompactEntryPolicy
{
    public const double MaxHeight = 46d;

    public static bool IsCompact(double heightRequest, bool transparentBackground)
        => transparentBackground && heightRequest > 0 && heightRequest <= MaxHeight;
}
