using System;
using System.Security.Cryptography;
using System.Text;

namespace QuateFen.Domain.License
{
    /// <summary>
    /// MAC لكاش اللايسنس على الجهاز. الجهاز يحتفظ بكاش (نوع الاشتراك، تاريخ الانتهاء،
    /// العميل، المنتجات، علامة mobileOnly) للعمل بدون سيرفر.
    /// هذا الـ MAC (HMAC-SHA256) بيمنع تزوير الكاش
    /// للهروب من قفل الصلاحية بتعديل الملف.
    /// </summary>
    public static class LicenseCacheMac
    {
        /// <summary>
        /// The version token is the first canonical field, so v1 and v2 canonicals of the same data
        /// never produce the same string.
        /// </summary>
        public const string FORMAT_VERSION = "v1";   // قديم
        public const string FORMAT_VERSION_V2 = "v2"; // جديد: بيغطي كل الحقول الحساسة

        /// <summary>أقصى عمر للكاش بدون إعادة تحقّق مباشرة.</summary>
        public const int MAX_CACHE_AGE_DAYS = 190;

        /// <summary>
        /// Field separator in both canonicals. Changing it changes every MAC, so every cache
        /// already stored on a device would stop verifying.
        /// </summary>
        private const char FIELD_SEP = (char)31; // Unit Separator — نادر جداً في نصوص الكاش

