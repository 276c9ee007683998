using System;

namespace QuateFen.Domain.Branches
{
    /// <summary>
    /// نص حالة الاتصال والترخيص بتاع الفرع الواحد، الشاشة بتعرضهم تحت اسم الفرع
    /// في قايمة الفروع. اللوجيك ده في الدومين عشان يتاخد في الاختبارات من غير شاشة.
    /// </summary>
    public static class BranchDisplay
    {
        /// <summary>
        /// لو "آخر ظهور" للفرع جوّه الفترة دي يبقى متصل دلوقتي، لو أقدم منها يبقى مش متصل.
        /// </summary>
        public static readonly TimeSpan OnlineWindow = TimeSpan.FromMinutes(5);

        public enum Connection
        {
            Online = 0,
            Offline = 1,
            Never = 2
        }

        /// <summary>
        /// A null item, a blank timestamp or one that cannot be parsed all count as Never. A
        /// timestamp exactly 5 minutes old still counts as Online.
        /// </summary>
        public static Connection ConnectionOf(BranchListItem b, DateTime nowUtc)
        {
            DateTime? seen = ParseUtc(b?.DesktopLastSeenUtc);
            if (!seen.HasValue) return Connection.Never;
            return (nowUtc - seen.Value) <= OnlineWindow ? Connection.Online : Connection.Offline;
        }

        /// <summary>
        /// نص الاتصال العربي الافتراضي، أو الإنجليزي بالبراميتر english لما اللغة
        /// اللي الشاشة مختارة حالياً إنجليزي.
        /// </summary>
        public static string ConnectionText(BranchListItem b, DateTime nowUtc, bool english = false)
        {
            switch (ConnectionOf(b, nowUtc))
            {
                case Connection.Online: return english ? "Online" : "متصل";
                case Connection.Never: return english ? "Never connected" : "لسه مااتصلش";
                default:
                    // Reaching this branch means ConnectionOf parsed the value, so the .Value here
                    // cannot be null.
                    TimeSpan ago = nowUtc - ParseUtc(b.DesktopLastSeenUtc).Value;
                    string span;
                    // Values are truncated, not rounded. For example, 90 minutes shows as "1 h"
                    // and 47 hours as "1 days".
                    if (ago.TotalHours < 1) span = english ? ((int)ago.TotalMinutes) + " min" : ((int)ago.TotalMinutes) + " دقيقة";
                    else if (ago.TotalDays < 1) span = english ? ((int)ago.TotalHours) + " h" : ((int)ago.TotalHours) + " ساعة";
                    else span = english ? ((int)ago.TotalDays) + " days" : ((int)ago.TotalDays) + " يوم";
                    return english ? "Last seen " + span + " ago" : "آخر ظهور من " + span;
            }
        }

        /// <summary>نص حالة ترخيص الفرع (ساري/منتهي/موقوف) مع النسخة الإنجليزية بالبراميتر.</summary>
        public static string LicenceText(BranchListItem b, bool english = false)
        {
            // Matching is exact and case-sensitive after trimming, so "Active" falls to Unknown.
            switch ((b?.LicenceStatus ?? "").Trim())
            {
                case "active": return english ? "Active" : "ساري";
                case "expired": return english ? "Expired" : "منتهي";
                case "banned": return english ? "Suspended" : "موقوف";
                default: return english ? "Unknown" : "غير معروف";
            }
        }

        /// <summary>بيقفل زرار الإرسال لو الفرع مش صالح لاستقبال الطلب، ويرجع مفتاح السبب.</summary>
        public static bool CanSendTo(BranchListItem b, out string reasonKey)
        {
            reasonKey = null;
            if (b == null) { reasonKey = "BRW_NoBranch"; return false; }
            if (b.Self) { reasonKey = "BRW_IsSelf"; return false; }
            // The licence value is not trimmed here, unlike in LicenceText.
            if (string.Equals(b.LicenceStatus, "banned", StringComparison.Ordinal)) { reasonKey = "BRW_Suspended"; return false; }
            if (string.Equals(b.TenantStatus, "not_activated", StringComparison.Ordinal)) { reasonKey = "BRW_NotActivated"; return false; }
            // An empty tenant status passes. Any other value except "active" is reported as
            // suspended.
            if (!string.IsNullOrEmpty(b.TenantStatus) && !string.Equals(b.TenantStatus, "active", StringComparison.Ordinal))
            {
                reasonKey = "BRW_Suspended";
                return false;
            }
            return true;
        }

        internal static DateTime? ParseUtc(string iso)
        {
            if (string.IsNullOrWhiteSpace(iso)) return null;
            DateTime d;
            // Text with no zone is read as UTC, and text with an offset is converted to UTC.
            if (DateTime.TryParse(iso.Trim(), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out d))
                return DateTime.SpecifyKind(d, DateTimeKind.Utc);
            return null;
        }
    }
}
