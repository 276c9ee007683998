using System;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// قرارات التقدم والإقلاع بعد تشغيل الخدمة.
    /// </summary>
    public static class DeltaCursorPolicy
    {
        /// <summary>
        /// المؤشر لا يتراجع أبداً: التقدم = max(حالي، أكبر Seq رآه الجهاز في الدفعة).
        /// </summary>
        public static long AdvanceCursor(long current, long candidateMaxSeq)
        {
            // Negative inputs are clamped to 0, so the result is never negative and never below
            // current.
            if (current < 0) current = 0;
            if (candidateMaxSeq < 0) candidateMaxSeq = 0;
            return Math.Max(current, candidateMaxSeq);
        }

        /// <summary>
        /// فحص سريع عند إقلاع الخدمة: إن لم تتطابق العدادات المحلية مع عدد الخادم
        /// تلزم إعادة مزامنة كاملة. عدد خادم سالب = غير معروف ⇒ لا.
        /// </summary>
        public static bool NeedsFullResync(int localCount, int serverCount)
        {
            // An unknown server count (negative) never forces a full resync.
            if (serverCount < 0) return false;
            if (localCount < 0) localCount = 0;
            return localCount != serverCount;
        }

        /// <summary>
        /// هل مؤشر الجهاز يتجاوز أعلى Id ظاهر في جدول المصدر؟
        /// </summary>
        /// <remarks>
        /// الأثر: <c>Since = cursor</c> يستثني كل Seq ≤ cursor، فمؤشر متقدّم على المصدر
        /// يجعل الجلب يُرجع صفر صفوف دائماً.
        /// </remarks>
        public static bool IsCursorAheadOfSource(long cursor, long sourceMaxId)
        {
            // A negative source max marks an empty table, so nothing can be beyond it.
            if (sourceMaxId < 0) return false;   // الجدول فارغ فعلاً ⇒ لا شيء يُبتر
            if (cursor <= 0) return false;       // غير مهيأ بعد ⇒ الإقلاع الاستعلامي يتكفل
            return cursor > sourceMaxId;
        }
    }
}
