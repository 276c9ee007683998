/*
 * Compares version strings and applies the small rules around update checks. These cover retry
 * delays after failed checks, once-per-day notification stamps, rollout gating and whether a
 * manifest has enough data to act on. HasUpdate is the shared comparison, and ShouldNotify reuses
 * it on the stamp written by BuildStamp.
 */
#nullable enable
using System;
using System.Text.RegularExpressions;

namespace QuateFen.Domain.Updates
{
    public static class UpdateChannelPolicy
    {
        public static readonly TimeSpan RecheckInterval = TimeSpan.FromHours(6);

        private static readonly Regex SemverRx =
            new Regex(@"^\d+(?:\.\d+){1,3}$", RegexOptions.CultureInvariant);

        private static readonly Regex DateTagRx =
            new Regex(@"^\d{4}-\d{2}-\d{2}[a-z]?$", RegexOptions.CultureInvariant);

        private static readonly Regex Md5Rx =
            new Regex(@"^[0-9a-fA-F]{32}$", RegexOptions.CultureInvariant);

        public static TimeSpan NextRetryDelay(int consecutiveFailures)
        {
            // Zero or negative counts are treated like the first failure; from the fourth failure
            // on, the delay stays at 60 minutes.
            if (consecutiveFailures <= 1) return TimeSpan.FromMinutes(1);
            if (consecutiveFailures == 2) return TimeSpan.FromMinutes(5);
            if (consecutiveFailures == 3) return TimeSpan.FromMinutes(15);
            return TimeSpan.FromMinutes(60);
        }

        public static bool IsSemver(string? s) => s != null && SemverRx.IsMatch(s);
        public static bool IsDateTag(string? s) => s != null && DateTagRx.IsMatch(s);

        public static bool HasUpdate(string? latest, string? client)
        {
            latest = latest ?? "";
            client = client ?? "";
            // An empty side counts as an update, so callers that need the opposite must check for
            // blanks first.
            if (latest.Length == 0 || client.Length == 0) return true;

            bool ls = IsSemver(latest), cs = IsSemver(client);
            if (ls && cs) return CompareSemver(latest, client) > 0;
            // A numeric dotted version always beats a non-numeric tag. Two tags, such as
            // zero-padded date tags, compare ordinally.
            if (ls && !cs) return true;
            if (!ls && cs) return false;
            return string.CompareOrdinal(latest, client) > 0;
        }

        private static int CompareSemver(string a, string b)
        {
            string[] A = a.Split('.'), B = b.Split('.');
            int n = Math.Min(A.Length, B.Length);
            for (int i = 0; i < n; i++)
            {
                int c = CompareNumeric(A[i], B[i]);
                if (c != 0) return c;
            }
            // When all shared parts tie, the longer version is newer, so 1.2.0 beats 1.2.
            return A.Length == B.Length ? 0 : (A.Length < B.Length ? -1 : 1);
        }

        private static int CompareNumeric(string x, string y)
        {
            // Compares digit strings by length after dropping leading zeros, so 10 beats 9 and 007
            // equals 7. Long parts cannot overflow because they are never converted to numbers.
            x = x.TrimStart('0');
            y = y.TrimStart('0');
            if (x.Length != y.Length) return x.Length < y.Length ? -1 : 1;
            int c = string.CompareOrdinal(x, y);
            return c == 0 ? 0 : (c < 0 ? -1 : 1);
        }

        public static string BuildStamp(string todayIso, string latestVersion)
            => todayIso + "|" + latestVersion;

        public static bool ShouldNotify(string? stampContent, string todayIso, string latestVersion)
        {
            var raw = (stampContent ?? "").Trim();
            if (raw.Length == 0) return true;

            int sep = raw.IndexOf('|');
            if (sep < 0) return true;

            var storedDay = raw.Substring(0, sep);
            var storedVersion = raw.Substring(sep + 1).Trim();

            if (!string.Equals(storedDay, todayIso ?? "", StringComparison.Ordinal)) return true;
            if (storedVersion.Length == 0) return true;
            // Example: a stamp "day|1.2" from today with latest 1.3 notifies again, while latest
            // 1.2 does not. A different day or a stamp with no separator always notifies.
            return HasUpdate(latestVersion, storedVersion);
        }

        public static bool IsRolloutGated(int rolloutIpsCount, double? rolloutPercent)
        {
            // Any listed address gates the rollout. Otherwise the percentage is truncated and
            // clamped to 0..100: 99.9 becomes 99 and is gated, 150 becomes 100 and is not, and NaN
            // is not gated.
            if (rolloutIpsCount > 0) return true;
            if (!rolloutPercent.HasValue) return false;
            var p = rolloutPercent.Value;
            if (double.IsNaN(p)) return false;
            var clamped = Math.Max(0, Math.Min(100, Math.Truncate(p)));
            return clamped < 100;
        }

        public static bool IsActionableManifest(string? version, string? downloadUrl, string? md5)
        {
            if (string.IsNullOrWhiteSpace(version)) return false;
            if (string.IsNullOrWhiteSpace(downloadUrl)) return false;
            // Only https download links count, compared case-insensitively.
            if (!downloadUrl!.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return false;
            // The MD5 must be exactly 32 hex digits after trimming.
            if (md5 == null || !Md5Rx.IsMatch(md5.Trim())) return false;
            return true;
        }
    }
}
