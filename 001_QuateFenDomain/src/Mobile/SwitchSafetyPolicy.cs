using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Mobile
{
    /// <summary>
    /// The switch-branch safety question. Unsent work stays in the branch's
    /// own data file and is sent when the operator returns to it, so the
    /// warning only ever reassures. Pure: the view counts unsent rows and
    /// passes the number here.
    /// </summary>
    public sealed class SwitchCheck
    {
        /// <summary>Unsent count, or −1 when the count could not be read.</summary>
        public int Unsent { get; set; }

        public bool NeedsWarning { get; set; }

        /// <summary>The Arabic text the confirm dialog shows.</summary>
        public string Message { get; set; } = string.Empty;
    }

    public static class SwitchSafetyPolicy
    {
        /// <summary>
        /// "sent" means the row reached the server, so it is not counted here.
        /// </summary>
        private static readonly HashSet<string> UnsentStatuses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "pending", "pending_manual", "sending", "failed"
        };

        /// <summary>Count of statuses that are in the unsent set.</summary>
        public static int CountUnsent(IEnumerable<string> statuses)
        {
            if (statuses == null) return 0;
            // Statuses are trimmed and case-folded, so " Pending " counts.
            return statuses.Count(s => s != null && UnsentStatuses.Contains(s.Trim()));
        }

        /// <summary>True when the statuses could not be read.</summary>
        public static bool ReadFailed(IEnumerable<string> statuses)
        {
            // A null list counts as 0 unsent in CountUnsent, so callers must check this first to
            // tell a failed read from an empty one.
            return statuses == null;
        }

        public static SwitchCheck Evaluate(int unsent, string fromName, string toName, bool countFailed = false)
        {
            // A failed count is checked first and always warns, whatever unsent holds.
            if (countFailed)
            {
                return new SwitchCheck
                {
                    Unsent = -1,
                    NeedsWarning = true,
                    Message = "ماقدرتش أعدّ العمليات اللي لسه ماوصلتش للخادم من «" + fromName + "».\n" +
                              "لو فيه، هتفضل محفوظة في ملف الفرع ده بالكامل وهتتبعت أول ما ترجع له — مفيش حاجة هتتمسح.\n" +
                              "تكمّل وتنقل لـ«" + toName + "»؟"
                };
            }
            // Negative counts are treated as none and reported as 0.
            if (unsent <= 0)
            {
                return new SwitchCheck
                {
                    Unsent = 0,
                    NeedsWarning = false,
                    Message = "هتنقل من «" + fromName + "» لـ«" + toName + "». البرنامج هيقفل ويفتح تاني على الفرع الجديد."
                };
            }
            return new SwitchCheck
            {
                Unsent = unsent,
                NeedsWarning = true,
                Message =
                    "فيه " + unsent + " عملية لسه ماوصلتش للخادم من «" + fromName + "».\n" +
                    "هتفضل محفوظة في ملف الفرع ده بالكامل وهتتبعت أول ما ترجع له — مفيش حاجة هتتمسح.\n" +
                    "تكمّل وتنقل لـ«" + toName + "»؟"
            };
        }
    }
}
