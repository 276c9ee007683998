/*
 * Validates client connection settings for either an API backend or a Firebase Realtime Database
 * backend, plus the customer code and name, and turns failed connection pings into readable
 * messages. ValidateStructure checks the backend-specific fields first, then the shared customer
 * fields, and returns a ValidationResult holding only the first failure. IsAllowedApiUrl is the
 * URL rule for the API branch, and it is also public for direct use. ConnectionDiagnostics trims
 * raw input and maps an HTTP status code or exception text to a user-facing message.
 */
using System;
using QuateFen.Domain.DTOs;

namespace QuateFen.Domain.Validators
{
    /// <summary>
    /// فحص بنية إعدادات الاتصال (API أو Firebase) وبيانات العميل.
    /// </summary>
    public static class ClientConfigValidator
    {
        /// <summary>
        /// Used for both the API token and the Firebase auth secret. It is compared against the
        /// untrimmed value, so surrounding spaces count toward the length.
        /// </summary>
        private const int MinSecretLength = 20;
        /// <summary>
        /// Both bounds are inclusive and apply to the trimmed customer code, so codes of 2 to 32
        /// characters pass.
        /// </summary>
        private const int MinCodeLength = 2;
        private const int MaxCodeLength = 32;

        /// <summary>
        /// Checks run in a fixed order and return at the first failure, so the caller sees one
        /// message at a time. Only the fields of the selected backend are inspected.
        /// </summary>
        public static ValidationResult ValidateStructure(ClientConfig config)
        {
            if (config == null)
                return ValidationResult.Invalid("Config is null.");

            // IsApiBackend decides which connection fields are required. The other backend's
            // fields are ignored entirely, even when they are filled in.
            if (config.IsApiBackend)
            {
                if (string.IsNullOrWhiteSpace(config.ApiBaseUrl))
                    return ValidationResult.Invalid("API Base URL is required.");
                var api = config.ApiBaseUrl.Trim();
                if (!IsAllowedApiUrl(api))
                    return ValidationResult.Invalid("API Base URL must start with https://");
                if (!api.EndsWith("/", StringComparison.Ordinal))
                    return ValidationResult.Invalid("API Base URL must end with /");
                if (string.IsNullOrWhiteSpace(config.ApiToken))
                    return ValidationResult.Invalid("API Token is required.");
                if (config.ApiToken.Length < MinSecretLength)
                    return ValidationResult.Invalid($"API Token is too short (minimum {MinSecretLength} characters).");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(config.FirebaseBaseUrl))
                    return ValidationResult.Invalid("Firebase Base URL is required.");
                var firebase = config.FirebaseBaseUrl.Trim();
                if (!firebase.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    return ValidationResult.Invalid("Firebase Base URL must start with https://");
                if (!firebase.EndsWith("/", StringComparison.Ordinal))
                    return ValidationResult.Invalid("Firebase Base URL must end with /");
                // The check passes if either domain fragment appears anywhere in the trimmed URL,
                // ignoring case. The URL is not parsed for this check.
                if (firebase.IndexOf("firebaseio.com", StringComparison.OrdinalIgnoreCase) < 0 &&
                    firebase.IndexOf("firebasedatabase.app", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    return ValidationResult.Invalid("Firebase Base URL does not look like a Firebase Realtime Database URL.");
                }
                if (string.IsNullOrWhiteSpace(config.FirebaseAuthSecret))
                    return ValidationResult.Invalid("Firebase Auth Secret is required.");
                if (config.FirebaseAuthSecret.Length < MinSecretLength)
                    return ValidationResult.Invalid($"Firebase Auth Secret is too short (minimum {MinSecretLength} characters).");
            }

            if (string.IsNullOrWhiteSpace(config.CustomerCode))
                return ValidationResult.Invalid("Customer Code is required.");
            // Trimming happens before the length check, so "  AB " becomes "AB" (length 2) and
            // passes, while "A B" fails the whitespace loop below.
            var code = config.CustomerCode.Trim();
            if (code.Length < MinCodeLength || code.Length > MaxCodeLength)
                return ValidationResult.Invalid($"Customer Code must be {MinCodeLength}-{MaxCodeLength} characters.");
            // This catches whitespace inside the code; trimming has already removed it from the
            // ends.
            foreach (var ch in code)
            {
                if (char.IsWhiteSpace(ch))
                    return ValidationResult.Invalid("Customer Code must not contain whitespace.");
            }

            // The name only has to be non-blank. No length or character rule applies to it.
            if (string.IsNullOrWhiteSpace(config.CustomerName))
                return ValidationResult.Invalid("Customer Name is required.");

            return ValidationResult.Valid();
        }

        /// <summary>
        /// HTTPS فقط، مع استثناء HTTP على loopback (localhost/127.0.0.1) للتطوير والاختبار.
        /// </summary>
        public static bool IsAllowedApiUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            // A relative or unparseable string fails here, before the scheme is examined.
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri))
                return false;
            // Any absolute https URL is accepted, whatever its host, port or path. The
            // trailing-slash rule is enforced separately by ValidateStructure.
            if (string.Equals(uri.Scheme, "https", StringComparison.OrdinalIgnoreCase))
                return true;
            // Loopback HTTP — localhost/127.0.0.1/[::1]
            if (string.Equals(uri.Scheme, "http", StringComparison.OrdinalIgnoreCase) && uri.IsLoopback)
                return true;
            // Any other scheme (ftp, ws, or http to a non-loopback host) is rejected.
            return false;
        }
    }

    /// <summary>
    /// An immutable outcome that can only be built through Valid and Invalid. ErrorMessage is null
    /// exactly when IsValid is true.
    /// </summary>
    public sealed class ValidationResult
    {
        public bool IsValid { get; }
        public string ErrorMessage { get; }

        private ValidationResult(bool isValid, string errorMessage)
        {
            IsValid = isValid;
            ErrorMessage = errorMessage;
        }

        public static ValidationResult Valid() => new ValidationResult(true, null);
        public static ValidationResult Invalid(string message) => new ValidationResult(false, message);
    }

    /// <summary>
    /// Pure helpers لاختبار الاتصال: تطبيع الـ URL والـ secret ووصف سبب فشل الـ ping.
    /// </summary>
    public static class ConnectionDiagnostics
    {
        public static string NormalizeBaseUrl(string raw)
        {
            var s = (raw ?? string.Empty).Trim();
            if (s.Length == 0) return string.Empty;
            // Base URL is expected to end with "/".
            return s.EndsWith("/", StringComparison.Ordinal) ? s : s + "/";
        }

        /// <summary>
        /// Only trims and converts null to "". The content and length are not checked.
        /// </summary>
        public static string NormalizeSecret(string raw)
        {
            return (raw ?? string.Empty).Trim();
        }

        /// <summary>
        /// بيحوّل كود HTTP أو رسالة الاستثناء (timeout/dns/tls) لرسالة مفهومة للمستخدم.
        /// </summary>
        public static string DescribePingFailure(int statusCode, string responseSnippet, string exceptionMessage)
        {
            // A non-zero status code takes precedence over any exception text. Zero means no HTTP
            // response arrived, so the exception text is examined instead.
            if (statusCode != 0)
            {
                // A response snippet longer than 120 characters is cut to its first 120 plus
                // "...". A blank snippet adds no reply line.
                string tail = string.IsNullOrWhiteSpace(responseSnippet)
                    ? ""
                    : "\nالرد: " + (responseSnippet.Length > 120 ? responseSnippet.Substring(0, 120) + "..." : responseSnippet);
                switch (statusCode)
                {
                    case 400:
                        return "❌ HTTP 400: الـ request malformed (احتمال الـ URL مش صح)." + tail;
                    case 401:
                    // 401 and 403 share one message, which still includes the actual code.
                    case 403:
                        return "❌ HTTP " + statusCode + ": مرفوض. الـ Auth Secret غلط أو Database Rules بترفض الـ probe." + tail;
                    case 404:
                        return "❌ HTTP 404: الـ URL غلط أو الـ Realtime Database مش مفعّلة في الـ project." + tail;
                    default:
                        return "❌ HTTP " + statusCode + ": فشل الاتصال." + tail;
                }
            }

            if (!string.IsNullOrEmpty(exceptionMessage))
            {
                // Matching is done on lowercased text and the checks run in order, so text
                // containing both "timeout" and "ssl" is reported as a timeout.
                var msg = exceptionMessage.ToLowerInvariant();
                if (msg.Contains("canceled") || msg.Contains("cancelled") || msg.Contains("timeout"))
                    return "❌ Timeout: السيرفر مش بيرد خلال 8 ثواني. تحقّق من الإنترنت أو الـ URL.";
                if (msg.Contains("name resolution") || msg.Contains("nameresolution") ||
                    msg.Contains("no such host") || msg.Contains("remote name could not be resolved"))
                    return "❌ DNS فشل: الـ URL مش موجود. تحقّق من الـ region (firebaseio.com مقابل europe-west1.firebasedatabase.app).";
                if (msg.Contains("ssl") || msg.Contains("tls") || msg.Contains("certificate"))
                    return "❌ TLS/Certificate فشل: مشكلة في شهادة السيرفر أو ساعة الجهاز.";
                // Exception text that matches none of the keywords is shown to the user unchanged.
                return "❌ خطأ في الشبكة: " + exceptionMessage;
            }

            // Reached only when the status is 0 and the exception message is null or empty.
            return "❌ فشل الاتصال (سبب غير محدّد).";
        }
    }
}
