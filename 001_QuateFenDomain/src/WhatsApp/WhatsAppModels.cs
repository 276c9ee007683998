using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QuateFen.Domain.WhatsApp
{
    /// <summary>حالة اتصال الواتساب للتينانت الحالي — /whatsapp/status</summary>
    public class WhatsAppStatus
    {
        /// <summary>التينانت عنده موديول الواتساب متفعّل؟</summary>
        public bool ModuleEnabled { get; set; }

        /// <summary>عنده جلسة خاصة به على الـ worker؟</summary>
        public bool Provisioned { get; set; }

        /// <summary>الجلسة متصلة حالياً؟</summary>
        public bool Connected { get; set; }

        /// <summary>الحالة الخام من الـ worker: close/connecting/open</summary>
        public string State { get; set; }

        /// <summary>الشهر اللى بنقرأ فيه الكوتة (YYYY-MM)</summary>
        public string QuotaYm { get; set; }

        /// <summary>الحصة الشهرية</summary>
        public int QuotaCap { get; set; }

        /// <summary>المستهلك فعلاً خلال الشهر ده</summary>
        public int QuotaUsed { get; set; }

        /// <summary>الباقى من حصة الشهر ده</summary>
        public int QuotaRemaining { get; set; }
    }

    /// <summary>محادثة واحدة فى قائمة المحادثات</summary>
    public class WhatsAppConversation
    {
        public string Phone { get; set; }
        public string Name { get; set; }
        public string LastMessage { get; set; }
        public string LastAt { get; set; }
        public int Unread { get; set; }
    }

    /// <summary>رسالة واحدة فى محادثة مفتوحة</summary>
    public class WhatsAppMessage
    {
        public string Id { get; set; }
        public string Phone { get; set; }
        public string Direction { get; set; }
        public string Body { get; set; }
        public string Type { get; set; }
        public string At { get; set; }
    }

    /// <summary>رد تلقائى بكلمة مفتاحية</summary>
    public class WhatsAppAutoReply
    {
        public int Id { get; set; }
        public string Keyword { get; set; }
        public string Reply { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// قالب رسالة محفوظ.
    ///
    /// الـ Body ممكن يحتوى placeholders زى قالب الرصيد:
    /// {اسم العميل} {الرصيد} {اسم المحل} {التاريخ}
    /// </summary>
    public class WhatsAppTemplate
    {
        /// <summary>المعرف فى الـ backend</summary>
        public int Id { get; set; }

        /// <summary>اسم القالب المعروض فى القائمة (مثلاً: "تذكير بالرصيد")</summary>
        public string Name { get; set; }

        /// <summary>نص الرسالة مع placeholders</summary>
        public string Body { get; set; }
    }

    // ============================================================
    // حالة شاشة واتساب — polling
    // ============================================================
    /// <summary>إيه يعمله الـ VM لما يجي رد من polling.</summary>
    public enum WaPollAction
    {
        /// <summary>
        /// Also the fallback for unknown or missing error codes, so polling continues unchanged.
        /// </summary>
        Keep = 0,
        /// <summary>الموديول مش متفعّل — اقفل الشاشة</summary>
        Lock,
        /// <summary>تينانت لسه مش مزوّد — فحص الحالة على فترات أطول</summary>
        PauseUntilProvisioned,
        /// <summary>rate limited — زِد فترة الـ poll</summary>
        SlowDown,
    }

    /// <summary>فترات الـ poll والأكواد اللي بنميز بيها الحالات</summary>
    public static class WhatsAppPanelPollPolicy
    {
        public const int NormalPollSeconds = 10;
        public const int NormalStatusSeconds = 30;
        public const int PausedStatusSeconds = 300;

        public const string CodeNotProvisioned = "not_provisioned";
        public const string CodeModuleDisabled = "module_disabled";
        public const string CodeRateLimited = "rate_limited";

        /// <summary>رد /messages — القرار حسب كود الخطأ</summary>
        public static WaPollAction OnMessagesResult(bool ok, string code)
        {
            // Codes compare case-insensitively; a null code falls through to Keep.
            if (ok) return WaPollAction.Keep;
            if (Is(code, CodeModuleDisabled)) return WaPollAction.Lock;
            if (Is(code, CodeNotProvisioned)) return WaPollAction.PauseUntilProvisioned;
            if (Is(code, CodeRateLimited)) return WaPollAction.SlowDown;
            return WaPollAction.Keep;
        }

        /// <summary>رد /whatsapp/status — بيقرأ الحالة المعلنة صراحة</summary>
        public static WaPollAction OnStatus(bool ok, string code,
            bool moduleEnabled, bool provisioned)
        {
            if (!ok)
            {
                if (Is(code, CodeModuleDisabled)) return WaPollAction.Lock;
                if (Is(code, CodeNotProvisioned)) return WaPollAction.PauseUntilProvisioned;
                return WaPollAction.Keep;
            }
            // Module check comes before provisioning, so a disabled module locks even when
            // unprovisioned.
            if (!moduleEnabled) return WaPollAction.Lock;
            if (!provisioned) return WaPollAction.PauseUntilProvisioned;
            return WaPollAction.Keep;
        }

        /// <summary>فترة الـ poll لـ status حسب القرار</summary>
        public static int StatusSecondsFor(WaPollAction a) =>
            a == WaPollAction.PauseUntilProvisioned
                ? PausedStatusSeconds
                : NormalStatusSeconds;

        private static bool Is(string code, string want) =>
            string.Equals(code, want, StringComparison.OrdinalIgnoreCase);
    }

    // ============================================================
    // مطابقة رقم المحادثة مع عميل محلى
    // ============================================================
    /// <summary>العميل المحلى اللى رقمه المطبّع طابق الرقم المطلوب</summary>
    public sealed class WhatsAppCustomerMatch
    {
        public int CustomerId { get; set; }
        public string CustomerName { get; set; }

        /// <summary>الرقم بعد التطبيع</summary>
        public string NormalizedPhone { get; set; }
    }

    public static class WhatsAppPhoneMatch
    {
        /// <summary>نفس التطبيع لكل الشاشة</summary>
        public static string Normalize(string raw) =>
            Text.TenantReadyMessage.NormalizeEgyptianMsisdn(raw);

        /// <summary>هل الرقمين واحد؟ بنقارن بعد التطبيع فقط</summary>
        public static bool IsSameNumber(string a, string b)
        {
            // Two numbers that both fail normalization are never treated as the same.
            var na = Normalize(a); var nb = Normalize(b);
            return na != null && nb != null && string.Equals(na, nb, StringComparison.Ordinal);
        }

        /// <summary>
        /// بيلاقي أول عميل محلى رقمه المطبّع = الرقم المطلوب.
        /// بيرجع null لو ما فيش صف يطابق.
        /// </summary>
        public static WhatsAppCustomerMatch TryMatch(string phone,
            System.Collections.Generic.IEnumerable<(int Id, string Name, string Phone)> customers)
        {
            if (customers == null) return null;
            var norm = Normalize(phone);
            if (norm == null) return null;
            // Returns the first match in enumeration order; later customers with the same number
            // are ignored.
            foreach (var c in customers)
            {
                var cn = Normalize(c.Phone);
                if (cn != null && string.Equals(cn, norm, StringComparison.Ordinal))
                    return new WhatsAppCustomerMatch { CustomerId = c.Id, CustomerName = c.Name, NormalizedPhone = norm };
            }
            return null;
        }
    }

    // ============================================================
    // نافذة QR — تأكيد أوتوماتيكي بعد المسح
    // ============================================================
    public enum QrWatchOutcome
    {
        /// <summary>اتربط، اقفل النافذة وأكمل</summary>
        Linked,
        /// <summary>لسه مستنيين</summary>
        KeepWaiting,
        /// <summary>الكود انتهى، اعرض رسالة واقف الفحص</summary>
        Expired,
    }

    public static class WhatsAppQrWatchPolicy
    {
        /// <summary>فترة الفحص (ثواني)</summary>
        public const int PollSeconds = 5;
        /// <summary>بعد كام ثانية من ظهور الكود نوقف الفحص</summary>
        public const int ExpirySeconds = 45;
        /// <summary>رسائل النتيجة للمستخدم</summary>
        public const string LinkedText = "✅ تم الربط — الواتساب جاهز للإرسال.";
        public const string ExpiredText = "الكود انتهى — اضغط «كود جديد» وصوّره تاني.";

        /// <summary>
        /// القرار من الحالة القادمة من الـ worker والثواني من وقت ظهور الـ QR.
        /// </summary>
        public static QrWatchOutcome Decide(string state, double secondsSinceQrShown)
        {
            // State match is exact and case-sensitive; "open" wins even after the expiry time has
            // passed.
            if (string.Equals(state, "open", StringComparison.Ordinal))
                return QrWatchOutcome.Linked;
            if (secondsSinceQrShown >= ExpirySeconds)
                return QrWatchOutcome.Expired;
            return QrWatchOutcome.KeepWaiting;
        }
    }

    // ============================================================
    // تكلفة الإرسال بالنقاط — رسالة = نقطة، ملف (PDF) = نقطتان
    // ============================================================
    public static class WhatsAppSendCost
    {
        public const int Message = 1;
        public const int Document = 2;

        public const string KindMessage = "message";
        public const string KindInvoice = "invoice";
        public const string KindStatement = "statement";
        public const string KindDaybook = "daybook";

        /// <summary>الأنواع المعروفة للإرسال</summary>
        public static readonly string[] Kinds = new[] { KindMessage, KindInvoice, KindStatement, KindDaybook };

        public static bool IsKnownKind(string kind)
        {
            if (string.IsNullOrEmpty(kind)) return false;
            foreach (var k in Kinds) if (string.Equals(k, kind, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>التكلفة: النص العادى نقطة، أى ملف أو نوع تانى نقطتين</summary>
        public static int For(string type, string kind)
        {
            var t = type ?? "text";
            // Any non-text type costs 2 points whatever the kind; a null type counts as text.
            if (!string.Equals(t, "text", StringComparison.Ordinal)) return Document;
            var k = string.IsNullOrEmpty(kind) ? KindMessage : kind;
            return string.Equals(k, KindMessage, StringComparison.Ordinal) ? Message : Document;
        }

        /// <summary>هل الرصيد يكفى — لو balance null (حصة شهرية) الباب مفتوح</summary>
        public static bool CanAfford(int? balance, int cost) => !balance.HasValue || balance.Value >= cost;

        /// <summary>السطر اللى بيتعرض فى حوار التأكيد: رصيد كافى / ناقص اشحن / محسوب من الحصة</summary>
        public static string ConfirmLine(int? balance, int cost)
        {
            if (!balance.HasValue) return "هيتحسب من حصة الرسائل الشهرية";
            if (balance.Value < cost)
                return "رصيد النقاط مش كفاية (" + balance.Value.ToString(CultureInfo.InvariantCulture)
                    + ") — اشحن نقاط من ixvora";
            return "هيتخصم " + cost.ToString(CultureInfo.InvariantCulture)
                + " نقطة · رصيدك " + balance.Value.ToString(CultureInfo.InvariantCulture)
                + " · المتبقي بعد الإرسال " + (balance.Value - cost).ToString(CultureInfo.InvariantCulture);
        }
    }

    // ============================================================
    // اسم ملف واتساب — ASCII فقط
    // ============================================================
    public static class WhatsAppDocumentNames
    {
        /// <summary>أقصى حجم للملف (8 م.ب)</summary>
        public const long MaxMediaBytes = 8 * 1024 * 1024;

        /// <summary>الملف لازم يكون أكبر من صفر وفى حدود الحجم</summary>
        public static bool FitsLimit(long bytes) => bytes > 0 && bytes <= MaxMediaBytes;

        /// <summary>
        /// اسم الملف: kind_id_yyyyMMdd.pdf
        /// </summary>
        public static string For(string kind, string id, DateTime date)
        {
            var k = Ascii(kind, 20, false);
            // The kind keeps letters and digits only, up to 20; with nothing left it becomes
            // "document".
            if (k.Length == 0) k = "document";

            var num = Ascii(id, 40, true);
            var d = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

            // An empty id drops its segment: ("invoice", null, 2024-03-05) gives
            // "invoice_20240305.pdf".
            return k + "_" + (num.Length > 0 ? num + "_" : "") + d + ".pdf";
        }

        /// <summary>أبقى على A-Z/a-z/0-9 (و "-" لو مسموح) بس</summary>
        private static string Ascii(string s, int max, bool allowDash)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder();
            foreach (var c in s)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')
                    || (allowDash && c == '-'))
                {
                    sb.Append(c);
                    // Length check sits inside the append branch, so skipped characters never end
                    // the scan.
                    if (sb.Length >= max) break;
                }
            }
            return sb.ToString();
        }
    }

    // ============================================================
    // كابشن مستند واتساب — pure
    // ============================================================
    public static class WhatsAppDocumentCaption
    {
        /// <summary>أقصى طول للكابشن (حرف)</summary>
        private const int MaxLen = 1000;

        public static string Invoice(string shop, string number, decimal total, bool isPurchase)
        {
            var kind = isPurchase ? "فاتورة مشتريات" : "فاتورة مبيعات";
            var body = kind + " رقم " + (number ?? "").Trim()
                       + " · الإجمالي " + Money(total) + " ج.م";
            return Join(shop, body);
        }

        public static string Statement(string shop, string party, DateTime from, DateTime to,
                                       decimal balance, bool isSupplier)
        {
            var kind = isSupplier ? "كشف حساب المورد " : "كشف حساب ";
            var body = kind + Cut((party ?? "").Trim(), 120) + " من " + Day(from) + " إلى " + Day(to)
                       + " · الرصيد " + WhatsAppMessageTemplate.FormatBalance(balance);
            return Join(shop, body);
        }

        public static string Daybook(string shop, DateTime from, DateTime to, decimal net)
        {
            // Same calendar day prints one date; otherwise a from/to range.
            var period = from.Date == to.Date ? Day(from) : "من " + Day(from) + " إلى " + Day(to);
            var body = "اليومية " + period + " · الصافي " + Money(net) + " ج.م";
            return Join(shop, body);
        }

        /// <summary>يضيف اسم المحل ويقص الكابشن على MaxLen</summary>
        private static string Join(string shop, string body) =>
            Cut(string.IsNullOrWhiteSpace(shop) ? body : Cut(shop.Trim(), 120) + " · " + body, MaxLen);

        private static string Money(decimal v)
        {
            return Math.Round(v, 2).ToString("#,0.00", CultureInfo.InvariantCulture);
        }

        private static string Day(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static string Cut(string s, int max)
        {
            // Cuts by UTF-16 units, so an emoji or surrogate pair at the boundary can be split.
            return s.Length <= max ? s : s.Substring(0, max);
        }
    }

    // ============================================================
    // دمج الجلب المتزايد للرسائل — pure
    // ============================================================
    public static class WhatsAppThreadMerge
    {
        /// <summary>
        /// دمج إضافى: الرسائل الموجودة تفضل، الجديدة تنضاف، ونفس الـ Id يتبدل بالأحدث.
        /// الترتيب بالـ Id الرقمى، وغير الرقمى فى الآخر.
        /// </summary>
        public static List<WhatsAppMessage> Merge(
            IEnumerable<WhatsAppMessage> existing,
            IEnumerable<WhatsAppMessage> incoming)
        {
            var list = new List<WhatsAppMessage>();
            var index = new Dictionary<string, int>(StringComparer.Ordinal);

            // Existing first, then incoming, so an incoming message with the same trimmed Id
            // replaces the older one in its slot.
            Absorb(existing, list, index);
            Absorb(incoming, list, index);

            // OrderBy is stable, so non-numeric Ids all share long.MaxValue and keep their arrival
            // order at the end.
            return list.OrderBy(m => SortKey(m.Id)).ToList();
        }

        /// <summary>
        /// بيطلع أكبر cursor رقمى (بالقيمة لا بالنص).
        /// لو مفيش ولا Id رقمى، بيرجع آخر Id غير رقمى شفناه.
        /// </summary>
        public static string NextCursor(IEnumerable<WhatsAppMessage> messages, string previousCursor)
        {
            var prev = previousCursor;
            long prevNum = 0;
            bool hasPrev = TryParseId(previousCursor, out prevNum);

            string lastNonNumeric = null;
            bool sawAny = false;
            bool advancedNumeric = false;
            bool sawNumeric = false;

            if (messages != null)
                foreach (var m in messages)
                {
                    if (m == null || string.IsNullOrWhiteSpace(m.Id)) continue;
                    sawAny = true;
                    var id = m.Id.Trim();

                    long num;
                    if (TryParseId(id, out num))
                    {
                        sawNumeric = true;
                        // Numeric comparison, so "10" beats "9"; a smaller Id never moves the
                        // cursor back.
                        if (!hasPrev || num > prevNum)
                        {
                            prevNum = num; hasPrev = true; prev = id; advancedNumeric = true;
                        }
                        continue;
                    }

                    lastNonNumeric = id;
                }

            // A non-numeric Id becomes the cursor only when the batch had no numeric Id at all; a
            // batch of numeric Ids that did not advance keeps the previous cursor.
            if (sawAny && !advancedNumeric && !sawNumeric && lastNonNumeric != null)
                prev = lastNonNumeric;

            return prev;
        }

        private static void Absorb(IEnumerable<WhatsAppMessage> src, List<WhatsAppMessage> list, Dictionary<string, int> index)
        {
            if (src == null) return;
            foreach (var m in src)
            {
                if (m == null || string.IsNullOrWhiteSpace(m.Id)) continue;
                var id = m.Id.Trim();
                int found;
                if (index.TryGetValue(id, out found))
                {
                    list[found] = m; // NEWER wins
                }
                else
                {
                    index[id] = list.Count;
                    list.Add(m);
                }
            }
        }

        /// <summary>الـ Id الرقمى بيترتب عددياً، وغير الرقمى بياخد long.MaxValue</summary>
        private static long SortKey(string id)
        {
            long v;
            return TryParseId(id, out v) ? v : long.MaxValue;
        }

        /// <summary>بيقرأ الـ Id كرقم long موجب (أرقام فقط)</summary>
        private static bool TryParseId(string id, out long value)
        {
            value = 0L;
            if (string.IsNullOrWhiteSpace(id)) return false;
            // NumberStyles.None allows only digits, so signs, spaces inside and values beyond
            // long.MaxValue fail and sort last.
            return long.TryParse(id.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }
    }
}
