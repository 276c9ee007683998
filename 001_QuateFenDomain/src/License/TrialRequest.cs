using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace QuateFen.Domain.License
{
    /// <summary>
    /// The «free trial / apply for activation» form — one model that both the
    /// mobile and the desktop client use.
    /// </summary>
    /// <remarks>
    /// <para>Nothing here touches the network, the file system or storage — each
    /// platform keeps its own UI, queue and credential store.</para>
    /// </remarks>
    public sealed class TrialForm
    {
        public string ShopName { get; set; } = "";
        public string OwnerName { get; set; } = "";
        public string BusinessType { get; set; } = "";
        public string Phone { get; set; } = "";
        public string WhatsApp { get; set; } = "";
        public string City { get; set; } = "";
        public string Notes { get; set; } = "";
    }

    /// <summary>
    /// The activation endpoint's answer. <c>approved</c> + a non-blank serial is the
    /// only state a client may activate from: a <c>pending</c> reply and a blank
    /// serial must leave the credential untouched.
    /// </summary>
    public sealed class TrialReply
    {
        /// <summary>"approved" → the issued serial; "pending" → already registered, awaiting review; "error" → rejected.</summary>
        public string Status { get; set; } = "error";
        public string? Serial { get; set; }                // non-blank only when present in the reply
        public string Message { get; set; } = "";
        public string? ErrorCode { get; set; }

        /// <summary>
        /// Both conditions are required: an "approved" status with a blank serial is not
        /// activatable, so a client must not overwrite its credential from it.
        /// </summary>
        public bool IsApproved => Status == "approved" && !string.IsNullOrWhiteSpace(Serial);
        public bool IsPending => Status == "pending";
    }

    /// <summary>
    /// Shared policy for the trial activation request. Side-effect-free; the
    /// caller supplies the device identity and the transport.
    /// </summary>
    public static class TrialRequestPolicy
    {
        /// <summary>
        /// Form revision sent with every request.
        /// </summary>
        public const int FormVersion = 2;

        /// <summary>
        /// Normalize a phone number: Arabic-Indic (U+0660) and extended Arabic-Indic
        /// (U+06F0) numerals fold to ASCII digits, and whitespace, separators and
        /// invisible marks are dropped, so «0100‑0000‑000», «٠١٠٠٠٠٠٠٠٠٠» and
        /// «0100000000» end up as one number.
        /// </summary>
        public static string NormalizePhone(string? raw)
        {
            // Null and empty both give "", which IsPhone then rejects, so a missing number fails
            // Validate rather than throwing.
            if (string.IsNullOrEmpty(raw)) return "";
            var sb = new StringBuilder(raw.Length);
            foreach (var c in raw)
            {
                // Invisible marks not treated as whitespace:
                //   U+200B/200C/200D ZWSP/ZWNJ/ZWJ, FEFF BOM, 200E/200F LRM/RLM,
                //   202A-202E bidi, 2066-2069 isolate.
                int ci = c;
                // A leading '+' is not in this set and survives, so "+20 100 000 0000" normalizes
                // to "+201000000000" and still passes IsPhone.
                if (char.IsWhiteSpace(c) || c == '-' || c == '(' || c == ')'
                    || ci == 0x200B || ci == 0x200C || ci == 0x200D
                    || ci == 0xFEFF
                    || ci == 0x200E || ci == 0x200F
                    || (ci >= 0x202A && ci <= 0x202E)
                    || (ci >= 0x2066 && ci <= 0x2069))
                {
                    continue;
                }
                // Each script's zero code point maps to '0' by offset: U+0663 gives '3' and U+06F7
                // gives '7'. Any other non-ASCII character is kept and will fail IsPhone.
                if      (ci >= 0x0660 && ci <= 0x0669) sb.Append((char)('0' + (ci - 0x0660)));   // ARABIC-INDIC
                else if (ci >= 0x06F0 && ci <= 0x06F9) sb.Append((char)('0' + (ci - 0x06F0)));   // EXTENDED ARABIC-INDIC
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only a plausible phone goes upstream: an optional leading <c>+</c> and
        /// 8 to 15 digits.
        /// </summary>
        public static bool IsPhone(string? normalized) => PhoneRx.IsMatch(normalized ?? "");
        /// <summary>
        /// This runs on normalized input only. With 8 to 15 digits, "+201000000000" (12 digits)
        /// passes and "1234567" (7 digits) fails.
        /// </summary>
        private static readonly Regex PhoneRx = new(@"^\+?[0-9]{8,15}$", RegexOptions.CultureInvariant);

        /// <summary>
        /// The one mandatory set, applied identically by both clients.
        /// Returns the user-facing reason, or null when the form may be sent.
        /// </summary>
        public static string? Validate(TrialForm? f)
        {
            if (f is null) return "اكتب بياناتك الأول.";
            var miss = new System.Collections.Generic.List<string>();
            if (string.IsNullOrWhiteSpace(f.ShopName))    miss.Add("اسم المحل");
            if (string.IsNullOrWhiteSpace(f.BusinessType)) miss.Add("نوع النشاط");
            // Validate normalizes before it checks, exactly as Body does before it sends, so a
            // number that passes here is the same string that goes upstream.
            if (!IsPhone(NormalizePhone(f.Phone)))         miss.Add("رقم الهاتف (أرقام بس)");
            if (!IsPhone(NormalizePhone(f.WhatsApp)))      miss.Add("رقم الواتس (أرقام بس)");
            return miss.Count == 0 ? null : "محتاجين البيانات كاملة: " + string.Join(" · ", miss) + ".";
        }

        /// <summary>
        /// The JSON body both clients post, with every text field trimmed and both
        /// phone numbers normalized.
        /// </summary>
        public static object Body(TrialForm f, string deviceFp, string deviceType, string appVersion,
                                  string deviceModel = "", string osVersion = "") => new Dictionary<string, object>
        {
            ["formVersion"]  = FormVersion,
            ["shopName"]     = (f.ShopName ?? "").Trim(),
            ["ownerName"]    = (f.OwnerName ?? "").Trim(),
            ["businessType"] = (f.BusinessType ?? "").Trim(),
            ["phone"]        = NormalizePhone(f.Phone),
            ["whatsapp"]     = NormalizePhone(f.WhatsApp),
            ["city"]         = (f.City ?? "").Trim(),
            ["notes"]        = (f.Notes ?? "").Trim(),
            ["deviceFp"]     = deviceFp ?? "",
            ["deviceType"]   = deviceType == "desktop" ? "desktop" : "mobile",
            ["deviceModel"]  = deviceModel ?? "",
            ["osVersion"]    = osVersion ?? "",
            ["appVersion"]   = appVersion ?? "",
        };

        /// <summary>
        /// Parse the reply. <c>serial</c> survives only when it is a non-blank string;
        /// an <c>error</c> field forces the error status, and a malformed body yields
        /// an error reply.
        /// </summary>
        public static TrialReply ParseReply(string json)
        {
            try
            {
                // A null body parses as "", which throws; the catch below then turns it into an
                // error reply, as it does for any malformed or non-object JSON.
                var o = JObject.Parse(json ?? "");
                // A missing or whitespace-only serial becomes "" here and then null in the reply,
                // so IsApproved never sees a blank serial.
                var serial = ((string?)o["serial"] ?? "").Trim();
                var err = (string?)o["error"];
                return new TrialReply
                {
                    Status   = err != null ? "error" : ((string?)o["status"] ?? "error"),
                    Serial   = serial.Length == 0 ? null : serial,
                    Message  = (string?)o["message"] ?? "",
                    ErrorCode = err,
                };
            }
            catch { return new TrialReply { Status = "error", Message = "رد غير مفهوم من الخادم." }; }
        }

        /// <summary>
        /// Desktop deviceFp: "desk-" followed by the first 16 bytes (hex) of the
        /// sha256 of the strong device fingerprint.
        /// </summary>
        public static string DesktopDeviceFp(string strongFingerprint)
        {
            using var sha = SHA256.Create();
            // The "matrix-trial|" prefix is part of the hashed input; changing it changes every
            // desktop deviceFp that was already issued.
            var d = sha.ComputeHash(Encoding.UTF8.GetBytes("matrix-trial|" + strongFingerprint));
            var sb = new StringBuilder("desk-");
            // 16 bytes give 32 lowercase hex characters, so the result is always 37 characters
            // counting "desk-".
            for (int i = 0; i < 16; i++) sb.Append(d[i].ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// The business-type vocabulary both clients offer.
        /// </summary>
        public static readonly string[] BusinessTypes = new[]
        {
            "سوبر ماركت / بقالة", "ملابس وأحذية", "صيدلية", "موبايلات وإكسسوارات",
            "أدوات منزلية", "كهرباء وأدوات صحية", "مواد بناء وحدايد", "قطع غيار",
            "مطعم / كافيه", "مكتبة وأدوات مكتبية", "عطارة", "مستحضرات تجميل",
            "جملة وتوزيع", "أخرى",
        };
    }
}
