using System;
using System.Collections.Generic;
using System.Globalization;
using QuateFen.Domain.Time;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// مهلة إنهائية لصفوف الطابور التي <b>لا</b> تنجح ولا تُحسم أبداً.
    /// </summary>
    /// <remarks>
    /// الحالة المحفوظة هي <b>أول لحظة رآها هذا التشغيل</b> للصف بلا نجاح. عمداً
    /// لا يُستخدم CreatedAt، وبعد إعادة تشغيل الخدمة تبدأ المهلة من جديد. الصف
    /// الناجح أو المحسوم يُنسى بالشطب الصريح. الذاكرة محصّنة ضد تراكم صفوف بلا
    /// نهاية بتنظيف عند بلوغ <see cref="MaxTrackedKeys"/>.
    /// </remarks>
    public sealed class RetryableDeadlineTracker
    {
        public enum Observation
        {
            FirstSeen,
            Waiting,
            Expired
        }

        /// <summary>المهلة الافتراضية: عشر دقائق.</summary>
        public const int DefaultDeadlineMs = 10 * 60 * 1000;

        /// <summary>عدد المفاتيح المتتبعة الذي يبدأ عنده التنظيف.</summary>
        public const int MaxTrackedKeys = 2048;

        private const double MinDeadlineMs = 1000;
        // أقصى تجاوز مقبول من الإعداد: 24 ساعة.
        private const double MaxOverrideMs = 24 * 60 * 60 * 1000;

        private readonly object _gate = new object();
        private readonly Func<long> _clock;
        private readonly long _ticksPerSecond;
        private readonly Dictionary<string, long> _firstSeen = new Dictionary<string, long>(
            StringComparer.Ordinal);

        public RetryableDeadlineTracker()
            : this(DefaultDeadlineMs)
        {
        }

        /// <param name="deadlineMs">المهلة بالميلي ثانية — أقل من ثانية تُرفع إلى ثانية.</param>
        public RetryableDeadlineTracker(double deadlineMs)
            : this(deadlineMs, MonotonicGate.Now, System.Diagnostics.Stopwatch.Frequency)
        {
        }

        public RetryableDeadlineTracker(double deadlineMs, Func<long> clock, long ticksPerSecond)
        {
            if (clock == null) throw new ArgumentNullException("clock");
            if (ticksPerSecond <= 0) throw new ArgumentOutOfRangeException("ticksPerSecond");
            // NaN or anything under 1 s becomes 1 s; there is no upper clamp here, that is applied
            // only in ResolveDeadlineMs.
            DeadlineMs = double.IsNaN(deadlineMs) || deadlineMs < MinDeadlineMs
                ? MinDeadlineMs : deadlineMs;
            _clock = clock;
            _ticksPerSecond = ticksPerSecond;
        }

        public double DeadlineMs { get; }

        /// <summary>عدد الصفوف التي ما زالت قيد المحاولة ضمن مهلتها.</summary>
        public int Count
        {
            get { lock (_gate) return _firstSeen.Count; }
        }

        /// <summary>
        /// كل استدعاء = محاولة جديدة تبرهن أن الصف ما زال عالقاً.
        /// </summary>
        public Observation Observe(string queueType, string key)
        {
            // A blank key is never tracked and always reports Waiting, so it can never expire.
            if (string.IsNullOrWhiteSpace(key)) return Observation.Waiting;
            var id = Id(queueType, key);
            // Read outside the lock; a slightly stale value only shortens the measured age.
            var now = _clock();
            lock (_gate)
            {
                long since;
                if (_firstSeen.TryGetValue(id, out since))
                    return Elapsed(since, now) >= DeadlineMs
                        ? Observation.Expired
                        : Observation.Waiting;
                // Pruning runs only when a new key would go over the cap, and drops only entries
                // older than twice the deadline, so the count can still pass 2048.
                if (_firstSeen.Count >= MaxTrackedKeys) Prune(now);
                _firstSeen[id] = now;
                return Observation.FirstSeen;
            }
        }

        /// <summary>
        /// الصف نجح أو حُسم: يُنسى فتبدأ أي محاولة لاحقة مهلتها من الصفر.
        /// </summary>
        public void Forget(string queueType, string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return;
            lock (_gate)
                _firstSeen.Remove(Id(queueType, key));
        }

        /// <summary>
        /// سبب ودود يُعرض عند انتهاء المهلة، مع السبب الأصلي إن وُجد.
        /// </summary>
        public static string BuildExpiredReason(string originalReason, double deadlineMs)
        {
            // Rounded to whole minutes, at least 1: 600000 ms gives 10, 1000 ms gives 1.
            var minutes = (int)Math.Max(1, Math.Round(deadlineMs / 60000.0));
            var lead = "انتهت مهلة الانتظار (" + minutes.ToString(CultureInfo.InvariantCulture)
                + " دقيقة) والعملية لسه ماينفعش تتسجّل على كمبيوتر المحل";
            const string tail = " — راجع السبب ثم أعد المحاولة من الموبايل.";
            return string.IsNullOrWhiteSpace(originalReason) ? lead + tail : lead + ": " + originalReason.Trim() + tail;
        }

        /// <summary>
        /// يقرأ تجاوز المهلة من إعداد العميل بصيغة عدد ثابتة: فارغ/غير صحيح/خارج النطاق
        /// (أقل من ثانية أو أكثر من 24 ساعة) ⇒ القيمة الافتراضية بلا استثناء.
        /// </summary>
        public static double ResolveDeadlineMs(string overrideText)
        {
            if (string.IsNullOrWhiteSpace(overrideText)) return DefaultDeadlineMs;
            int value;
            // NumberStyles.None rejects signs, separators and decimals: "600000" is accepted, "-5"
            // and "6e5" fall back to the default.
            if (!int.TryParse(overrideText.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value))
                return DefaultDeadlineMs;
            if (value < MinDeadlineMs || value > MaxOverrideMs)
                return DefaultDeadlineMs;
            return value;
        }

        private static string Id(string queueType, string key)
        {
            // A newline separator keeps ("a","bc") and ("ab","c") as distinct ids; a null
            // queueType just becomes empty.
            return queueType + "\n" + key;
        }

        private double Elapsed(long first, long now)
        {
            var ticks = now - first;
            // A clock step backwards counts as zero elapsed, not negative.
            if (ticks <= 0) return 0;
            // MinDeadlineMs is 1000 here, so this converts ticks to ms; example: 2×frequency ticks
            // gives 2000 ms.
            return ticks * MinDeadlineMs / _ticksPerSecond;
        }

        // يحذف المفاتيح التي تجاوز عمرها ضعف المهلة.
        private void Prune(long now)
        {
            var staleAfterMs = DeadlineMs * 2;
            var stale = new List<string>();
            foreach (var entry in _firstSeen)
            {
                if (Elapsed(entry.Value, now) >= staleAfterMs)
                    stale.Add(entry.Key);
            }
            foreach (var id in stale)
                _firstSeen.Remove(id);
        }
    }
}
