using System;
using System.Text;

namespace QuateFen.Domain.License
{
    /// <summary>
    /// The first-run activation flow: step texts, serial normalization and
    /// validation, classification of the server's exchange refusals and the
    /// operator-facing failure messages.
    /// </summary>
    public static class ActivationFlowPolicy
    {
        /// <summary>Stepper length: checking serial, verifying connection, saving.</summary>
        public const int TotalSteps = 3;

        /// <summary>
        /// None has no step text and is outside the three counted steps.
        /// </summary>
        public enum ActivationStep { None, CheckingSerial, VerifyingConnection, Saving }

        public static string StepText(ActivationStep step)
        {
            switch (step)
            {
                case ActivationStep.CheckingSerial: return "الخطوة 1 من 3 — بنتأكد من السيريال على الخادم...";
                case ActivationStep.VerifyingConnection: return "الخطوة 2 من 3 — بنتأكد من الاتصال بالخادم...";
                case ActivationStep.Saving: return "الخطوة 3 من 3 — بنحفظ التهيئة...";
                // None and any undefined value show no text.
                default: return string.Empty;
            }
        }

        public const string SuccessText = "✅ تم التفعيل — جارٍ فتح شاشة الدخول...";

        public static string ButtonText(bool afterFailure)
        {
            return afterFailure ? "🔁  حاول مرة تانية" : "🔐  تفعيل بالسيريال";
        }

