using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// Pure policy against counting an invoice twice while it is being synced.
    /// Companion to <see cref="DayBookConsistency"/>. No database / no HTTP —
    /// the caller supplies the inputs.
    ///
    /// A pending mobile invoice row is excluded whenever its temp id is already
    /// among the temp ids of the synced invoices.
    /// </summary>
    public static class InvoiceDedupResolver
    {
        /// <summary>
        /// True when the pending mobile row for this invoice must be skipped
        /// because a synced invoice already carries its temp id. Callers that
        /// cannot see the synced ids pass an empty set.
        /// </summary>
        public static bool ShouldExcludePending(
            string pendingTempId,
            ISet<string> syncedTempIds)
        {
            if (string.IsNullOrEmpty(pendingTempId)) return false;
            // An empty set never excludes anything, so a caller that cannot see the synced ids
            // keeps every pending row.
            if (syncedTempIds == null || syncedTempIds.Count == 0) return false;
            return syncedTempIds.Contains(pendingTempId);
        }

        /// <summary>
        /// Builds the temp-id set from already-fetched mobile ids, skipping empty
        /// ones. Kept separate so tests don't need a database.
        /// </summary>
        public static HashSet<string> BuildSyncedTempIdSet(IEnumerable<string> mobileTempIdsFromSyncedRange)
        {
            // Ordinal comparison means temp ids must match exactly, including case, for a pending
            // row to be excluded.
            var set = new HashSet<string>(StringComparer.Ordinal);
            if (mobileTempIdsFromSyncedRange == null) return set;
            foreach (var id in mobileTempIdsFromSyncedRange)
                if (!string.IsNullOrEmpty(id)) set.Add(id);
            return set;
        }
    }
}
