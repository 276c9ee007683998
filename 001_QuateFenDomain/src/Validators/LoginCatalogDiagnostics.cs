/*
 * Works out why the login screen has no users to pick from. Decide maps connectivity, edition and
 * the desktop heartbeat to one CatalogState. IsRetryable marks which states are worth retrying,
 * and Describe turns a state into the message to show.
 */
using System;

namespace QuateFen.Domain.Validators
{
    public static class LoginCatalogDiagnostics
    {
        /// <summary>
        /// A heartbeat younger than this many minutes counts as the desktop running.
        /// </summary>
        public const int DesktopOnlineWindowMinutes = 3;

        public enum CatalogState
        {
            Loaded,
            NoDeviceNetwork,
            ServerUnreachable,
            ProvisioningPending,
            DesktopNeverRan,
            DesktopOffline,
            DesktopAliveNeedsPush,
            DesktopDidNotPush
        }

        /* الترتيب مهم جداً: لازم نفرّق "ده مالوش تفعيل خالص" عن "الديسكتوب مقفول ساعة"
           لأن العلاج مختلف تماماً (تفعيل/خادم مخصّص vs تشغيل برنامج الإدارة). */
        public static CatalogState Decide(
            int accountantsCount, bool deviceHasInternet, bool serverReachable,
            bool isMobileOnly, DateTime? desktopHeartbeatUtc, DateTime nowUtc,
            bool afterPushWait)
        {
            // Any loaded accountant settles the result before connectivity is checked.
            if (accountantsCount > 0) return CatalogState.Loaded;
            if (!deviceHasInternet) return CatalogState.NoDeviceNetwork;
            if (!serverReachable) return CatalogState.ServerUnreachable;

            // Example: a heartbeat 2 minutes old counts as alive, but at exactly 3 minutes the
            // strict comparison treats it as not alive. A heartbeat in the future gives a negative
            // span and also counts as alive.
            if (desktopHeartbeatUtc.HasValue &&
                (nowUtc - desktopHeartbeatUtc.Value).TotalMinutes < DesktopOnlineWindowMinutes)
                return afterPushWait
                    ? CatalogState.DesktopDidNotPush
                    : CatalogState.DesktopAliveNeedsPush;

            // A mobile-only install without a live desktop is reported as still provisioning, not
            // as a desktop problem.
            if (isMobileOnly) return CatalogState.ProvisioningPending;

            return desktopHeartbeatUtc.HasValue
                ? CatalogState.DesktopOffline
                : CatalogState.DesktopNeverRan;
        }

        /// <summary>
        /// Only these three states are retryable; Loaded and every desktop state return false.
        /// </summary>
        public static bool IsRetryable(CatalogState state)
            => state == CatalogState.NoDeviceNetwork
            || state == CatalogState.ServerUnreachable
            || state == CatalogState.ProvisioningPending;

        public static string Describe(CatalogState state, string heartbeatLocalHhMm = null)
        {
            switch (state)
            {
                // Loaded and DesktopAliveNeedsPush both return empty text.
                case CatalogState.Loaded:
                    return "";
                case CatalogState.NoDeviceNetwork:
                    return "❌ لا يوجد اتصال بالإنترنت";
                case CatalogState.ServerUnreachable:
                    return "❌ تعذّر الوصول للخادم رغم وجود إنترنت — تأكد من رابط الخادم في شاشة التهيئة، أو حاول بعد قليل.";
                case CatalogState.ProvisioningPending:
                    return "⏳ حسابك لسه بيتجهّز على خادم ixvora — عادةً بتخلص في أقل من دقيقتين.\n" +
                           "التطبيق هيحاول لوحده، سيب الشاشة مفتوحة.";
                case CatalogState.DesktopNeverRan:
                    return "❌ الديسكتوب لم يُشغَّل ولا مرة. افتحه على الكمبيوتر أولاً.";
                case CatalogState.DesktopOffline:
                    // The last-seen time is added only when the caller passes one.
                    return string.IsNullOrEmpty(heartbeatLocalHhMm)
                        ? "❌ الديسكتوب مش شغال حالياً."
                        : $"❌ الديسكتوب مش شغال حالياً (آخر ظهور: {heartbeatLocalHhMm})";
                case CatalogState.DesktopAliveNeedsPush:
                    return "";
                case CatalogState.DesktopDidNotPush:
                    return "❌ الديسكتوب يعمل لكن لم يدفع المستخدمين.\n" +
                           "تأكد من آخر إصدار مبني (Rebuild) على الديسكتوب.";
                // Reached only by values outside the named states.
                default:
                    return "❌ تعذّر جلب المستخدمين.";
            }
        }
    }
}
