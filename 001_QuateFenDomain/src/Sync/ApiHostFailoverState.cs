using System;
using System.Threading;
using QuateFen.Domain.Time;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// ع-292 — السلوك الدائم بعد اكتشاف فشل المضيف الأساسي: فضّل <c>https://torvirel.net/api</c>
    /// لفترة، ثم جرّب الأساسي مرة كل فترة (لا ننتظر إعادة تشغيل البرنامج).
    /// مصدر الحقيقة لقرار المضيف لكل دورة مزامنة. آمن للخيوط.
    /// </summary>
    public sealed class ApiHostFailoverState
    {
        private readonly object _gate = new object();
        private readonly Func<long> _nowMs;

        /// <summary>
        /// Mirror preference is a time-boxed flag: it counts only while the clock is before
        /// _mirrorPreferredUntilMs, so it lapses without any call clearing it.
        /// </summary>
        private bool _mirrorPreferred;
        private long _mirrorPreferredUntilMs;

        private bool _primaryGood;
        private long _primaryGoodAtMs;

        private bool _bothFailed;
        private long _bothFailedAtMs;

        /// <summary>يسلسل جولات probe: جولة واحدة فقط في كل مرة.</summary>
        internal readonly SemaphoreSlim ProbeLock = new SemaphoreSlim(1, 1);

        /// <summary>الحالة المشتركة للبرنامج (مشاركة عبر كلاينتات العمليات).</summary>
        public static readonly ApiHostFailoverState Shared = new ApiHostFailoverState();

        public ApiHostFailoverState() : this(null) { }

        public ApiHostFailoverState(Func<long> nowMs)
        {
            // Null means the production clock, measured in ms from the moment this instance was
            // built, so values start near zero and only rise.
            _nowMs = nowMs ?? CreateMonotonicClock();
        }

        private static Func<long> CreateMonotonicClock()
        {
            var origin = MonotonicGate.Now();
            return () => (long)MonotonicGate.ElapsedMs(origin);
        }

        /// <summary>هل يُفضَّل المضيف البديل للعملية الجارية الآن؟</summary>
        public bool PreferMirror
        {
            get
            {
                lock (_gate)
                    return _mirrorPreferred && _nowMs() < _mirrorPreferredUntilMs;
            }
        }

        /// <summary>قرار عملية واحدة: من يبدأ بالمضيف الأساسي ومن يبدأ ببديله، أم يُجرى probe أولاً.</summary>
        public ApiHostRoute Decide()
        {
            lock (_gate)
            {
                var now = _nowMs();
                // Order matters: an active mirror window wins over a recent primary success, so
                // MarkPrimaryBadMirrorOk takes effect at once.
                if (_mirrorPreferred && now < _mirrorPreferredUntilMs) return ApiHostRoute.MirrorFirst;
                // A primary success is trusted for 60 s; after that the next call probes again.
                if (_primaryGood && now - _primaryGoodAtMs < 60000) return ApiHostRoute.PrimaryFirst;
                // After both hosts failed, skip probing for 15 s and go straight to the primary,
                // so an offline machine does not probe on every request.
                if (_bothFailed && now - _bothFailedAtMs < 15000) return ApiHostRoute.PrimaryFirst;
                return ApiHostRoute.NeedProbe;
            }
        }

        /// <summary>المضيف الأساسي أثبت سلامته: امسح تفضيل البديل.</summary>
        public void MarkPrimaryGood()
        {
            lock (_gate)
            {
                _mirrorPreferred = false;
                _primaryGood = true;
                _primaryGoodAtMs = _nowMs();
                _bothFailed = false;
            }
        }

        /// <summary>
        /// الأساسي تعذّر الوصول إليه والبديل نجح: <c>true</c> ⇒ فَعِّل التفضيل وأبلغ عنه
        /// («نجحت عبر المضيف البديل»). <c>false</c> ⇒ كان مُفعَّلاً أصلاً: لا بلاغ جديد.
        /// </summary>
        public bool MarkPrimaryBadMirrorOk()
        {
            lock (_gate)
            {
                var now = _nowMs();
                _primaryGood = false;
                _bothFailed = false;
                // Returning false while the window is still open keeps the 600 s deadline fixed;
                // repeated failures do not extend it or log again.
                if (_mirrorPreferred && now < _mirrorPreferredUntilMs) return false;
                _mirrorPreferred = true;
                // The window is 600000 ms, i.e. 10 minutes from now.
                _mirrorPreferredUntilMs = now + 600000;
                return true;
            }
        }

        /// <summary>كلا المضيفين تعذّر الوصول إليهما في probe (إنترنت معطَّل على الأرجح).</summary>
        public void MarkBothFailed()
        {
            lock (_gate)
            {
                _bothFailed = true;
                _bothFailedAtMs = _nowMs();
                _primaryGood = false;
                // تفضيل البديل المفعَّل يبقى: البديل استمرّ بالعمل عند تعطّل الإنترنت، فبقاؤه آمن.
            }
        }
    }
}
