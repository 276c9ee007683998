using System;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// Pure rules for the local installment projection: payments still waiting
    /// in the outbox count toward the projected paid amount until they fail.
    /// </summary>
    public static class InstallmentLocalProjection
    {
        public static bool CountsTowardProjection(string outboundStatus)
        {
            if (string.IsNullOrWhiteSpace(outboundStatus)) return false;

            // The status is matched case-insensitively and with surrounding whitespace ignored, so
            // " Sent " counts.
            var s = outboundStatus.Trim().ToLowerInvariant();
            switch (s)
            {
                case "pending":
                case "sending":
                case "sent":
                    return true;
                default:
                    // Rejected / error / gone are terminal failures, not
                    // “still counting toward the projected balance”.
                    return false;
            }
        }

        public static decimal ProjectedPaid(decimal syncedPaid, decimal pendingLocal)
            => syncedPaid + Math.Max(0m, pendingLocal);

        public static decimal ProjectedRemaining(decimal amount, decimal syncedPaid, decimal pendingLocal)
            => Math.Max(0m, amount - ProjectedPaid(syncedPaid, pendingLocal));
    }
}
