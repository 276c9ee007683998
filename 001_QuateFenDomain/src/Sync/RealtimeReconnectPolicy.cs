using System;
using QuateFen.Domain.Time;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// السياسات الصافية لمسار وصول الأحداث الفوري (SSE). لا تعتمد على WinForms ولا
    /// على سياق SQL Server — تُختبر مباشرة. الشرح الكامل للمسار وبروتوكول الأمان
    /// والأحمال في README_REMOTE_EVENTS_RECEIVE.md.
    /// </summary>
    public static class RealtimeReconnectPolicy
    {
        public const int ParkAfterConsecutiveFailures = 10;
        public const int ServerCloseCodeParkNow = 4000;

        public static readonly TimeSpan MinBackoff = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan MaxBackoff = TimeSpan.FromSeconds(60);
        // ع-213: مدة التوقف بعد بلوغ عتبة الإخفاقات — 30 دقيقة.
        public static readonly TimeSpan ParkDuration = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan ConfigRefreshInterval = TimeSpan.FromHours(6);

        /// <summary>
        /// الباكوف التصاعدي للمحاولة التالية بعد <paramref name="consecutiveFailures"/>
        /// إخفاقات: 1ث ثم تضاعف حتى السقف 60ث، مع تشويش ±20%
        /// لتفادي أن تعود كل الأجهزة دفعة واحدة.
        /// </summary>
        public static TimeSpan NextBackoff(int consecutiveFailures, double jitterFraction = 0.0)
        {
            if (consecutiveFailures < 0) consecutiveFailures = 0;
            if (jitterFraction < -0.2) jitterFraction = -0.2;
            if (jitterFraction > 0.2) jitterFraction = 0.2;
            // Example: failures 0→1 s, 3→8 s, 6 or more→60 s. Pow overflow just goes to infinity,
            // which Min caps to 60.
            var baseSeconds = Math.Min(
                MaxBackoff.TotalSeconds,
                MinBackoff.TotalSeconds * Math.Pow(2, consecutiveFailures));
            var seconds = baseSeconds * (1.0 + jitterFraction);
            // Jitter is clamped to ±20% and the result clamped back to 1–60 s, so +20% at the cap
            // still gives 60 s.
            return TimeSpan.FromSeconds(Math.Max(MinBackoff.TotalSeconds,
                Math.Min(MaxBackoff.TotalSeconds, seconds)));
        }

        /// <summary>هل يبلغ العدد المتتابع من الإخفاقات عتبة التوقف؟</summary>
        public static bool ShouldPark(int consecutiveFailures) =>
            consecutiveFailures >= ParkAfterConsecutiveFailures;

        /// <summary>
        /// مسار SSE مدعوم من Windows 6.2 (8 / Server 2012) فما فوق.
        /// </summary>
        public static bool IsPlatformSupported(int osMajor, int osMinor)
        {
            if (osMajor > 6) return true;
            // 6.2 or later passes; 6.1 and earlier fail.
            if (osMajor == 6 && osMinor >= 2) return true;
            return false;
        }

        /// <summary>
        /// هل آن وقت إعادة قراءة صف الإعدادات في الخادم — كل ست ساعات.
        /// </summary>
        public static bool ShouldRefreshConfigStamp(long lastRefreshStamp)
        {
            return MonotonicGate.HasElapsedMs(
                lastRefreshStamp, ConfigRefreshInterval.TotalMilliseconds);
        }

        /// <summary>
        /// إقفال WebSocket بهذا الرمز = وقف فوري لا باكوف ولا إعادة محاولة.
        /// </summary>
        public static bool ShouldTreatAsParkSignal(int? webSocketCloseCode) =>
            webSocketCloseCode == ServerCloseCodeParkNow;

        /// <summary>
        /// لحظة انتهاء الوقوف بساعة رتيبة (تعديل ساعة الجدار لا يسرّع الوقوف — ع-29).
        /// </summary>
        public static long ParkedUntilStamp() =>
            MonotonicGate.DeadlineAfterMs(ParkDuration.TotalMilliseconds);

        public static bool CanExitParkStamp(long parkedUntilStamp) =>
            MonotonicGate.DeadlinePassed(parkedUntilStamp);
    }
}
