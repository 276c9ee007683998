/*
 * Produces WhatsApp balance texts and stable operation ids for bulk sends. Templates are filled by
 * plain placeholder replacement, while BuildBalanceMessage writes a full message without using a
 * template. FormatBalance is the shared balance wording that the customer texts and document
 * captions also call. BuildBulkOpId combines a 64-bit FNV-1a hash of the campaign id with the
 * customer id in hex, so resending the same campaign to the same customer yields the same id.
 * IsValidOpId and OP_ID_PATTERN describe the same accepted shape.
 */
using System;
using System.Globalization;
using System.Text;

namespace QuateFen.Domain.WhatsApp
{
    /// <summary>
    /// قالب رسالة الرصيد لواتساب.
    /// كل شىء pure محسوب من المدخلات فقط.
    /// </summary>
    public static class WhatsAppMessageTemplate
    {
        // ---------------- Placeholders ----------------

        public const string PH_CUSTOMER_NAME = "{اسم العميل}";
        public const string PH_BALANCE       = "{الرصيد}";
        public const string PH_SHOP_NAME     = "{اسم المحل}";
        public const string PH_DATE          = "{التاريخ}";

        /// <summary>الـ Placeholders المعترف فيها كاملة.</summary>
        public static readonly string[] Placeholders = new[]
        {
            PH_CUSTOMER_NAME,
            PH_BALANCE,
            PH_SHOP_NAME,
            PH_DATE
        };

        // ---------------- Bulk send -------------------
        //
        // الـ opId ثابت لنفس الحملة ونفس العميل:
        // "<16-hex FNV-1a للحملة>-<رقم العميل hex>".

        /// <summary>الحد الأقصى لطول الـ opId.</summary>
        private const int OP_ID_MAX = 64;
        private const int OP_ID_MIN = 8;

        /// <summary>
        /// The same rule as IsValidOpId, written as a regex: 8 to 64 characters, each a hex digit
        /// or "-".
        /// </summary>
        public const string OP_ID_PATTERN = "^[a-fA-F0-9-]{8,64}$";

        /// <summary>
        /// بيعوّض الـ Placeholders بالقيم الحقيقية.
        /// </summary>
        public static string Apply(string template, string customerName, string balance, string shopName, string date)
        {
            // A null template gives "" and an empty template is returned as it is. Either way, no
            // replacement is attempted.
            if (string.IsNullOrEmpty(template)) return template ?? "";

            // Every occurrence of each placeholder is replaced using ordinal matching. A null
            // value becomes "", so its placeholder simply disappears from the text.
            return template
                .Replace(PH_CUSTOMER_NAME, customerName ?? "")
                .Replace(PH_BALANCE,       balance ?? "")
                .Replace(PH_SHOP_NAME,     shopName ?? "")
                .Replace(PH_DATE,          date ?? "");
        }

        /// <summary>بيفحص لو القالب يحتوى على placeholder معين — Ordinal case-sensitive.</summary>
        public static bool ContainsPlaceholder(string template, string placeholder)
        {
            // Returns false when either argument is null or empty, which also stops an empty
            // placeholder from matching every template.
            return !string.IsNullOrEmpty(template) &&
                   !string.IsNullOrEmpty(placeholder) &&
                   template.IndexOf(placeholder, StringComparison.Ordinal) >= 0;
        }

        /// <summary>بيصوغ الرصيد للعرض: "1234.00 له" / "500.00 عليه" / "صافى".</summary>
        public static string FormatBalance(decimal balance)
        {
            // The value is rounded before the zero test, so 0.004 prints "صافى" and -499.999
            // prints "500.00 عليه".
            decimal r = Math.Round(balance, 2);
            decimal abs = Math.Abs(r);
            if (r == 0) return "صافى";
            return abs.ToString("F2", CultureInfo.InvariantCulture) + (r > 0 ? " له" : " عليه");
        }

