using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuateFen.Domain.License
{
    /// <summary>
    /// One branch in the branch-picker list returned by the server for a
    /// serial. Pure data — the network call and the native picker live in
    /// the platforms.
    /// </summary>
    public sealed class BranchPickerItem
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string SerialMasked { get; set; } = "";
        public string LicenceStatus { get; set; } = "";
        public string Binding { get; set; } = "";      // free | bound_this | bound_other
        public string BoundMachine { get; set; } = "";
        /// <summary>
        /// Marks the row matching the serial the operator typed; used to pick the default and to
        /// skip the chooser on PC.
        /// </summary>
        public bool Typed { get; set; }                // the serial the operator typed
    }

    public sealed class BranchPickerList
    {
        public string Group { get; set; } = "";
        public string DisplayName { get; set; } = "";
        /// <summary>
        /// Read-only list, so parsing fills it in place.
        /// </summary>
        public List<BranchPickerItem> Items { get; } = new List<BranchPickerItem>();
    }

    public sealed class BranchPickerClaim
    {
        /// <summary>The claimed branch's own serial, or null when the server returned an
        /// empty one — callers fall back to the previously typed serial.</summary>
        public string Serial { get; set; }
        public string Name { get; set; }
    }

    public static class BranchPickerPolicy
    {
        /// <summary>Body for the branch-list request: normalized serial + device id.</summary>
        public static object ListBody(string typedSerial, string deviceId)
        {
            // Serial is normalized here too, so the server sees the same form used for slot ids.
            return new Dictionary<string, object>
            {
                ["serial"] = ActivationFlowPolicy.NormalizeSerial(typedSerial),
                ["deviceId"] = deviceId ?? "",
            };
        }

        /// <summary>Body for the branch-claim request: normalized serial, branch id and device id.</summary>
        public static object ClaimBody(string typedSerial, string branchId, string deviceId)
        {
            return new Dictionary<string, object>
            {
                ["serial"] = ActivationFlowPolicy.NormalizeSerial(typedSerial),
                ["branchId"] = branchId ?? "",
                ["deviceId"] = deviceId ?? "",
            };
        }

        /// <summary>Same bodies, with "deviceV2" added when one is given.</summary>
        public static object ListBody(string typedSerial, string deviceId, string deviceV2)
        {
            return WithV2(ListBody(typedSerial, deviceId), deviceV2);
        }

        public static object ClaimBody(string typedSerial, string branchId, string deviceId, string deviceV2)
        {
            return WithV2(ClaimBody(typedSerial, branchId, deviceId), deviceV2);
        }

        private static object WithV2(object body, string deviceV2)
        {
            // The cast holds only because both body builders return a Dictionary.
            var map = (Dictionary<string, object>)body;
            // A blank deviceV2 is left out entirely rather than sent as an empty string.
            if (!string.IsNullOrWhiteSpace(deviceV2))
                map["deviceV2"] = deviceV2;
            return map;
        }

        /// <summary>
        /// Show the chooser only when there is a real choice: a group of two or
        /// more. On the PC it is skipped when the typed branch is already bound
        /// to this device and can be picked.
        /// </summary>
        public static bool ShouldAsk(BranchPickerList list, BranchPickerPlatform p)
        {
            // A single-branch or missing list never shows the chooser.
            if (list == null || list.Items.Count < 2) return false;
            if (p == BranchPickerPlatform.Pc)
                foreach (var i in list.Items)
                    if (i.Typed && BoundThis(i) && CanPick(i, p)) return false;
            return true;
        }

        /// <summary>
        /// The row to pre-select: on the PC a pickable row bound to this device;
        /// otherwise the typed pickable row, then the first pickable row. null
        /// when everything is blocked.
        /// </summary>
        public static BranchPickerItem DefaultChoice(BranchPickerList list, BranchPickerPlatform p)
        {
            if (list == null) return null;
            // On PC a pickable row bound to this device beats the typed row.
            if (p == BranchPickerPlatform.Pc)
                foreach (var i in list.Items)
                    if (BoundThis(i) && CanPick(i, p)) return i;
            foreach (var i in list.Items)
                if (i.Typed && CanPick(i, p)) return i;
            foreach (var i in list.Items)
                if (CanPick(i, p)) return i;
            return null;
        }

        /// <summary>Parses the branch-list payload. Malformed JSON ⇒ empty list.</summary>
        public static BranchPickerList ParseList(string json)
        {
            var list = new BranchPickerList();
            JObject root;
            // Null input parses as "", which throws and yields the empty list.
            try { root = JObject.Parse(json ?? ""); }
            catch { return list; }
            list.Group = (string)root["group"] ?? "";
            list.DisplayName = (string)root["displayName"] ?? "";
            // A missing or non-array "items" leaves the list empty but keeps group and name.
            if (root["items"] is JArray arr)
                foreach (var t in arr)
                {
                    // Non-object entries in the array are skipped rather than failing the whole
                    // parse.
                    if (!(t is JObject o)) continue;
                    list.Items.Add(new BranchPickerItem
                    {
                        Id = (string)o["id"] ?? "",
                        Name = (string)o["name"] ?? "",
                        SerialMasked = (string)o["serialMasked"] ?? "",
                        LicenceStatus = (string)o["licenceStatus"] ?? "",
                        Binding = (string)o["binding"] ?? "",
                        BoundMachine = (string)o["boundMachine"] ?? "",
                        Typed = o["typed"] is JValue jv && jv.Type == JTokenType.Boolean && (bool)jv,
                    });
                }
            return list;
        }

        /// <summary>Parses the claim payload; an empty serial becomes null so the
        /// caller's previously typed serial wins. Malformed JSON ⇒ empty claim.</summary>
        public static BranchPickerClaim ParseClaim(string json)
        {
            try
            {
                var root = JObject.Parse(json ?? "");
                // Trimmed so a whitespace-only serial also becomes null.
                var serial = ((string)root["serial"] ?? "").Trim();
                return new BranchPickerClaim
                {
                    Serial = serial.Length == 0 ? null : serial,
                    Name = (string)root["name"] ?? "",
                };
            }
            catch { return new BranchPickerClaim(); }
        }

        static bool Banned(BranchPickerItem i) =>
            string.Equals(i.LicenceStatus, "banned", StringComparison.OrdinalIgnoreCase);

        static bool Expired(BranchPickerItem i) =>
            string.Equals(i.LicenceStatus, "expired", StringComparison.OrdinalIgnoreCase);

        static bool BoundOther(BranchPickerItem i) =>
            string.Equals(i.Binding, "bound_other", StringComparison.OrdinalIgnoreCase);

        static bool BoundThis(BranchPickerItem i) =>
            string.Equals(i.Binding, "bound_this", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A row can be picked when WhyNot has no objection: not banned, not
        /// expired and, on the PC, not bound to another device.
        /// </summary>
        public static bool CanPick(BranchPickerItem i, BranchPickerPlatform p) =>
            i != null && WhyNot(i, p) == null;

        /// <summary>
        /// Order matters: banned is reported before expired, and binding is checked last and only
        /// on PC.
        /// </summary>
        public static string WhyNot(BranchPickerItem i, BranchPickerPlatform p)
        {
            if (i == null) return "اختار فرع من القايمة.";
            if (Banned(i))
                return "ترخيص «" + i.Name + "» موقوف — كلّم راميكو.";
            if (Expired(i))
                return "ترخيص «" + i.Name + "» منتهي — كلّم راميكو للتجديد.";
            // On mobile a branch bound to another device can still be picked.
            if (p == BranchPickerPlatform.Pc && BoundOther(i))
                return "«" + i.Name + "» شغّال على كمبيوتر تاني" +
                       (string.IsNullOrEmpty(i.BoundMachine) ? "" : " (" + i.BoundMachine + ")") +
                       ".\nلو الكمبيوتر ده بديله، كلّم راميكو تفك ربط القديم — بياناته مش هتتمسح.";
            return null;
        }

        public static string Label(BranchPickerItem i, BranchPickerPlatform p)
        {
            if (i == null) return "";
            if (Banned(i)) return i.Name + " — موقوف";
            if (Expired(i)) return i.Name + " — منتهي";
            // Mobile labels show no binding state, matching WhyNot ignoring binding there.
            if (p == BranchPickerPlatform.Mobile) return i.Name;
            if (BoundThis(i)) return i.Name + " — مربوط بالجهاز ده";
            if (BoundOther(i))
                return i.Name + " — مربوط بجهاز تاني" +
                       (string.IsNullOrEmpty(i.BoundMachine) ? "" : " (" + i.BoundMachine + ")");
            return i.Name + " — متاح";
        }

        /// <summary>Server error_code → Arabic text; an empty code means the server
        /// could not be reached.</summary>
        public static string ErrorMessage(string errorCode)
        {
            // The code is trimmed before matching but the raw code is shown in the default text.
            switch ((errorCode ?? "").Trim())
            {
                case "rate_limited":
                    return "محاولات كتير ورا بعض — استنى ساعة وجرّب تاني، أو كلّم راميكو.";
                case "branch_suspended":
                    return "ترخيص الفرع ده موقوف — كلّم راميكو.";
                case "branch_expired":
                    return "ترخيص الفرع ده منتهي — كلّم راميكو للتجديد.";
                case "branch_bound_elsewhere":
                    return "الفرع ده شغّال على جهاز تاني — كلّم راميكو لو الجهاز ده بديله.";
                case "not_found":
                    return "الفرع ده مش موجود في فروعك — جرّب التفعيل تاني.";
                case "bad_request":
                    return "اكتب السيريال الأول.";
                // Whitespace-only codes also land here after trimming.
                case "": return "تعذّر الوصول إلى الخادم — اتأكد من الإنترنت وجرّب تاني.";
                default:
                    return "الخادم رفض الطلب (" + errorCode + ") — كلّم راميكو.";
            }
        }
    }
}
