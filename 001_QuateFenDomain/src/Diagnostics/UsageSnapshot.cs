using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuateFen.Domain.Diagnostics
{
    /// <summary>
    /// Plain inputs gathered by the host (WPF probes / SQLite counts). Domain
    /// stays WPF-free and DB-free: null means "unknown" and is omitted from the
    /// snapshot (a failed probe never sends a misleading 0 / fake offline).
    /// </summary>
    public sealed class UsageInput
    {
        public string Theme { get; set; }
        public string Lang { get; set; }
        public string PrintFormat { get; set; }
        public string Template { get; set; }
        public string OsVersion { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public double? RamGb { get; set; }
        public double? DiskFreeGb { get; set; }
        public double? DbSizeMb { get; set; }
        public string Screen { get; set; }
        public int? PrintersCount { get; set; }
        public string DefaultPrinterKind { get; set; }

        public int? Items { get; set; }
        public int? Customers { get; set; }
        public int? Suppliers { get; set; }
        public int? Users { get; set; }
        public int? Stores { get; set; }
        public int? Branches { get; set; }
        public int? WaSends30d { get; set; }
        public int[] BillsMonth { get; set; }
        public int[] PurchasesMonth { get; set; }
        public bool? MobileLinked { get; set; }

        /// <summary>Accumulated counts keyed by short screen type name.</summary>
        public Dictionary<string, int> Screens { get; set; } = new Dictionary<string, int>();
    }

    /// <summary>
    /// Pure snapshot shaping (stage 167, Domain-homed deterministic logic).
    /// The host gathers plain inputs and sends; this builder only shapes the
    /// one safe JSON payload. Every string is ASCII-sanitised + length-capped
    /// and every number is range-clamped / rounded, so a raw path, WMI username,
    /// computer name, printer name or notification text can never ride an
    /// envelope. Deliberately omitted: any customer/supplier/company NAME,
    /// phone or address.
    /// </summary>
    public static class UsageSnapshotBuilder
    {
        public const int MaxScreens = 60;
        public const int MaxBytes = 8 * 1024;

        // Bounded sanity ceilings for the gathered positives (real desktop data,
        // far above any plausible install). Anything above is Unknown, not 0.
        const int IntMax = 10_000_000;
        /// <summary>
        /// Requires at least one printable ASCII character, so any non-ASCII text drops the whole
        /// field rather than being stripped.
        /// </summary>
        static readonly Regex Ascii = new Regex(@"^[\x20-\x7E]+$");
        static readonly Regex PrintFmt = new Regex(@"^[A-Za-z0-9]{1,12}$");
        static readonly Regex TemplateRx = new Regex(@"^[A-Za-z0-9_.\-]{1,30}$");
        static readonly Regex ScreenRx = new Regex(@"^\d{3,5}x\d{3,5}$");
        static readonly Regex KeyRx = new Regex(@"^[a-z0-9_]{3,40}$");

        /// <summary>"Ui.Views.OrdersPage" → "orderspage". Null when not a safe key.</summary>
        public static string ScreenKey(string typeName)
        {
            if (string.IsNullOrWhiteSpace(typeName)) return null;
            string s = typeName.Trim();
            int dot = s.LastIndexOf('.');
            // Only the part after the last dot is kept, so namespaces never reach the key.
            if (dot >= 0) s = s.Substring(dot + 1);
            var sb = new StringBuilder();
            foreach (char ch in s.ToLowerInvariant())
            {
                if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_') sb.Append(ch);
            }
            // The key is cut to 40 characters before validation; fewer than 3 kept characters
            // yields null.
            string key = sb.Length > 40 ? sb.ToString(0, 40) : sb.ToString();
            return KeyRx.IsMatch(key) ? key : null;
        }

        /// <summary>
        /// Serialised snapshot JSON; null when nothing known/positive (no heartbeat,
        /// no blank usage columns). ≤ 8 KB by construction (hard cap with a safe
        /// trim of the optional screens map if a caller ever exceeds it).
        /// </summary>
        public static string Build(UsageInput u)
        {
            if (u == null) return null;
            var doc = new JObject();

            // --- ui ---
            var ui = new JObject();
            if (u.Theme == "light" || u.Theme == "dark") ui["theme"] = u.Theme;
            if (u.Lang == "ar" || u.Lang == "en") ui["lang"] = u.Lang;
            if (u.PrintFormat != null && PrintFmt.IsMatch(u.PrintFormat)) ui["printFormat"] = u.PrintFormat;
            if (u.Template != null && TemplateRx.IsMatch(u.Template)) ui["template"] = u.Template;
            if (ui.Count > 0) doc["ui"] = ui;

            var screens = new JObject();
            if (u.Screens != null)
            {
                // Only well-formed short keys, counts capped, ordered deterministically.
                var safe = new Dictionary<string, int>();
                foreach (var kv in u.Screens)
                {
                    string key = ScreenKey(kv.Key);
                    // Counts above 1,000,000 are skipped entirely rather than clamped.
                    if (key == null || kv.Value < 0 || kv.Value > 1_000_000) continue;
                    safe.TryGetValue(key, out int acc);
                    // Different type names can reduce to the same key; their counts add up, capped
                    // at 1,000,000.
                    safe[key] = Math.Min(1_000_000, acc + kv.Value);
                }
                foreach (var kv in safe
                         .OrderByDescending(x => x.Value).ThenBy(x => x.Key, StringComparer.Ordinal)
                         .Take(MaxScreens))
                {
                    screens[kv.Key] = kv.Value;
                }
            }
            if (screens.Count > 0) doc["screens"] = screens;

            // --- device ---
            var device = new JObject();
            AddAscii(device, "osVersion", u.OsVersion, 60);
            AddAscii(device, "brand", u.Brand, 40);
            AddAscii(device, "model", u.Model, 60);
            AddNum(device, "ramGb", u.RamGb, 4096);
            AddNum(device, "diskFreeGb", u.DiskFreeGb, 100000);
            AddNum(device, "dbSizeMb", u.DbSizeMb, 1000000);
            if (u.Screen != null && ScreenRx.IsMatch(u.Screen)) device["screen"] = u.Screen;
            AddInt(device, "printersCount", u.PrintersCount, 100);
            if (u.DefaultPrinterKind != null &&
                new[] { "thermal", "a4", "pdf", "other", "none" }.Contains(u.DefaultPrinterKind))
                device["defaultPrinterKind"] = u.DefaultPrinterKind;
            if (device.Count > 0) doc["device"] = device;

            // --- business counts ---
            var business = new JObject();
            AddInt(business, "items", u.Items, IntMax);
            AddInt(business, "customers", u.Customers, IntMax);
            AddInt(business, "suppliers", u.Suppliers, IntMax);
            AddInt(business, "users", u.Users, IntMax);
            AddInt(business, "stores", u.Stores, IntMax);
            AddInt(business, "branches", u.Branches, IntMax);
            AddInt(business, "waSends30d", u.WaSends30d, IntMax);
            AddArr(business, "billsMonth", u.BillsMonth);
            AddArr(business, "purchasesMonth", u.PurchasesMonth);
            if (u.MobileLinked.HasValue) business["mobileLinked"] = u.MobileLinked.Value;
            if (business.Count > 0) doc["business"] = business;

            // With nothing known the snapshot is null rather than an empty object.
            if (doc.Count == 0) return null;
            string json = doc.ToString(Formatting.None);
            while (Encoding.UTF8.GetByteCount(json) > MaxBytes && screens.Count > 0)
            {
                // The lowest-ranked screen is dropped first; other sections are never trimmed, so
                // output is over 8 KB only if those alone exceed it.
                screens.Last.Remove();
                if (screens.Count == 0) doc.Remove("screens");
                json = doc.ToString(Formatting.None);
            }
            return json;
        }

        static void AddAscii(JObject o, string k, string v, int max)
        {
            if (string.IsNullOrWhiteSpace(v)) return;
            string t = v.Trim();
            if (!Ascii.IsMatch(t)) return;
            o[k] = t.Length > max ? t.Substring(0, max) : t;
        }
        static void AddNum(JObject o, string k, double? v, double max)
        {
            if (!v.HasValue || double.IsNaN(v.Value) || v.Value < 0 || v.Value > max) return;
            // Rounded to one decimal after the range check, so 7.96 GB becomes 8.0.
            o[k] = Math.Round(v.Value, 1);
        }
        static void AddInt(JObject o, string k, int? v, int max)
        {
            if (!v.HasValue || v.Value < 0 || v.Value > max) return;
            o[k] = v.Value;
        }
        static void AddArr(JObject o, string k, int[] v)
        {
            if (v == null || v.Length == 0) return;
            int[] three = v.Take(3).ToArray();
            // Only the first three values are checked and sent; one out-of-range value drops the
            // whole array.
            if (three.Any(x => x < 0 || x > IntMax)) return;
            o[k] = new JArray(three);
        }
    }

    /// <summary>
    /// Usage-snapshot decision helpers kept in Domain so the frequency/disable/null
    /// rules stay Linux-testable.
    /// </summary>
    public static class UsageSnapshotPolicy
    {
        /// <summary>Once per day, plus whenever the last attempt is older than that.</summary>
        public static readonly TimeSpan Interval = TimeSpan.FromHours(24);

        /// <summary>A future-dated last attempt (clock/zone switch) always re-sends.</summary>
        public static bool IsDue(DateTime? lastUtc, DateTime nowUtc)
        {
            if (!lastUtc.HasValue) return true;
            // A last attempt later than now counts as due, so a clock moved backwards cannot block
            // sending.
            if (lastUtc.Value > nowUtc) return true;
            return nowUtc - lastUtc.Value >= Interval;
        }

        /// <summary>Opt-out read (TORVIREL_USAGE_SNAPSHOT): off|0|false|no disables.</summary>
        public static bool IsEnabled(string env)
        {
            if (string.IsNullOrWhiteSpace(env)) return true;
            string v = env.Trim().ToLowerInvariant();
            // Any other value, including typos, leaves snapshots enabled.
            return !(v == "off" || v == "0" || v == "false" || v == "no");
        }
    }
}