        /// <summary>الـ canonical القديم (v1) — بيغطي نوع الاشتراك وتاريخ الانتهاء وmobileOnly والعميل وcheckedAtUtc والمنتجات بس.
        /// نوع السيريال وحالة الجهاز والثقة وعقد التوقيع مش داخلين فيه؛ الـ v2 تحت بيغطيهم.</summary>
        public static string BuildCanonical(string type, long endTicks, bool mobileOnly, string customer, long checkedTicks, string modulesJson)
        {
            // Field order and text form are part of the MAC contract. Ticks use the invariant
            // culture so the same value gives the same digits on any device locale.
            var sb = new StringBuilder(160);
            sb.Append(FORMAT_VERSION).Append(FIELD_SEP);
            sb.Append(type ?? string.Empty).Append(FIELD_SEP);
            sb.Append(endTicks.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(FIELD_SEP);
            sb.Append(mobileOnly ? "1" : "0").Append(FIELD_SEP);
            sb.Append(customer ?? string.Empty).Append(FIELD_SEP);
            sb.Append(checkedTicks.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(FIELD_SEP);
            sb.Append(modulesJson ?? string.Empty);
            return sb.ToString();
        }

        public static string Compute(byte[] key, string type, long endTicks, bool mobileOnly, string customer, long checkedTicks, string modulesJson)
        {
            // A null or empty key yields null; the verify methods treat null as "cannot compute"
            // and return true.
            if (key == null || key.Length == 0) return null;
            using (var hmac = new HMACSHA256(key))
            {
                var data = Encoding.UTF8.GetBytes(BuildCanonical(type, endTicks, mobileOnly, customer, checkedTicks, modulesJson));
                return Convert.ToBase64String(hmac.ComputeHash(data));
            }
        }

        /// <summary>true لو الـ MAC مطابق أو لو مفتاح التطبيق مش متاح (ما بنقدرش نحسبه).</summary>
        public static bool Verify(byte[] key, string type, long endTicks, bool mobileOnly, string customer, long checkedTicks, string modulesJson, string storedMac)
        {
            // An empty stored MAC is accepted, and so is any MAC when no key is available, because
            // Compute then returns null.
            if (string.IsNullOrWhiteSpace(storedMac)) return true; // كاش قديم من غير MAC — نسامحه
            var expected = Compute(key, type, endTicks, mobileOnly, customer, checkedTicks, modulesJson);
            if (expected == null) return true;
            return FixedTimeEquals(expected, storedMac);
        }

        // ===========================================================
        // الـ canonical الجديد (v2)
        // ===========================================================

        /// <summary>بصمة كاملة (v2) — نفس BuildCanonical القديمة
        /// بس مع إضافة الحقول اللي كانت ناقصة.</summary>
        public static string BuildCanonicalV2(string type, long endTicks, bool mobileOnly,
            string customer, long checkedTicks, string modulesJson,
            string serialType, string deviceStatus, int trust, string sigContract)
        {
            // Repeats the seven v1 fields in the same order, then appends serial type, device
            // status, trust and signature contract. A change to any of these fields changes the
            // MAC.
            var sb = new StringBuilder(220);
            sb.Append(FORMAT_VERSION_V2).Append(FIELD_SEP);
            sb.Append(type ?? string.Empty).Append(FIELD_SEP);
            sb.Append(endTicks.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(FIELD_SEP);
            sb.Append(mobileOnly ? "1" : "0").Append(FIELD_SEP);
            sb.Append(customer ?? string.Empty).Append(FIELD_SEP);
            sb.Append(checkedTicks.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(FIELD_SEP);
            sb.Append(modulesJson ?? string.Empty).Append(FIELD_SEP);
            // نوع السيريال
            sb.Append(serialType ?? string.Empty).Append(FIELD_SEP);
            // حالة الجهاز (إيقاف/استئناف)
            sb.Append(deviceStatus ?? string.Empty).Append(FIELD_SEP);
            // درجة الثقة في هوية الجهاز
            sb.Append(trust.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(FIELD_SEP);
            // عقد التوقيع المُستلم
            sb.Append(sigContract ?? string.Empty);
            return sb.ToString();
        }

        /// <summary>يحسب MAC بصيغة v2 ويرجّعه بالبادئة "v2:".</summary>
        public static string ComputeV2(byte[] key, string type, long endTicks, bool mobileOnly,
            string customer, long checkedTicks, string modulesJson,
            string serialType, string deviceStatus, int trust, string sigContract)
        {
            if (key == null || key.Length == 0) return null;
            using (var hmac = new HMACSHA256(key))
            {
                var data = Encoding.UTF8.GetBytes(BuildCanonicalV2(type, endTicks, mobileOnly,
                    customer, checkedTicks, modulesJson, serialType, deviceStatus, trust, sigContract));
                var mac = Convert.ToBase64String(hmac.ComputeHash(data));
                // VerifyAny looks for the "v2:" prefix to select the v2 canonical. Bare v1 values
                // are plain Base64, whose alphabet never contains ':'.
                return "v2:" + mac;
            }
        }

        /// <summary>يقارن MAC كاش (v1 أو v2) بدون timing leak.</summary>
        public static bool VerifyAny(byte[] key, string type, long endTicks, bool mobileOnly,
            string customer, long checkedTicks, string modulesJson,
            string serialType, string deviceStatus, int trust, string sigContract,
            string storedMac)
        {
            // Blank means accept, a "v2:" prefix means the v2 check, and anything else falls back
            // to v1 Verify.
            if (string.IsNullOrWhiteSpace(storedMac)) return true;
            if (storedMac.StartsWith("v2:", StringComparison.Ordinal))
            {
                var expected = ComputeV2(key, type, endTicks, mobileOnly, customer,
                    checkedTicks, modulesJson, serialType, deviceStatus, trust, sigContract);
                if (expected == null) return true;
                // The expected value already carries "v2:", so the whole stored string is
                // compared, prefix included.
                return FixedTimeEquals(expected, storedMac);
            }
            // v1 قديم
            return Verify(key, type, endTicks, mobileOnly, customer, checkedTicks, modulesJson, storedMac);
        }

        /// <summary>
        /// ORs the XOR of every byte pair so run time does not depend on where the first difference
        /// is. Unequal lengths return early.
        /// </summary>
        private static bool FixedTimeEquals(string a, string b)
        {
            var ba = Encoding.UTF8.GetBytes(a);
            var bb = Encoding.UTF8.GetBytes(b);
            if (ba.Length != bb.Length) return false;
            int diff = 0;
            for (int i = 0; i < ba.Length; i++) diff |= ba[i] ^ bb[i];
            return diff == 0;
        }

        /// <summary>
        /// Strictly greater than 190 days, so exactly 190.0 days is still valid; a checkedAtUtc
        /// later than nowUtc never expires.
        /// </summary>
        public static bool IsExpired(DateTime checkedAtUtc, DateTime nowUtc)
        {
            return (nowUtc - checkedAtUtc).TotalDays > MAX_CACHE_AGE_DAYS;
        }
    }
}
