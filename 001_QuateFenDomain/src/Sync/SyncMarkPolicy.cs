/*
 * Decides whether a record may be marked synced after it was read for sending. A record whose last
 * change is later than the moment the read began stays unmarked. Text stamps are parsed as UTC
 * first.
 */
using System;
using System.Globalization;

namespace QuateFen.Domain.Sync
{
    public static class SyncMarkPolicy
    {
        public static bool ShouldMarkSynced(DateTime? lastModifiedUtc, DateTime readStartUtc)
        {
            // A record with no stamp is always marked.
            if (!lastModifiedUtc.HasValue) return true;
            // Only ticks are compared, so Kind is ignored; an equal stamp counts as unchanged.
            return lastModifiedUtc.Value.Ticks <= readStartUtc.Ticks;
        }

        public static DateTime? ParseUtcStamp(string? rawStamp)
        {
            if (string.IsNullOrWhiteSpace(rawStamp)) return null;
            // Text without a zone is taken as UTC, and text with an offset is converted to UTC.
            // Text that cannot be parsed gives null, which ShouldMarkSyncedRaw then treats as
            // mark.
            if (DateTime.TryParse(rawStamp.Trim(), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var parsed))
                return parsed;
            return null;
        }

        public static bool ShouldMarkSyncedRaw(string? rawLastModifiedUtc, DateTime readStartUtc)
        {
            return ShouldMarkSynced(ParseUtcStamp(rawLastModifiedUtc), readStartUtc);
        }
    }
}