        /// <summary>Serial normalization. Folds Eastern-Arabic (٠-٩) and Persian (۰-۹) digits → ASCII;
        /// strips all whitespace and the invisible Unicode format marks a
        /// keyboard may insert on copy (U+200B ZWSP, U+200C ZWNJ, U+200D ZWJ,
        /// U+FEFF BOM, U+200E/F LRM/RLM, U+202A–202E bidi overrides,
        /// U+2066–2069 isolates); all other characters are kept as typed.
        /// </summary>
        public static string NormalizeSerial(string raw)
        {
            // Null and empty both become "", which callers treat as no serial.
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            var sb = new StringBuilder(raw.Length);
            foreach (char ch in raw)
            {
                // char.IsWhiteSpace already covers spaces, tabs, newlines and non-breaking spaces.
                if (char.IsWhiteSpace(ch)) continue;
                int code = ch;
                if (code == 0x200B || code == 0x200C || code == 0x200D || code == 0x200E || code == 0x200F
                    || code == 0xFEFF || (code >= 0x202A && code <= 0x202E) || (code >= 0x2066 && code <= 0x2069))
                    continue;
                // Both digit blocks are contiguous, so the offset maps each digit to its ASCII
                // value.
                if (code >= 0x0660 && code <= 0x0669) sb.Append((char)('0' + (code - 0x0660))); // Eastern-Arabic
                else if (code >= 0x06F0 && code <= 0x06F9) sb.Append((char)('0' + (code - 0x06F0))); // Persian
                else sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>Client-side shape check before any network call; null when the input is acceptable.</summary>
        public static string ValidateSerialInput(string normalized)
        {
            if (string.IsNullOrEmpty(normalized)) return "اكتب رقم السيريال الأول 🙏";
            // Length is counted after normalization, so stripped marks do not count.
            if (normalized.Length < 3) return "السيريال قصير أوي — راجع الرقم وحاول تاني.";
            return null;
        }

        /// <summary>Maps the server's exchange refusal to a failure kind. transportFailed ⇒ Network.</summary>
        public static ActivationFailureKind ClassifyExchangeFailure(
            int? httpCode, string errorCode, bool transportFailed)
        {
            // A transport failure overrides any HTTP code passed with it.
            if (transportFailed) return ActivationFailureKind.Network;
            // No code without a transport failure is treated as unexpected.
            if (httpCode == null) return ActivationFailureKind.Unexpected;
            int code = httpCode.Value;
            if (code == 401) return ActivationFailureKind.NotRegistered;
            if (code == 429) return ActivationFailureKind.RateLimited;
            // Only 403 carries the error codes; the same codes under other statuses are ignored.
            if (code == 403)
            {
                if (string.Equals(errorCode, "pin_required", StringComparison.OrdinalIgnoreCase))
                    return ActivationFailureKind.PinRequired;
                if (string.Equals(errorCode, "pin_invalid", StringComparison.OrdinalIgnoreCase))
                    return ActivationFailureKind.PinInvalid;
                if (string.Equals(errorCode, "device_suspended", StringComparison.OrdinalIgnoreCase))
                    return ActivationFailureKind.DeviceSuspended;
                if (string.Equals(errorCode, "device_limit_reached", StringComparison.OrdinalIgnoreCase))
                    return ActivationFailureKind.DeviceLimitReached;
                // An unrecognized 403 code is a plain refusal.
                return ActivationFailureKind.Refused;
            }
            // Statuses not matched above and below 500, such as 400 or 404, fall to Unexpected.
            if (code >= 500) return ActivationFailureKind.Server;
            return ActivationFailureKind.Unexpected;
        }

        /// <summary>PIN-side errors: the operator should type into the PIN field
        /// instead of retyping the serial.</summary>
        public static bool ShouldAskForPin(ActivationFailureKind kind)
        {
            return kind == ActivationFailureKind.PinRequired || kind == ActivationFailureKind.PinInvalid;
        }

        /// <summary>
        /// Operator-facing failure text: the server's own message (or a generic
        /// one when empty), with a hint added for NotRegistered when the typed
        /// serial contains non-Latin letters and for DeviceLimitReached; the
        /// PIN and suspension kinds get fixed texts.
        /// </summary>
        public static string Describe(ActivationFailureKind kind, string serviceMessage, string typedSerial)
        {
            string message = string.IsNullOrWhiteSpace(serviceMessage)
                ? "⚠ تعذّر التفعيل. حاول تاني." : serviceMessage.Trim();
            switch (kind)
            {
                case ActivationFailureKind.NotRegistered:
                    // Checks the serial as typed, before normalization, so Arabic letters are
                    // still visible; Arabic digits are not letters and do not trigger the hint.
                    if (HasNonAsciiLetters(typedSerial))
                        return message + "\n💡 السيريال فيه حروف عربي — غيّر الكيبورد لإنجليزي واكتبه تاني.";
                    return message;
                case ActivationFailureKind.PinRequired:
                    // PIN and suspension texts ignore the server message entirely.
                    return "🔒 الترخيص ده محمي برقم حماية.\nاكتب رقم الحماية اللي استلمته من راميكو في الخانة اللي ظهرت تحت وبعدها اضغط «حاول مرة تانية».";
                case ActivationFailureKind.PinInvalid:
                    return "🔒 رقم الحماية غير صحيح.\nراجع الرقم مع راميكو واكتبه تاني في الخانة تحت وبعدها اضغط «حاول مرة تانية» — عدد المحاولات محدود.";
                case ActivationFailureKind.DeviceSuspended:
                    return "⛔ الجهاز ده موقوف من راميكو.\nبياناتك كلها سليمة على الجهاز — كلم راميكو لفك الإيقاف وبعدها اضغط «حاول مرة تانية».";
                case ActivationFailureKind.DeviceLimitReached:
                    return message + "\n💡 لو الموبايل ده بديل لموبايل قديم: كلم راميكو يفكّ القديم من شاشة التراخيص.";
                default:
                    return message; // the server text is the guide
            }
        }

        static bool HasNonAsciiLetters(string s)
        {
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char ch in s)
                if (ch > 127 && char.IsLetter(ch)) return true;
            return false;
        }

        /// <summary>
        /// Delays before each exchange round inside one activation attempt
        /// (0s / 1.5s / 4s).
        /// </summary>
        public static readonly int[] VerifyRetryDelaysMs = { 0, 1500, 4000 };
    }
}
