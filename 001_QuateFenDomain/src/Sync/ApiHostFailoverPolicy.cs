using System;
using QuateFen.Domain.License;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// Policy بحتة (بدون WinForms ولا شبكة) للتبديل بين الـhost الأساسي والمرآة:
    /// <list type="bullet">
    /// <item>تحديد أنواع أخطاء الـtransport (<see cref="TransportFailureKind"/>) اللي تستدعي التبديل</item>
    /// <item>بناء URL المرآة من URL الأساسي مع الحفاظ على المسار والـquery-string</item>
    /// </list>
    /// </summary>
    public static class ApiHostFailoverPolicy
    {
        /// <summary>
        /// الـhost الأساسي للـAPI.
        /// </summary>
        public const string PrimaryHost = "api.torvirel.net";

        /// <summary>
        /// الـhost بتاع المرآة الإحتياطية.
        /// </summary>
        public const string MirrorHost = "torvirel.net";

        /// <summary>
        /// العنوان الأساسي للـAPI.
        /// </summary>
        public const string PrimaryBase = "https://api.torvirel.net";

        /// <summary>
        /// عنوان المرآة الإحتياطية — <see cref="MirrorUrlFor"/> بيبني
        /// <c>{MirrorBase}{path}{query}</c>.
        /// </summary>
        public const string MirrorBase = "https://torvirel.net/api";

        /// <summary>
        /// مدة البقاء على المرآة بعد فشل الـprimary: 600,000ms (10 دقائق).
        /// </summary>
        public const int StickyMirrorMs = 600000;

        /// <summary>
        /// مدة صلاحية حالة الـprimary بعد فشل سابق قبل إعادة إختباره: 60,000ms (دقيقة).
        /// </summary>
        public const int PrimaryFreshMs = 60000; // دقيقة freshness بعد فشل

        /// <summary>
        /// مدة صلاحية الحالة لو الإتنين فشلوا: 15s.
        /// </summary>
        public const int BothFailedFreshMs = 15000;

        /// <summary>
        /// مهلة الـprobe.
        /// </summary>
        public const int ProbeTimeoutMs = 2500; // مهلة default لcheck الـprimary health

        /// <summary>
        /// لو الـUrl https على <see cref="PrimaryHost"/> بالـport الافتراضي ومن غير userinfo،
        /// نرجع URL المرآة بالـpath + query-string الأصليين؛ غير كده نرجع null.
        /// </summary>
        public static string MirrorUrlFor(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u))
            {
                return null;
            }

            // Only https URLs on the primary host are rewritten. Anything else returns null, so
            // the caller does not fail over.
            if (!string.Equals(u.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (!string.Equals(u.Host, PrimaryHost, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // A nonstandard port or user info is not carried over to the mirror; such URLs return
            // null.
            if (!u.IsDefaultPort)
            {
                return null;
            }

            if (u.UserInfo != null && u.UserInfo.Length > 0)
            {
                return null;
            }

            return MirrorBase + u.PathAndQuery;
        }

        /// <summary>
        /// هل نوع الخطأ ده يستدعي التحويل من الـprimary للمرآة؟
        /// </summary>
        public static bool ShouldFailoverFromPrimary(TransportFailureKind kind)
        {
            // Only failures where no response came back trigger the switch. A secure channel error
            // on the primary does not.
            return kind == TransportFailureKind.Timeout
                || kind == TransportFailureKind.ConnectFailure;
        }

        /// <summary>
        /// هل نوع الخطأ ده على المرآة يستدعي الرجوع منها؟ زي
        /// <see cref="ShouldFailoverFromPrimary"/> وكمان <see cref="TransportFailureKind.SecureChannel"/>.
        /// </summary>
        public static bool ShouldFallBackFromMirror(TransportFailureKind kind)
        {
            return kind == TransportFailureKind.Timeout
                || kind == TransportFailureKind.ConnectFailure
                || kind == TransportFailureKind.SecureChannel;
        }
    }
}
