/*
 * Decides whether a serial type marks a banned copy and builds the text for its lock screen.
 * IsBanned first runs the type through Normalize, which trims it and collapses whitespace. It then
 * accepts the Arabic ban word alone, the bilingual form, or that word followed by a space or an
 * opening parenthesis. BuildLockMessage makes the lock text and adds the support phone only when
 * one is given.
 */
using System;
using System.Text;

namespace QuateFen.Domain.License
{
    /// <summary>نسخة "حظر" = نوع السيريال بيقول إن النسخة موقوفة ولازم تتقفل فوراً.
    /// النوع بيتقبل بالعربي لوحده ("حظر") أو بالصيغة الثنائية "حظر (Banned)".</summary>
    public static class LicenseBanPolicy
    {
        public const string TYPE_BANNED_AR = "حظر";
        public const string TYPE_BANNED_BILINGUAL = "حظر (Banned)";

        /// <summary>عنوان شاشة الإغلاق.</summary>
        public const string LOCK_TITLE = "النسخة موقوفة";

        public static bool IsBanned(string serialType)
        {
            if (string.IsNullOrWhiteSpace(serialType)) return false;
            var t = Normalize(serialType);
            if (t.Length == 0) return false;

            // Comparisons are ordinal. For example, "  حظر   (Banned) " normalizes to "حظر
            // (Banned)" and matches, while the word followed directly by another letter does not.
            return t == TYPE_BANNED_AR
                || t == Normalize(TYPE_BANNED_BILINGUAL)
                || t.StartsWith("حظر ", StringComparison.Ordinal)
                || t.StartsWith("حظر(", StringComparison.Ordinal);
        }

        public static string BuildLockMessage(string supportPhone)
        {
            // When the phone is blank, the message ends in a bare period with no colon.
            var phone = string.IsNullOrWhiteSpace(supportPhone) ? "" : supportPhone.Trim();
            return "تم إيقاف هذه النسخة." + Environment.NewLine + Environment.NewLine +
                   "بياناتك محفوظة بالكامل ولم يتم حذف أي شيء." + Environment.NewLine +
                   "للتفعيل مرة أخرى تواصل مع سوليك للبرمجيات" +
                   (phone.Length > 0 ? ": " + phone : "") + ".";
        }

        /// <summary>
        /// Each run of whitespace, including tabs and newlines, becomes a single space. The input
        /// is trimmed first, so the result never starts or ends with a space.
        /// </summary>
        private static string Normalize(string s)
        {
            var trimmed = s.Trim();
            var sb = new StringBuilder(trimmed.Length);
            var prevSpace = false;
            foreach (var ch in trimmed)
            {
                if (char.IsWhiteSpace(ch))
                {
                    if (!prevSpace) sb.Append(' ');
                    prevSpace = true;
                    continue;
                }
                sb.Append(ch);
                prevSpace = false;
            }
            return sb.ToString();
        }
    }
}
