using System.Globalization;

namespace QuateFen.Domain.Data
{
    /// <summary>Decide whether a FULL push of a node's table would destroy the server's copy.
    ///          A successful full push means exactly one thing — the server now holds exactly what was
    ///          sent. So pushing a database that has NO data for that node (an old generation was
    ///          loaded, the db is mid-restore, a freshly-opened empty copy) would overwrite good server
    ///          data and report success, and the shop would see its products vanish.</summary>
    public static class FullPushGuardPolicy
    {
        /// <summary>Absolute floor before the ratio test applies: a shop legitimately taking its very
        ///          first ten products can send a few where the server holds ten. Below this the ratio
        ///          cannot tell "first stocktake" from "damaged local", so only the empty case is refused.</summary>
        public const int RatioBaselineServerRows = 20;

        /// <summary>A full push may shrink the server's copy to no less than this fraction of itself.
        ///          A real deletion campaign is legitimately large, but rarely more than half in one go.</summary>
        public const double MinRatio = 0.5;

        public static FullPushVerdict Decide(int localCount, int? serverCount, bool ratioApplies)
        {
            // No server baseline: first sync, or the wire count failed. There is nothing to protect, and
            // refusing would make a brand-new shop unable to push at all.
            if (!serverCount.HasValue || serverCount.Value < 0) return FullPushVerdict.Allow;

            int server = serverCount.Value;
            // Reported apart from plain Allow so the log shows that nothing on the server was at
            // risk.
            if (server == 0) return FullPushVerdict.AllowServerEmpty;

            // server HAS data and local has NONE → never a legitimate state → refused
            if (localCount <= 0) return FullPushVerdict.RefuseLocalEmptyServerHasData;

            // local has data but far less than a server that previously had a real dataset
            if (ratioApplies && server >= RatioBaselineServerRows && localCount < server * MinRatio)
                return FullPushVerdict.RefuseLocalMuchSmaller;

            return FullPushVerdict.Allow;
        }

        public static bool IsRefused(FullPushVerdict v)
        {
            return v == FullPushVerdict.RefuseLocalEmptyServerHasData
                || v == FullPushVerdict.RefuseLocalMuchSmaller;
        }

        /// <summary>One plain sentence for the log line that says why a push was refused.</summary>
        public static string Explain(FullPushVerdict v, string node, int localCount, int? serverCount)
        {
            string l = localCount.ToString(CultureInfo.InvariantCulture);
            string s = serverCount.HasValue ? serverCount.Value.ToString(CultureInfo.InvariantCulture) : "?";
            switch (v)
            {
                case FullPushVerdict.RefuseLocalEmptyServerHasData:
                    // Printed as 0 even when localCount is negative, because the verdict only says
                    // local was empty.
                    return "full push of " + node + " refused: local is empty (0) while the server has " + s + " rows";
                case FullPushVerdict.RefuseLocalMuchSmaller:
                    // Prints "?" for the server count when it is null.
                    return "full push of " + node + " refused: local " + l + " rows is less than half of the server " + s;
                case FullPushVerdict.AllowServerEmpty:
                    return "full push of " + node + ": server empty, local " + l;
                default:
                    return "full push of " + node + ": local " + l + " / server " + s;
            }
        }
    }
}
