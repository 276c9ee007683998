using System.Collections.Concurrent;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// جسر حدث الكتابة لطبقة الـInterceptor: <b>التنفيذ لا الحفظ محور التوقيت</b>
    /// (ع-165/166). لذلك تُطلق <see cref="SyncPushWake.RequestPush"/>
    /// <b>بعد نجاح الحفظ الخارجي فقط</b>: تحت معاملة خارجية يُؤجَّل الإنذار
    /// حتى commit/rollback المعاملة. عند التراجع يُلغى الإنذار المحجوز، إذ لا يوجد
    /// صف صالح يستحق الدفع. آمن للخيوط.
    /// </summary>
    public static class CommitPushWake
    {
        /// <summary>هل زُرع الصندوق فعلياً؟ يُتحقق منه قبل حجز أي إنذار.</summary>
        public static volatile bool HookInstalled;

        /// <summary>
        /// Keyed by transaction object identity; the value is OR-merged, so one supplier request
        /// makes the whole held wake a supplier push.
        /// </summary>
        private static readonly ConcurrentDictionary<object, bool> _held =
            new ConcurrentDictionary<object, bool>();

        /// <summary>يحجز الإنذار حتى commit المعاملة، أو يطلقه فوراً بلا معاملة.</summary>
        public static void Request(object transaction, bool supplier)
        {
            try
            {
                // Wakes are held only while the interceptor hook is installed; otherwise no commit
                // callback would release them.
                if (transaction != null && HookInstalled)
                {
                    _held.AddOrUpdate(transaction, supplier, (_, prev) => prev | supplier);
                    return;
                }
                // بلا معاملة أو بلا صندوق مزروع: الإنذار يُطلق فوراً بدل أن يختفي.
                Fire(supplier);
            }
            catch
            {
                // فشل حجز الإنذار لا يُسقط التصريف المحلي — يُدفع بدلاً منه بدل أن يضيع.
                Fire(supplier);
            }
        }

        /// <summary>نجح commit المعاملة الخارجية بالفعل — آمن لو لم يُحجز أي شيء لهذه المعاملة.</summary>
        public static void Committed(object transaction)
        {
            if (transaction == null) return;
            // Fires once per transaction; a second Committed finds nothing and does nothing.
            if (_held.TryRemove(transaction, out var supplier)) Fire(supplier);
        }

        /// <summary>تراجع المعاملة — يُلغى الإنذار المحجوز.</summary>
        public static void RolledBack(object transaction)
        {
            if (transaction == null) return;
            _held.TryRemove(transaction, out _);
        }

        /// <summary>للاختبارات — عدد الإنذارات المحجوزة وغير المؤكدة.</summary>
        public static int HeldCount => _held.Count;

        private static void Fire(bool supplier)
        {
            if (supplier) SyncPushWake.RequestSupplierPush();
            else SyncPushWake.RequestPush();
        }
    }
}
