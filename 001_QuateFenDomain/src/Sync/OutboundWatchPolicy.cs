using System;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// سياسة مراقبة المعاملات المرسلة حسب ع-174: «أرسلتها» لا تكفي. علامة
    /// <c>status='sent'</c> تعني وصول العملية إلى الخادم لا ترحيلها ولا وصولها
    /// إلى أجهزة الأخرى. <c>failed</c> هو المرجع الوحيد للرفض النهائي.
    /// </summary>
    public static class OutboundWatchPolicy
    {
        public const string StatusSent = "sent";
        public const string StatusApplied = "applied";
        public const string StatusFailed = "failed";

        public enum WatchStep
        {
            KeepWaiting,
            AskServer,
            ReportSuccess,
            ReportRejected
        }

        public static WatchStep Decide(string status, bool hasServerKey)
        {
            // Compared trimmed and case-insensitive: " Failed " counts as failed.
            var normalized = (status ?? string.Empty).Trim();
            if (string.Equals(normalized, StatusFailed, StringComparison.OrdinalIgnoreCase))
                return WatchStep.ReportRejected;
            // Failed is checked before applied, so the rejected status takes priority.
            if (string.Equals(normalized, StatusApplied, StringComparison.OrdinalIgnoreCase))
                return WatchStep.ReportSuccess;
            // يُسأل الخادم فقط بعد علامة sent مع وجود مفتاح خادمي، ولا نُعلن النجاح هنا.
            if (string.Equals(normalized, StatusSent, StringComparison.OrdinalIgnoreCase)
                && hasServerKey)
            {
                return WatchStep.AskServer;
            }
            // Sent without a server key, and any unknown status, just keeps waiting.
            return WatchStep.KeepWaiting;
        }
    }
}
