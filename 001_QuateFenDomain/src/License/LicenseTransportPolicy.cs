using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuateFen.Domain.License
{
    /// <summary>
    /// One link of an exception chain, reduced to names and message. Null type or message become
    /// empty; StatusName stays null.
    /// </summary>
    public sealed class TransportErrorFact
    {
        /// <param name="typeName">اسم نوع الاستثناء — يُقبل مع أو بدون namespace.</param>
        /// <param name="message">الرسالة الخام — fallback لما الأسماء مش واضحة.</param>
        /// <param name="statusName">اسم حالة الخطأ كنص (مثلاً WebExceptionStatus.ToString()) لو متاح.</param>
        public TransportErrorFact(string typeName, string message, string statusName = null)
        {
            TypeName = typeName ?? string.Empty;
            Message = message ?? string.Empty;
            StatusName = statusName;
        }

        public string TypeName { get; }
        public string Message { get; }
        public string StatusName { get; }
    }

    /// <summary>
    /// السياسة النقية لتسلسل إعادة المحاولة + تحديد تصنيف الخطأ لطبقة النقل
    /// بتاعة الترخيص.
    /// النطاق الموحد:
    ///   - لحد 3 محاولات بنفس الـ host.
    ///   - لو فشل الـ host وهو مش آخر واحد → ننتقل للـ host التاني.
    ///   - مدة كلية: 20 ثانية.
    ///   - تأخير محاولة: 0 ثم 1 ثم 2.5 ثانية.
    ///   - الأخطاء القابلة لإعادة المحاولة: name resolution / connect failure / timeout / receive failure / other.
    ///   - الأخطاء غير القابلة: protocol error / secure channel failure.
    ///
    /// التصنيف اتقسم لطبقتين:
    ///   1) Classify(...) — لأسماء WebException.Status.
    ///   2) ClassifyChain(IEnumerable<TransportErrorFact>) — لسلسلة الاستثناءات كلها.
    /// </summary>
    public static class LicenseTransportPolicy
    {
        /// <summary>
        /// Attempts per host; with DelayBeforeRetryMs the waits before attempts 1–3 are 0, 1000 and
        /// 2500 ms.
        /// </summary>
        public const int MaxAttemptsPerHost = 3;
        public const int TotalBudgetMs = 20_000;

        /// <summary>الـ API الأساسي في الإنتاج.</summary>
        public const string ProductionApiBase = "https://api.torvirel.example";

        /// <summary>الـ fallback للـ API الأساسي في الإنتاج.</summary>
        public const string ProductionFallbackBase = "https://torvirel.example/api";

        /// <summary>رسالة الخطأ المعروضة في الواجهة لو فشل الاتصال الآمن.</summary>
        public const string TlsFailureText = "فشل الاتصال الآمن (TLS) بين الجهاز والخادم.";

        /// <summary>التأخير قبل محاولة index 0-based.</summary>
        public static int DelayBeforeRetryMs(int attemptIndexOnHost)
        {
            // Index 0 or negative waits nothing; index 2 and anything higher waits 2500 ms.
            if (attemptIndexOnHost <= 0) return 0;
            if (attemptIndexOnHost == 1) return 1000;
            return 2500;
        }

        /// <summary>
        /// تصنيف فشل النداء من بيانات <c>System.Net.WebException</c>. أي HTTP code أو
        /// Status=ProtocolError بيتحسب ProtocolError (الرد وصل، ما بنعيدوش).
        /// </summary>
        public static TransportFailureKind Classify(string webExceptionStatusName, int httpCode)
        {
            var status = (webExceptionStatusName ?? string.Empty).Trim();
            // Any positive HTTP code means a response arrived, so it wins over the status name.
            // This check ignores case, but the switch below is case-sensitive: "timeout" in lower
            // case falls to Other.
            if (httpCode > 0 || string.Equals(status, "ProtocolError", StringComparison.OrdinalIgnoreCase))
                return TransportFailureKind.ProtocolError;
            switch (status)
            {
                case "NameResolutionFailure": return TransportFailureKind.NameResolution;
                case "ConnectFailure":        return TransportFailureKind.ConnectFailure;
                case "Timeout":               return TransportFailureKind.Timeout;
                case "ReceiveFailure":
                case "SendFailure":
                case "ConnectionClosed":
                case "KeepAliveFailure":
                case "PipelineFailure":       return TransportFailureKind.ReceiveFailure;
                case "SecureChannelFailure":
                case "TrustFailure":          return TransportFailureKind.SecureChannel;
                // Empty or unknown names become Other, which IsRetryable treats as retryable.
                default:                      return TransportFailureKind.Other;
            }
        }

        /// <summary>
        /// Only ProtocolError and SecureChannel stop retrying; Other is retried.
        /// </summary>
        public static bool IsRetryable(TransportFailureKind kind)
        {
            if (kind == TransportFailureKind.NameResolution
                || kind == TransportFailureKind.ConnectFailure
                || kind == TransportFailureKind.Timeout
                || kind == TransportFailureKind.ReceiveFailure
                || kind == TransportFailureKind.Other) return true;
            return false; // ProtocolError / SecureChannel
        }

        /// <param name="kind">نوع الفشل.</param>
        /// <param name="attemptIndexOnHost">index المحاولة (0-based) على الـ host الحالي.</param>
        /// <param name="hostIndex">index الـ host الحالي (0 = primary).</param>
        /// <param name="hostCount">عدد الـ hosts الكلي.</param>
        /// <param name="elapsedMs">الوقت المنقضي من بداية الطلب.</param>
        public static TransportNextAction NextAction(
            TransportFailureKind kind,
            int attemptIndexOnHost,
            int hostIndex,
            int hostCount,
            long elapsedMs)
        {
            // A non-retryable kind, or elapsed time at or past 20000 ms, gives up before any host
            // logic runs.
            if (!IsRetryable(kind)) return TransportNextAction.GiveUp;
            if (elapsedMs >= TotalBudgetMs) return TransportNextAction.GiveUp;

            // For example, hostIndex 0 with hostCount 2 has a next host; hostIndex 1 with
            // hostCount 2 does not.
            var hasNextHost = (hostIndex + 1) < hostCount;

            // الـ Timeout بيتعاد على نفس الـ host لحد MaxAttemptsPerHost.
            if (kind == TransportFailureKind.Timeout && (attemptIndexOnHost + 1) < MaxAttemptsPerHost)
            {
                // نتأكد إن المحاولة الجاية لسه جوه المدة المسموحة.
                var nextDelay = DelayBeforeRetryMs(attemptIndexOnHost + 1);
                // Example: a timeout on attempt index 0 at 18500 ms adds a 1000 ms delay, giving
                // 19500 < 20000, so it retries the same host. At 19200 ms it moves to the next
                // host or gives up.
                var nextElapsed = elapsedMs + nextDelay;
                if (nextElapsed < TotalBudgetMs) return TransportNextAction.RetrySameHost;
                // مفيش وقت كفاية، ننتقل للـ next host إن وجد.
                if (!hasNextHost) return TransportNextAction.GiveUp;
                return TransportNextAction.NextHost;
            }

            // الأخطاء التانية ننتقل فوراً للـ next host.
            if (!hasNextHost) return TransportNextAction.GiveUp;
            // Non-timeout failures, and a timeout on the last attempt index, never retry the same
            // host. With a single host they give up after one failure.
            return TransportNextAction.NextHost;
        }

        /// <summary>
        /// Reserves a timeout for whatever failed on the previous host rather than allowing one host to
        /// consume the entire call budget. The previous overload remains for compatibility.
        /// </summary>
        public static TransportNextAction NextAction(
            TransportFailureKind kind,
            int attemptIndexOnHost,
            int hostIndex,
            int hostCount,
            long elapsedMs,
            int budgetMs,
            int reserveForNextHostMs = 0,
            long lastAttemptMs = 0)
        {
            // A non-positive budget means 20000 ms; a negative reserve or last-attempt duration is
            // clamped to zero.
            if (budgetMs <= 0) budgetMs = TotalBudgetMs;
            if (reserveForNextHostMs < 0) reserveForNextHostMs = 0;
            if (lastAttemptMs < 0) lastAttemptMs = 0;

            if (!IsRetryable(kind)) return TransportNextAction.GiveUp;
            if (elapsedMs >= budgetMs) return TransportNextAction.GiveUp;

            var hasNextHost = (hostIndex + 1) < hostCount;
            if (kind == TransportFailureKind.Timeout
                     && (attemptIndexOnHost + 1) < MaxAttemptsPerHost)
            {
                // The reserve applies only while a fallback remains; on the last host the whole
                // budget can be used.
                var nextAttemptReserve = hasNextHost ? reserveForNextHostMs : 0;
                // زمن المحاولة الأخيرة كتقدير محافظ لزمن المحاولة الجاية.
                var projectedFinish = elapsedMs
                    + DelayBeforeRetryMs(attemptIndexOnHost + 1)
                    + lastAttemptMs
                    + nextAttemptReserve;
                // Example: elapsed 9000 + delay 1000 + last attempt 4000 + reserve 5000 = 19000 <
                // 20000, so retry. With a 6000 ms last attempt the total is 21000, so switch host.
                if (projectedFinish < budgetMs) return TransportNextAction.RetrySameHost;

                if (!hasNextHost) return TransportNextAction.GiveUp;
                return TransportNextAction.NextHost;
            }

            if (!hasNextHost) return TransportNextAction.GiveUp;
            return TransportNextAction.NextHost;
        }

        /// <summary>
        /// لو الـ primary هو بالضبط <see cref="ProductionApiBase"/>، نرجع
        /// <see cref="ProductionFallbackBase"/>؛ غير كده نرجع <c>string.Empty</c>.
        /// </summary>
        public static string ProductionFallbackFor(string primaryBaseUrl)
        {
            // Compared after NormalizeBase, so a trailing "/" or "/v1" on the primary still
            // matches; any other primary gets no fallback.
            if (!string.Equals(NormalizeBase(primaryBaseUrl), ProductionApiBase, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            return ProductionFallbackBase;
        }

        /// <summary>
        /// تصنيف سلسلة الاستثناءات كلها: كل عنصر بيتصنف لوحده (اسم الحالة، ثم اسم النوع،
        /// ثم نص الرسالة)، والنوع الأعلى في الترتيب هو اللي بيرجع. الافتراضي: Other.
        /// </summary>
        public static TransportFailureKind ClassifyChain(IEnumerable<TransportErrorFact> chain)
        {
            // Starts at Other (rank 0), so a null, empty or unrecognised chain yields Other. The
            // highest-ranked kind wins regardless of where it sits in the chain.
            var worst = TransportFailureKind.Other;
            if (chain == null) return worst;
            foreach (var fact in chain)
            {
                if (fact == null) continue;
                var k = FactKind(fact);
                if (Rank(k) > Rank(worst)) worst = k;
            }
            return worst;
        }

        /// <summary>
        /// This ranking decides the chain result. For example, a chain holding both Timeout and
        /// SecureChannel reports SecureChannel, which is not retried.
        /// </summary>
        private static int Rank(TransportFailureKind k)
        {
            // ProtocolError > SecureChannel > NameResolution > Timeout > Connect > Receive > Other.
            switch (k)
            {
                case TransportFailureKind.ProtocolError: return 6;
                case TransportFailureKind.SecureChannel:  return 5;
                case TransportFailureKind.NameResolution:  return 4;
                case TransportFailureKind.Timeout:        return 3;
                case TransportFailureKind.ConnectFailure:  return 2;
                case TransportFailureKind.ReceiveFailure:  return 1;
                default:                                  return 0;
            }
        }
        private static TransportFailureKind FactKind(TransportErrorFact f)
        {
            // A recognised status name returns at once; type name and message are consulted only
            // when the status is blank or unmatched.
            var status = (f.StatusName ?? string.Empty).Trim();

            if (status.Length > 0)
            {
                // String switch compares ordinally and case-sensitively; the first group are
                // SocketError names.
                switch (status)
                {
                    case "HostNotFound":
                    case "NoData":
                    case "TryAgain":
                        return TransportFailureKind.NameResolution;
                    case "HostDown":
                    case "ConnectionRefused":
                    case "NetworkUnreachable":
                    case "HostUnreachable":
                    case "NetworkDown":
                    case "AddressNotAvailable":
                        return TransportFailureKind.ConnectFailure;
                    case "TimedOut":
                        return TransportFailureKind.Timeout;
                    case "NotConnected":
                    case "Shutdown":
                    case "ConnectionAborted":
                    case "ConnectionReset":
                    case "Disconnecting":
                        return TransportFailureKind.ReceiveFailure;
                    case "NameResolutionError":
                        return TransportFailureKind.NameResolution;
                    case "ConnectionError":
                        return TransportFailureKind.ConnectFailure;
                    case "SecureConnectionError":
                        return TransportFailureKind.SecureChannel;
                    case "InvalidResponse":
                    case "ResponseEnded":
                        return TransportFailureKind.ReceiveFailure;
                    default:
                        // .NET WebExceptionStatus shapes
                        var tNet = Classify(status, 0);
                        if (tNet != TransportFailureKind.Other) return tNet;
                        break;
                }
            }

            // 0) Extract the leaf class name (drop dotted prefix).
            var name = f.TypeName ?? string.Empty;
            // Keeps only the part after the last dot, so "System.TimeoutException" and
            // "TimeoutException" hit the same case.
            var dot = name.LastIndexOf('.');
            if (dot >= 0) name = name.Substring(dot + 1);

            // 1) Exact known class names.
            switch (name)
            {
                case "UnknownHostException":
                    return TransportFailureKind.NameResolution;
                case "SocketTimeoutException":
                case "TimeoutException":
                // Cancellation counts as Timeout, so a cancelled attempt can be retried on the
                // same host.
                case "TaskCanceledException":
                case "OperationCanceledException":
                    return TransportFailureKind.Timeout;
                case "NoRouteToHostException":
                case "ConnectException":
                case "PortUnreachableException":
                    return TransportFailureKind.ConnectFailure;
                case "SSLProtocolException":
                case "CertificateException":
                case "SSLHandshakeException":
                case "SSLPeerUnverifiedException":
                case "CertPathValidatorException":
                case "SSLException":
                case "SSLKeyException":
                case "AuthenticationException":
                case "CertificateExpiredException":
                case "CertificateNotYetValidException":
                    return TransportFailureKind.SecureChannel;
                case "EOFException":
                    return TransportFailureKind.ReceiveFailure;
            }

            // 2) Message substring matching.
            var msg = (f.Message ?? string.Empty).ToLowerInvariant();
            if (msg.Contains("unable to resolve host") ||
                msg.Contains("no address associated with hostname") ||
                msg.Contains("name or service not known") ||
                msg.Contains("no such host is known") ||
                msg.Contains("nodename nor servname"))
            {
                return TransportFailureKind.NameResolution;
            }
            // Reset, closed or abort wording means ReceiveFailure only for SocketException; on
            // other types the same words go on to later checks.
            if (name == "SocketException" &&
                (msg.Contains("reset") ||
                 msg.Contains("broken pipe") ||
                 msg.Contains("closed") ||
                 msg.Contains("abort")))
            {
                return TransportFailureKind.ReceiveFailure;
            }
            if (msg.Contains("connection refused") || msg.Contains("failed to connect") ||
                msg.Contains("network is unreachable"))
            {
                return TransportFailureKind.ConnectFailure;
            }
            // Timeout wording is checked last, so a message containing both "connection refused"
            // and "timed out" is ConnectFailure.
            if (msg.Contains("timed out") || msg.Contains("timeout"))
            {
                return TransportFailureKind.Timeout;
            }

            return TransportFailureKind.Other;
        }

        /// <summary>
        /// ترتيب الـ hosts لإعادة المحاولة: الـ primary ثم الـ fallback لو مختلف.
        /// </summary>
        public static IReadOnlyList<string> HostOrder(string primaryBaseUrl, string fallbackBaseUrl)
        {
            // Normalized primary first, then the fallback only if it is non-empty and differs
            // ignoring case. Two blanks give an empty list, which RunAsync returns as failure with
            // zero attempts.
            var list = new List<string>(2);
            var primary = NormalizeBase(primaryBaseUrl);
            if (primary.Length > 0) list.Add(primary);
            var fallback = NormalizeBase(fallbackBaseUrl);
            if (fallback.Length > 0 && !string.Equals(fallback, primary, StringComparison.OrdinalIgnoreCase))
                list.Add(fallback);
            return list;
        }

        /// <summary>يشيل /v1 أو / trailing من الـ base URL لأمان.</summary>
        public static string NormalizeBase(string url)
        {
            var u = (url ?? string.Empty).Trim().TrimEnd('/');
            if (u.EndsWith("/v1", StringComparison.OrdinalIgnoreCase))
                u = u.Substring(0, u.Length - 3).TrimEnd('/');
            return u;
        }

        /// <summary>
        /// ملاحظة للمستخدم — تصف "جربنا X محاولة على Y مضيف خلال N ثانية"
        /// بصيغة جاهزة للتركيب تحت نص الخطأ في الواجهة.
        /// </summary>
        /// <param name="totalAttempts">العدد الكلي للمحاولات التي قمنا بها على شجرة الـ hosts.</param>
        /// <param name="hostsTried">عدد الـ hosts التي جربناها (1 للمضيف المركزي فقط, 2 لو جربنا fallback).</param>
        /// <param name="elapsedMs">الزمن المستغرق من بداية الطلب لحين إيقافه.</param>
        public static string DescribeAttempts(int totalAttempts, int hostsTried, long elapsedMs)
        {
            // Math.Round rounds halves to even, so 2500 ms shows 2 seconds and 3500 ms shows 4.
            var seconds = (int)Math.Round(elapsedMs / 1000.0);
            // Zero or negative counts use the singular wording.
            var hostWord = hostsTried <= 1 ? "مضيف واحد" : (hostsTried == 2 ? "مضيفين" : $"{hostsTried} مضيفات");
            var attemptWord = totalAttempts <= 1 ? "محاولة واحدة" : (totalAttempts == 2 ? "محاولتين" : $"{totalAttempts} محاولات");
            return $"(جرّبنا {attemptWord} على {hostWord} خلال {seconds} ثانية)";
        }

        /// <summary>
        /// نصيحة للمستخدم حسب نوع الفشل — تتعرض مع رسالة الخطأ.
        /// </summary>
        public static string UserRemedy(TransportFailureKind kind)
        {
            switch (kind)
            {
                case TransportFailureKind.NameResolution:
                    return "🔁 اضغط «تفعيل البرنامج» تاني بعد ثوانٍ — ولو استمر: غيّر DNS الجهاز"
                         + "\nلـ 8.8.8.8 و 8.8.4.4 (أو 1.1.1.1) وجرّب تاني.";
                case TransportFailureKind.SecureChannel:
                    return "🔁 البرنامج جرّب طريقته الخاصة في التشفير ومانفعتش. اتأكد إن تاريخ وساعة الجهاز"
                         + "\nمظبوطين، وإن مفيش برنامج حماية بيفحص اتصالات HTTPS، وجرّب تاني — ولو استمر كلّم الدعم.";
                case TransportFailureKind.ConnectFailure:
                case TransportFailureKind.Timeout:
                case TransportFailureKind.ReceiveFailure:
                    return "🔁 اضغط «تفعيل البرنامج» تاني بعد ثوانٍ — ولو استمر: اتأكد إن جدار الحماية"
                         + "\nأو برنامج الحماية مش مانع البرنامج من الإنترنت.";
                // Callers get an empty remedy here. Other and any unlisted kind get the plain
                // retry hint.
                case TransportFailureKind.ProtocolError:
                    // الرد وصل من السيرفر — مفيش حل في إيد المستخدم.
                    return string.Empty;
                default:
                    return "🔁 اضغط «تفعيل البرنامج» تاني بعد ثوانٍ.";
            }
        }
    }

    /// <summary>وصف فشل محاولة واحدة داخل النداء — يُستخدم للـ debug/logging/telemetry.</summary>
    public sealed class TransportAttemptFailure
    {
        public string Host { get; set; }
        public int HostIndex { get; set; }              // 0 = primary, 1 = fallback, …
        public int Attempt { get; set; }                // 1-based ضمن الـ host
        public TransportFailureKind Kind { get; set; }
        public long ElapsedMs { get; set; }
        public Exception Error { get; set; }
    }

    /// <summary>النتيجة النهائية للنداء بعد ما نستنفد المحاولات.</summary>
    public sealed class TransportRunResult<T>
    {
        /// <summary>true لو النداء وصل لأي host بنجاح.</summary>
        public bool Succeeded { get; set; }

        /// <summary>النتيجة في حالة النجاح (default في حالة الفشل).</summary>
        public T Value { get; set; }

        /// <summary>الـ host اللي نجح (للـ debug). فارغ في حالة الفشل.</summary>
        public string HostUsed { get; set; }

        /// <summary>index للـ host اللي استخدمناه (0 = primary, 1 = fallback)، -1 لو فشل كله.</summary>
        public int HostIndexUsed { get; set; } = -1;

        /// <summary>عدد المحاولات الكلي اللي عملناه (للـ telemetry).</summary>
        public int TotalAttempts { get; set; }

        /// <summary>عدد الـ hosts التي جربناها قبل القرار النهائي.</summary>
        public int HostsTried { get; set; }

        /// <summary>الوقت الكلي المنصرف.</summary>
        public long ElapsedMs { get; set; }

        /// <summary>نوع آخر فشل حصل.</summary>
        public TransportFailureKind? LastFailureKind { get; set; }

        /// <summary>رسالة الخطأ الأصلية للـ exception الأخيرة (للـ logging).</summary>
        public string LastFailureDetail { get; set; }
    }

    /// <summary>
    /// الـ orchestrator النقي لإعادة المحاولة + تبديل الـ host. النداء الفعلي للنقل
    /// بيتمرر كدالة، فنقدر نختبر السلوك بدون HTTP حقيقي.
    /// </summary>
    public static class LicenseTransportRunner
    {
        /// <summary>حد أدنى لمهلة النداء الواحد.</summary>
        public const int MinAttemptTimeoutMs = 3_000;

        /// <param name="hosts">قائمة الـ hosts للمحاولة (الـ host 0 هو الـ primary).</param>
        /// <param name="attemptAsync">الدالة اللي بتنفذ النداء على host واحد: <c>(host, perAttemptTimeoutMs) =&gt; HTTP POST</c>.</param>
        /// <param name="classify">تحويل الـ exception إلى <see cref="TransportFailureKind"/>.</param>
        /// <param name="budgetMs">الحد الكلي للوقت (افتراضي <see cref="LicenseTransportPolicy.TotalBudgetMs"/>).</param>
        /// <param name="perAttemptTimeoutMs">مهلة النداء الواحد — لو اقتربنا من الـ budget نقصر الـ timeout.</param>
        /// <param name="delayAsync">تأخير قبل إعادة المحاولة (injectable للـ tests).</param>
        /// <param name="elapsedMs">وقت منذ بدء الطلب (injectable للـ tests).</param>
        /// <param name="onFailure">callback اختياري لكل محاولة فاشلة — للـ telemetry/logging.</param>
        /// <param name="reserveForNextHostMs">
        /// زمن محجوز لمحاولة الـ fallback المحتملة لو الـ primary فشل، عشان الـ primary
        /// ما يستهلكش كل الـ budget.
        /// </param>
        public static async Task<TransportRunResult<T>> RunAsync<T>(
            IReadOnlyList<string> hosts,
            Func<string, int, Task<T>> attemptAsync,
            Func<Exception, TransportFailureKind> classify,
            int budgetMs,
            int perAttemptTimeoutMs,
            Func<int, Task> delayAsync = null,
            Func<long> elapsedMs = null,
            Action<TransportAttemptFailure> onFailure = null,
            int reserveForNextHostMs = 0)
        {
            if (attemptAsync == null) throw new ArgumentNullException(nameof(attemptAsync));
            if (classify == null) throw new ArgumentNullException(nameof(classify));
            if (budgetMs <= 0) budgetMs = LicenseTransportPolicy.TotalBudgetMs;
            // A non-positive per-attempt timeout lets a single attempt use the whole budget.
            if (perAttemptTimeoutMs <= 0) perAttemptTimeoutMs = budgetMs;
            // Without an injected clock, elapsed time is measured from this call, not from any
            // earlier start of the request.
            if (delayAsync == null) delayAsync = d => Task.Delay(d);
            if (elapsedMs == null)
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                elapsedMs = () => sw.ElapsedMilliseconds;
            }

            var result = new TransportRunResult<T>();
            // A null or empty host list returns Succeeded false, zero attempts and HostIndexUsed
            // -1.
            if (hosts == null || hosts.Count == 0) return result;

            var giveUp = false;
            // giveUp also ends the host loop, so a GiveUp decision skips any remaining hosts.
            for (var hi = 0; hi < hosts.Count && !giveUp; hi++)
            {
                var host = hosts[hi];
                // A host counts as tried once its first attempt begins.
                result.HostsTried++;

                for (var attempt = 0; attempt < LicenseTransportPolicy.MaxAttemptsPerHost; attempt++)
                {
                    // تأخير قبل أي محاولة > 0.
                    var delay = LicenseTransportPolicy.DelayBeforeRetryMs(attempt);
                    // Attempt 0 on every host, the fallback included, starts without delay.
                    if (delay > 0) await delayAsync(delay).ConfigureAwait(false);

                    result.TotalAttempts++;
                    // نرقب زمن بداية المحاولة الحالية عشان نعرف تكلفتها الفعلية فيما بعد.
                    var attemptStart = elapsedMs();
                    // remaining goes negative once the budget is spent.
                    var remaining = budgetMs - attemptStart;
                    // Clamped to at least 3000 ms and at most perAttemptTimeoutMs. Example: budget
                    // 20000, elapsed 18500, per-attempt 8000 gives 3000, so a late attempt can
                    // finish past budgetMs.
                    var attemptTimeout = (int)Math.Max(MinAttemptTimeoutMs, Math.Min(perAttemptTimeoutMs, remaining));

                    try
                    {
                        var value = await attemptAsync(host, attemptTimeout).ConfigureAwait(false);
                        result.Succeeded = true;
                        result.Value = value;
                        result.HostUsed = host;
                        result.HostIndexUsed = hi;
                        result.ElapsedMs = elapsedMs();
                        return result;
                    }
                    catch (Exception ex)
                    {
                        // classify runs outside any inner try, so an exception it throws escapes
                        // RunAsync.
                        var kind = classify(ex);
                        var now = elapsedMs();
                        var attemptDuration = now - attemptStart;
                        result.LastFailureKind = kind;
                        // Only the top-level exception's message is kept, and each failure
                        // overwrites the previous one.
                        result.LastFailureDetail = ex.Message;
                        // Exceptions from onFailure are swallowed so telemetry cannot change the
                        // retry decision.
                        try
                        {
                            onFailure?.Invoke(new TransportAttemptFailure
                            {
                                Host = host,
                                HostIndex = hi,
                                Attempt = attempt + 1,
                                Kind = kind,
                                ElapsedMs = now,
                                Error = ex
                            });
                        }
                        catch { /* logging لا يجب أن يـ break the flow */ }

                        // Uses the budget-aware overload, passing this attempt's measured duration
                        // as the estimate for the next one.
                        var action = LicenseTransportPolicy.NextAction(
                            kind, attempt, hi, hosts.Count, now,
                            budgetMs, reserveForNextHostMs, lastAttemptMs: attemptDuration);

                        // continue moves to the next attempt on this host; break with giveUp still
                        // false moves to the next host.
                        if (action == TransportNextAction.RetrySameHost) continue;
                        if (action == TransportNextAction.NextHost) break;
                        giveUp = true;
                        break;
                    }
                }
            }

            // Reached only on failure: Succeeded stays false, HostUsed null and HostIndexUsed -1,
            // and LastFailureKind holds the final failure.
            result.ElapsedMs = elapsedMs();
            return result;
        }
    }
}
