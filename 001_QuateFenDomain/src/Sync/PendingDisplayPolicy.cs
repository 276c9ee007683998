using System;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// اشتقاق العرض من حالة العملية الحقيقية. الحالة الداخلية للطابور تبقى
    /// Pending/Sending/Manual/Applied/Failed؛ هذه الطبقة تمنع خلط آخر ميل
    /// بالوصول إلى الخادم وتعرض «المستلم لم يأخذها بعد» كحالة مستقلة.
    /// </summary>
    public static class PendingDisplayPolicy
    {
        public const string StatusApplied = "applied";

        public enum PendingDisplayState
        {
            Unclassified,
            // محفوظة على هذا الكمبيوتر: لا رقم خادم محلي بعد.
            SavedLocally,
            // جاري الإرسال: ينتظر تأكيد الخادم.
            Syncing,
            // وصلت الخادم ولم يأخذها المستلم بعد.
            AtServerAwaitingPeer,
            // توقفت وتحتاج قرار مقصود من المستخدم.
            NeedsReview,
            // فشل فني ظاهر مع سبب تشخيصي.
            SyncFailed,
            Processed
        }

        /// <summary>تصنيف مع معرفة أن الصف هو الفاتورة الأصلية، لا إشعارها.</summary>
        public static PendingDisplayState Classify(
            string localStatus, bool hasServerKey, bool isInvoice)
        {
            var normalized = (localStatus ?? string.Empty).Trim();
            // Unlike OutboundWatchPolicy, this match is case-sensitive after trimming: "Applied"
            // is not Processed.
            if (normalized == StatusApplied)
                return PendingDisplayState.Processed;
            // ع-296: الفاتورة الأصلية التي أكّد الخادم استقبالها (status 'sent') تُعرض
            // «مُعالَجة»؛ غيرها ينتظر المستلم إن كان له رقم خادم.
            if (normalized == "sent")
            {
                // Only the original invoice counts as done at sent; other rows still wait for the
                // recipient.
                if (isInvoice) return PendingDisplayState.Processed;
                return hasServerKey
                    ? PendingDisplayState.AtServerAwaitingPeer
                    : PendingDisplayState.Unclassified;
            }
            // Falls through to the general mapping; "sent" never gets there, since it is handled
            // above.
            return Classify(localStatus, hasServerKey);
        }

        public static PendingDisplayState Classify(
            string localStatus, bool hasServerKey)
        {
            var normalized = (localStatus ?? string.Empty).Trim();
            switch (normalized)
            {
                case "pending":
                    // A server key means the row already reached the server, even if the local
                    // status still says pending.
                    return hasServerKey
                        ? PendingDisplayState.AtServerAwaitingPeer
                        : PendingDisplayState.SavedLocally;
                case "sending":
                    return hasServerKey
                        ? PendingDisplayState.AtServerAwaitingPeer
                        : PendingDisplayState.Syncing;
                case "pending_manual":
                    return PendingDisplayState.NeedsReview;
                case "failed":
                    return PendingDisplayState.SyncFailed;
                default:
                    return PendingDisplayState.Unclassified;
            }
        }
    }
}
