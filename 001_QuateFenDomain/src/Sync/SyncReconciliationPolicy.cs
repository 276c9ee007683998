/*
 * Defines the local outbox status strings, a retry backoff schedule, and the action to take when a
 * local status is compared with the server's state. GetBackoffSeconds and IsDueForRetry decide
 * when a failed send may be tried again. Decide maps server state plus local status to an action,
 * and DecideInvoice adds one invoice-only case before deferring to Decide. NeedsReconcile says
 * which local statuses should be checked against the server.
 */
using System;

namespace QuateFen.Domain.Sync
{
    public static class SyncReconciliationPolicy
    {
        public const string StatusPending = "pending";
        public const string StatusSending = "sending";
        public const string StatusSent = "sent";
        public const string StatusFailed = "failed";
        public const string StatusPendingManual = "pending_manual";

        /// <summary>
        /// Wait times in seconds indexed by retry count; the last entry is the ceiling.
        /// </summary>
        private static readonly int[] BackoffSeconds = { 30, 60, 120, 300, 900, 1800, 3600 };

        public static int MaxBackoffSeconds => BackoffSeconds[BackoffSeconds.Length - 1];

        public static int GetBackoffSeconds(int retryCount)
        {
            // A negative count uses the first step, and counts past the table stay at 3600, so
            // retry 2 gives 120 and retry 10 gives 3600.
            if (retryCount < 0) retryCount = 0;
            if (retryCount < BackoffSeconds.Length) return BackoffSeconds[retryCount];
            return BackoffSeconds[BackoffSeconds.Length - 1];
        }

        public static bool IsDueForRetry(int retryCount, DateTime? lastAttemptUtc, DateTime nowUtc)
        {
            // A record never attempted is due at once.
            if (lastAttemptUtc == null) return true;
            // For example, a last attempt at 10:00:00 with retryCount 1 is due at 10:01:00.
            DateTime due = lastAttemptUtc.Value.AddSeconds(GetBackoffSeconds(retryCount));
            return nowUtc >= due;
        }

        public enum ServerState
        {
            Unknown = 0,
            NotFound,
            Pending,
            Success,
            Failed
        }

        public enum ReconcileAction
        {
            None = 0,
            MarkSent,
            MarkFailed,
            KeepWaiting,
            Resend,
            DemoteToAwaitingProcessing
        }

        public static ReconcileAction Decide(string? localStatus, ServerState serverState, bool hasServerKey)
        {
            // With no answer from the server, nothing changes whatever the local status.
            if (serverState == ServerState.Unknown) return ReconcileAction.None;

            // Null becomes empty and spaces are trimmed; matching stays case-sensitive.
            string local = (localStatus ?? string.Empty).Trim();

            switch (serverState)
            {
                case ServerState.Success:
                    // Any status other than sent, including failed, is moved to sent.
                    return local == StatusSent ? ReconcileAction.None : ReconcileAction.MarkSent;
                case ServerState.Failed:
                    return local == StatusFailed ? ReconcileAction.None : ReconcileAction.MarkFailed;
                case ServerState.Pending:
                    // Pending waits and NotFound resends, whatever the local status.
                    return ReconcileAction.KeepWaiting;
                case ServerState.NotFound:
                    return ReconcileAction.Resend;
                default:
                    return ReconcileAction.None;
            }
        }

        public static ReconcileAction DecideInvoice(string? localStatus, ServerState serverState, bool hasServerKey)
        {
            string local = (localStatus ?? string.Empty).Trim();
            // Only for invoices, a local sent the server still reports as pending is demoted
            // rather than left waiting.
            if (serverState == ServerState.Pending && local == StatusSent)
                return ReconcileAction.DemoteToAwaitingProcessing;
            return Decide(localStatus, serverState, hasServerKey);
        }

        public static bool NeedsReconcile(string? localStatus, bool includeConfirmedSent = true)
        {
            string local = (localStatus ?? string.Empty).Trim();
            // Sent is included only when includeConfirmedSent is true; every other status,
            // including empty or unknown text, needs reconciling.
            if (local == StatusSent) return includeConfirmedSent;
            return true;
        }
    }
}
