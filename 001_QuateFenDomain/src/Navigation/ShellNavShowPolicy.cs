/*
 * Checks whether a shell navigation to an absolute route really displayed its target. TargetRoot
 * takes the first segment of a "//" route, and LocationShows compares it with the last segment of
 * the current location. Decide turns that match and an on-screen flag into a verdict for the first
 * check or a later attempt. Diagnostic formats the inputs into one log line, printing "-" for a
 * null location or page.
 */
using System;

namespace QuateFen.Domain.Navigation;

public static class ShellNavShowPolicy
{
    public const int WaitMs = 1800;
    public const int PollMs = 150;

    /// <summary>
    /// Relative routes return null, while "//Home/Detail?x=1" yields "Home".
    /// </summary>
    public static string TargetRoot(string route)
    {
        if (string.IsNullOrWhiteSpace(route)) return null;
        string r = route.Trim();
        if (!r.StartsWith("//", StringComparison.Ordinal)) return null;

        r = r.TrimStart('/');
        int q = r.IndexOf('?');
        if (q >= 0) r = r.Substring(0, q);
        int slash = r.IndexOf('/');
        if (slash >= 0) r = r.Substring(0, slash);
        return r.Length == 0 ? null : r;
    }

    public static bool LocationShows(string location, string root)
    {
        if (string.IsNullOrEmpty(location) || string.IsNullOrEmpty(root)) return false;

        string loc = location;
        int q = loc.IndexOf('?');
        if (q >= 0) loc = loc.Substring(0, q);
        loc = loc.TrimEnd('/');
        int slash = loc.LastIndexOf('/');
        string name = slash >= 0 ? loc.Substring(slash + 1) : loc;

        return string.Equals(name, root, StringComparison.Ordinal);
    }

    /// <summary>
    /// On the first check, a page on screen with a mismatched location is only reported, and
    /// anything else not shown gets one retry. Later attempts recover if shown and otherwise give
    /// up.
    /// </summary>
    public static NavShowVerdict Decide(bool locationMatches, bool pageOnScreen, int attempt)
    {
        bool shown = locationMatches && pageOnScreen;

        if (attempt <= 0)
        {
            if (shown) return NavShowVerdict.Ok;
            return pageOnScreen ? NavShowVerdict.ReportOnly : NavShowVerdict.RetryOnce;
        }

        if (attempt == 1 && shown) return NavShowVerdict.Recovered;
        return shown ? NavShowVerdict.Recovered : NavShowVerdict.GiveUp;
    }

    public static string Diagnostic(string route, string location, string pageType,
                                    bool handlerPresent, bool attached, int widthPx,
                                    int stackCount, int attempt)
        => $"route={route} location={location ?? "-"} page={pageType ?? "-"} " +
           $"handler={handlerPresent} attached={attached} width={widthPx} " +
           $"stack={stackCount} attempt={attempt}";
}
