/*
 * Sends one request through the caller's attempt delegate to the configured URL and to its mirror,
 * in the order chosen by the shared ApiHostFailoverState route. When the route calls for a probe,
 * ProbeAsync resolves both host names under one lock and one deadline, then records the outcome in
 * the state. A failure on the first host is classified to decide whether the other host is tried.
 * Each success or failure updates the state, so later calls skip probing for a while. If both
 * hosts fail, the first host's exception is rethrown.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using QuateFen.Domain.License;

namespace QuateFen.Domain.Sync
{
    /// <summary>
    /// ع-292 — ينفّذ طلباً واحداً على المضيف المختار أولاً، ثم على الآخر إن كان نوع الفشل
    /// يستحق التحويل. يحدّث <see cref="ApiHostFailoverState"/> بالنتيجة.
    /// </summary>
    public static class ApiHostFailoverRunner
    {
        public static async Task<T> SendAsync<T>(
            string requestUrl,
            Func<string, CancellationToken, Task<T>> attempt,
            Func<Exception, TransportFailureKind> classify,
            Func<string, CancellationToken, Task<bool>> resolveHost,
            ApiHostFailoverState state,
            CancellationToken ct = default(CancellationToken),
            Action<string> log = null,
            int probeTimeoutMs = 2500)
        {
            if (attempt == null) throw new ArgumentNullException("attempt");
            if (classify == null) throw new ArgumentNullException("classify");
            if (state == null) throw new ArgumentNullException("state");

            // A null mirror URL means the request has no mirror counterpart, so it is sent once
            // with no routing, probing or state update.
            var mirrorUrl = ApiHostFailoverPolicy.MirrorUrlFor(requestUrl);
            if (mirrorUrl == null)
                return await attempt(requestUrl, ct).ConfigureAwait(false);

            var route = state.Decide();
            if (route == ApiHostRoute.NeedProbe)
            {
                // Without a resolver no probe can run, so the primary goes first and the state is
                // left as is, and the next call asks for a probe again.
                route = resolveHost == null
                    ? ApiHostRoute.PrimaryFirst
                    : await ProbeAsync(resolveHost, state, probeTimeoutMs, ct, log).ConfigureAwait(false);
            }

            var mirrorFirst = route == ApiHostRoute.MirrorFirst;
            var firstUrl = mirrorFirst ? mirrorUrl : requestUrl;
            var secondUrl = mirrorFirst ? requestUrl : mirrorUrl;
            var firstKind = TransportFailureKind.Other;
            ExceptionDispatchInfo firstFailure;
            try
            {
                var result = await attempt(firstUrl, ct).ConfigureAwait(false);
                // Only a primary success is recorded here; a first-try mirror success leaves the
                // mirror preference running.
                if (!mirrorFirst) state.MarkPrimaryGood();
                return result;
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                // The when filter lets cancellation propagate untouched, so a cancelled call never
                // switches hosts. A classifier that throws is treated as Other.
                firstKind = SafeClassify(classify, ex);
                var switchHost = mirrorFirst
                    ? ApiHostFailoverPolicy.ShouldFallBackFromMirror(firstKind)
                    : ApiHostFailoverPolicy.ShouldFailoverFromPrimary(firstKind);
                // When the policy says this failure kind does not justify switching, the original
                // exception propagates, the other host is not tried, and the state is unchanged.
                if (!switchHost) throw;
                // The exception is captured so that, if the second host also fails, it can be
                // rethrown with its original stack trace.
                firstFailure = ExceptionDispatchInfo.Capture(ex);
                Log(log, mirrorFirst
                    ? "[ع-292] host=" + ApiHostFailoverPolicy.MirrorBase + " failed kind=" + firstKind + " -> trying primary " + ApiHostFailoverPolicy.PrimaryBase
                    : "[ع-292] host=" + ApiHostFailoverPolicy.PrimaryBase + " failed kind=" + firstKind + " -> trying mirror " + ApiHostFailoverPolicy.MirrorBase);
            }

            try
            {
                var result = await attempt(secondUrl, ct).ConfigureAwait(false);
                if (mirrorFirst)
                {
                    // The mirror-first route fell back to the primary and succeeded, so the mirror
                    // preference is cleared and Decide returns PrimaryFirst for the next 60 s.
                    state.MarkPrimaryGood();
                    Log(log, "[ع-292] primary reachable again host=" + ApiHostFailoverPolicy.PrimaryBase + " -> mirror no longer preferred");
                }
                else if (state.MarkPrimaryBadMirrorOk())
                {
                    // MarkPrimaryBadMirrorOk returns true only when no preference window was
                    // already active, so this message appears once per 600 s window, not on every
                    // request.
                    Log(log, "[ع-292] المزامنة نجحت عبر المضيف البديل — succeeded via mirror host=" + ApiHostFailoverPolicy.MirrorBase + " (primary kind="
                        + firstKind + ") -> mirror preferred for 600s");
                }
                return result;
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                Log(log, "[ع-292] both hosts failed: first kind=" + firstKind
                    + " second kind=" + SafeClassify(classify, ex)
                    + " (" + ex.GetType().Name + ") -> the configured host's error is reported");
                // The second host's exception is only logged, and callers see the first host's
                // exception; the state is not updated when both fail.
                firstFailure.Throw();
                throw;
            }
        }

        /// <summary>يحلّ اسمي المضيفين معاً ضمن مهلة واحدة ويقرّر أيهما يبدأ.</summary>
        private static async Task<ApiHostRoute> ProbeAsync(
            Func<string, CancellationToken, Task<bool>> resolveHost,
            ApiHostFailoverState state,
            int timeoutMs,
            CancellationToken ct,
            Action<string> log)
        {
            // A non-positive timeout falls back to 2500 ms.
            if (timeoutMs <= 0) timeoutMs = 2500;
            // The wait allows the timeout plus 1 s so that a round held by another caller can
            // finish. If the lock is still busy, the call routes without probing: mirror first if
            // it is preferred, otherwise primary first.
            if (!await state.ProbeLock.WaitAsync(timeoutMs + 1000, ct).ConfigureAwait(false))
                return state.Decide() == ApiHostRoute.MirrorFirst ? ApiHostRoute.MirrorFirst : ApiHostRoute.PrimaryFirst;
            try
            {
                // The route is rechecked inside the lock because a concurrent round may have just
                // recorded a result, which avoids a second probe.
                var current = state.Decide();
                if (current != ApiHostRoute.NeedProbe) return current;

                using (var deadlineCts = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // Both resolutions start together and share a single deadline. For example,
                    // with 2500 ms, if the primary answers false after 300 ms, the mirror has
                    // about 2200 ms left.
                    var primary = StartProbe(resolveHost, ApiHostFailoverPolicy.PrimaryHost, ct);
                    var mirror = StartProbe(resolveHost, ApiHostFailoverPolicy.MirrorHost, ct);
                    var deadline = Task.Delay(timeoutMs, deadlineCts.Token);

                    // The deadline token is linked to ct, so cancellation also completes the
                    // delay, and the next line then throws.
                    await Task.WhenAny(primary, deadline).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    if (Succeeded(primary))
                    {
                        // Cancelling stops the delay timer, and Observe keeps the abandoned mirror
                        // probe from leaving an unobserved exception.
                        deadlineCts.Cancel();
                        Observe(mirror);
                        state.MarkPrimaryGood();
                        return ApiHostRoute.PrimaryFirst;
                    }

                    // This separates a primary that completed without success (false, faulted or
                    // cancelled) from one that was still pending at the deadline.
                    var why = primary.IsCompleted ? "does-not-resolve" : "no-answer-within-" + timeoutMs + "ms";
                    await Task.WhenAny(mirror, deadline).ConfigureAwait(false);
                    ct.ThrowIfCancellationRequested();
                    var mirrorOk = Succeeded(mirror);
                    deadlineCts.Cancel();
                    Observe(primary);
                    Observe(mirror);
                    if (mirrorOk)
                    {
                        state.MarkPrimaryBadMirrorOk();
                        Log(log, "[ع-292] probe primary=" + ApiHostFailoverPolicy.PrimaryHost + " ok=false mirror=" + ApiHostFailoverPolicy.MirrorHost + " ok=true reason="
                            + why + " -> mirror preferred for 600s");
                        return ApiHostRoute.MirrorFirst;
                    }

                    // Decide remembers the both-failed result for 15 s, so those calls go primary
                    // first without probing; any active mirror preference stays.
                    state.MarkBothFailed();
                    Log(log, "[ع-292] probe primary=" + ApiHostFailoverPolicy.PrimaryHost + " ok=false mirror=" + ApiHostFailoverPolicy.MirrorHost + " ok=false reason="
                        + why + " -> offline-like: primary first, no mirror memory");
                    return ApiHostRoute.PrimaryFirst;
                }
            }
            finally
            {
                state.ProbeLock.Release();
            }
        }

        private static Task<bool> StartProbe(
            Func<string, CancellationToken, Task<bool>> resolveHost, string host, CancellationToken ct)
        {
            try
            {
                // A resolver that throws synchronously or returns null counts as a failed probe
                // instead of failing the whole round.
                return resolveHost(host, ct) ?? Task.FromResult(false);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Result is read only after RanToCompletion, so it never blocks or throws, and faulted or
        /// cancelled probes count as failure.
        /// </summary>
        private static bool Succeeded(Task<bool> t) =>
            t.Status == TaskStatus.RanToCompletion && t.Result;

        /// <summary>يمنع استثناءً غير مُلاحَظ من probe لم يعد أحد ينتظره.</summary>
        private static void Observe(Task t)
        {
            // Reading Exception marks a faulted task's exception as observed.
            if (t.IsCompleted)
            {
                _ = t.Exception;
                return;
            }
            // Because of these options, the continuation runs only if the pending task faults.
            t.ContinueWith(x => { _ = x.Exception; },
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously
                    | TaskContinuationOptions.NotOnCanceled
                    | TaskContinuationOptions.NotOnRanToCompletion,
                TaskScheduler.Default);
        }

        private static TransportFailureKind SafeClassify(
            Func<Exception, TransportFailureKind> classify, Exception ex)
        {
            try
            {
                return classify(ex);
            }
            catch (Exception)
            {
                return TransportFailureKind.Other;
            }
        }

        /// <summary>
        /// Logger exceptions are swallowed so that a failing log delegate cannot change the
        /// request's outcome.
        /// </summary>
        private static void Log(Action<string> log, string message)
        {
            if (log == null) return;
            try
            {
                log(message);
            }
            catch (Exception)
            {
            }
        }
    }
}
