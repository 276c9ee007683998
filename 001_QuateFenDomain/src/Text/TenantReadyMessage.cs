using System;
using System.Text;

namespace QuateFen.Domain.Text
{
    /// <summary>
    /// رسالة جاهزة للعميل بعد تهيئة حسابه — في مكان واحد عشان كل اللي بيبعتها
    /// (زي لينك wa.me) يستخدم نفس النص.
    /// </summary>
    public static class TenantReadyMessage
    {
        /// <summary>
        /// بناء نص الرسالة بالعربي. <paramref name="includePassword"/> يحدد لو كلمة السر
        /// تتكتب في الرسالة؛ لو false (أو كلمة السر فاضية) بيتكتب إنها موجودة عند صاحب المحل.
        /// </summary>
        public static string Build(
            string customerName,
            string serial,
            string adminUser,
            string adminPassword,
            bool includePassword,
            string appDownloadUrl)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(customerName))
            {
                sb.AppendLine("أهلاً " + customerName.Trim() + " 👋");
            }

            sb.AppendLine("تم تهيئة بيانات حسابك على نظام ماتريكس ✅");
            sb.AppendLine("تقدر تسجّل دخولك من التطبيق دلوقتي.");
            sb.AppendLine();

            if (!string.IsNullOrWhiteSpace(serial))
            {
                sb.AppendLine("كود العميل: " + serial.Trim());
            }

            if (!string.IsNullOrWhiteSpace(adminUser))
            {
                sb.AppendLine("اسم المستخدم (مدير): " + adminUser.Trim());
            }

            // When the password is blank, the "with the shop owner" line is written even if
            // includePassword is true.
            if (includePassword && !string.IsNullOrWhiteSpace(adminPassword))
            {
                sb.AppendLine("كلمة السر: " + adminPassword.Trim());
            }
            else
            {
                sb.AppendLine("كلمة السر: موجودة عند صاحب المحل.");
            }

            if (!string.IsNullOrWhiteSpace(appDownloadUrl))
            {
                sb.AppendLine();
                sb.AppendLine("تحميل التطبيق: " + appDownloadUrl.Trim());
            }

            sb.AppendLine();
            sb.Append("شركة سوليك للبرمجيات");
            return sb.ToString();
        }

        /// <summary>
        /// لينك wa.me/{msisdn}?text={urlEncoded}؛ لو الرقم مش صالح بيرجع null.
        /// </summary>
        public static string WaMeLink(string phoneOrWhatsapp, string message)
        {
            var normalized = NormalizeEgyptianMsisdn(phoneOrWhatsapp);
            if (normalized == null) return null;
            // The whole message is percent-encoded, including Arabic text and line breaks.
            var encoded = System.Uri.EscapeDataString(message ?? string.Empty);
            return "https://wa.me/" + normalized + "?text=" + encoded;
        }

        /// <summary>
        /// تحويل الرقم لصيغة دولية من غير '+' عشان wa.me يفهمه: الأرقام العربية بتتحول
        /// لأرقام لاتينية، الرقم المحلي (11 رقم يبدأ بـ0 أو 10 أرقام يبدأ بـ1) بياخد
        /// مقدمة 20، و"0020" بتتحول لـ"20". أي رقم من 8 لـ15 رقم بيرجع زي ما هو، وغير كده null.
        /// </summary>
        public static string NormalizeEgyptianMsisdn(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            var digits = new StringBuilder();
            foreach (var c in raw)
            {
                if (c >= '0' && c <= '9') digits.Append(c);
                else if (c >= '٠' && c <= '٩') digits.Append((char)('0' + (c - '٠')));
            }
            var d = digits.ToString();
            if (d.Length == 0) return null;
            // "0020" plus 10 digits becomes "20" plus 10 digits, which the length-12 rule then
            // accepts.
            if (d.StartsWith("0020", StringComparison.Ordinal)) d = d.Substring(2);
            // For example, 01012345678 becomes 201012345678.
            if (d.Length == 11 && d[0] == '0') return "20" + d.Substring(1);
            if (d.Length == 12 && d.StartsWith("20", StringComparison.Ordinal)) return d;
            if (d.Length == 10 && d[0] == '1') return "20" + d;
            // Numbers of other lengths from 8 to 15 digits are returned with no country prefix
            // added.
            if (d.Length >= 8 && d.Length <= 15) return d;
            return null;
        }
    }
}