        /// <summary>
        /// بيبنى الرسالة الكاملة من غير الاعتماد على أى placeholder.
        /// </summary>
        public static string BuildBalanceMessage(string customerName, decimal balance, string shopName)
        {
            var sb = new StringBuilder();

            // The greeting line is left out when no name is given, so the message then opens with
            // the balance sentence.
            if (!string.IsNullOrWhiteSpace(customerName))
                sb.AppendLine("أهلاً " + customerName.Trim() + " 👋");

            sb.AppendLine(string.IsNullOrWhiteSpace(shopName)
                ? "ده رصيد حسابك عندنا:"
                : "ده رصيد حسابك عند " + shopName.Trim() + ":");

            sb.AppendLine();

            // The explanation below is chosen from the rounded value, so it always agrees with the
            // wording from FormatBalance.
            decimal r = Math.Round(balance, 2);
            sb.AppendLine("الرصيد: " + FormatBalance(r));

            if (r > 0)       sb.AppendLine("يعني المبلغ ده ليك عندنا.");
            else if (r < 0)  sb.AppendLine("يعني المبلغ ده مطلوب منك.");
            else             sb.AppendLine("حسابك مظبوط ومفيش أي مستحقات.");

            sb.AppendLine();
            sb.Append("شكراً لتعاملك معانا 🌹");
            // When present, the shop name closes the message on its own line. The text has no
            // trailing newline either way.
            if (!string.IsNullOrWhiteSpace(shopName))
            {
                sb.AppendLine();
                sb.Append(shopName.Trim());
            }

            return sb.ToString();
        }

        /// <summary>
        /// بيبنى opId لحملة واحدة لعميل واحد.
        /// الشكل: "&lt;fnv1a64-16hex-campaign&gt;-&lt;customer hex&gt;"، بطول بين 8 و 64.
        /// </summary>
        public static string BuildBulkOpId(string campaignId, int customerId)
        {
            // A null campaign id is hashed as "". The hash depends only on the UTF-8 bytes, so the
            // same campaign gives the same 16-character prefix in every process.
            string campHash = Fnv1a64Hex(campaignId ?? "");

            // The customer id becomes lowercase hex with no padding, so 255 becomes "ff" and the
            // id becomes 16 hash characters + "-ff", 19 in total.
            string custHex = customerId.ToString("x", CultureInfo.InvariantCulture);
            if (customerId < 0) custHex = custHex.Replace("-", "f");

            string opId = campHash + "-" + custHex;

            if (opId.Length > OP_ID_MAX)
            {
                opId = opId.Substring(0, OP_ID_MAX);
            }

            while (opId.Length < OP_ID_MIN)
            {
                opId += "0";
            }

            return opId;
        }

        /// <summary>
        /// بيفحص لو الـ opId: طوله بين 8 و 64 وكل حروفه hex أو "-".
        /// </summary>
        public static bool IsValidOpId(string opId)
        {
            // Null, empty, or out-of-range lengths are rejected before any character is examined.
            if (string.IsNullOrEmpty(opId)) return false;
            if (opId.Length < OP_ID_MIN || opId.Length > OP_ID_MAX) return false;
            foreach (var ch in opId)
            {
                // Only hex digits of either case and "-" are allowed, which matches OP_ID_PATTERN.
                bool isAlnum = (ch >= 'a' && ch <= 'f') ||
                              (ch >= 'A' && ch <= 'F') ||
                              (ch >= '0' && ch <= '9');
                if (!isAlnum && ch != '-') return false;
            }
            return true;
        }

        /// <summary>Keep only A-Z, a-z, 0-9, ".", "_", "-" - cap at maxLen</summary>
        private static string Sanitize(string s, int maxLen)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder();
            foreach (char ch in s)
            {
                if ((ch >= 'A' && ch <= 'Z') ||
                    (ch >= 'a' && ch <= 'z') ||
                    (ch >= '0' && ch <= '9') ||
                    ch == '.' || ch == '_' || ch == '-') sb.Append(ch);
                if (sb.Length >= maxLen) break;
            }
            return sb.ToString();
        }

        /// <summary>FNV-1a 64-bit hash — 16 hex chars</summary>
        private static string Fnv1a64Hex(string s)
        {
            // This is the standard 64-bit FNV-1a offset basis. Each byte is XORed in before
            // multiplying by the FNV prime, and the ulong product wraps modulo 2^64.
            ulong hash = 14695981039346656037UL;
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s ?? "");
            foreach (byte b in bytes)
            {
                hash ^= b;
                hash *= 1099511628211UL;
            }
            // "x16" always gives exactly 16 lowercase hex digits, keeping leading zeros, so the
            // prefix length is fixed.
            return hash.ToString("x16", CultureInfo.InvariantCulture);
        }
    }
}
