using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuateFen.Domain.Diagnostics
{
    /// <summary>
    /// Pure support-bundle policy (stage 162) — the deterministic core of the
    /// Desktop diagnostic uploader, kept dependency-free (no SQLite / no
    /// Newtonsoft / no filesystem) so every selection, cap, escape and trigger
    /// rule is exercised byte-for-byte by the Linux test runner without any
    /// WPF / Windows build. The Desktop worker owns the I/O and the Server owns
    /// receipt + secrecy; this type only DECIDES. Adapted to SQLite
    /// (migrations/*.applied, "YYYY-MM-DD HH:MM:SS.mmm" local timestamps,
    /// runtime/audit-*.jsonl).
    /// </summary>
    public static class DiagLogBundlePolicy
    {
        // ----- caps (mirrors of the server's hard ceilings) -----
        public const int DailyLogDays = 14;           // MAX_RETENTION_DAYS
        public const int AuditDays = 3;               // AUDIT_RETENTION_DAYS
        public const long MaxDailyLogBytes = 2097152;     // MAX_FILE_BYTES 2 MiB
        public const long MaxAuditErrorBytes = 524288;    // MAX_AUDIT_ERROR_BYTES 512 KiB
        public const long MaxSmallFileBytes = 65536;      // MAX_SMALL_FILE_BYTES 64 KiB
        public const long MaxSmallFilesTotalBytes = 262144; // 256 KiB combined client cap
        public const long ServerMaxUploadBytes = 3145728; // TORVIREL_DIAG_UPLOAD_MAX 3 MiB
        public const int MaxNoteChars = 1000;

        /// <summary>"requested" is honoured any time; the automatic cause waits a day.</summary>
        public static readonly TimeSpan AutoUploadMinInterval = TimeSpan.FromHours(24);

        // Allow-list (slash-normalised, relative to the data folder).
        static readonly Regex DailyLogRx = new Regex(@"^logs/\d{4}-\d{2}-\d{2}\.log$", RegexOptions.CultureInvariant);
        static readonly Regex MigrationRx = new Regex(@"^migrations/[A-Za-z0-9_.-]{1,120}\.applied$", RegexOptions.CultureInvariant);
        static readonly Regex AuditRx = new Regex(@"^runtime/audit-\d{8}-\d{2}\.jsonl$", RegexOptions.CultureInvariant);
        // rule id only — the sibling payload .json is deliberately denied.
        static readonly Regex QuarantineRx = new Regex(@"^db:[A-Za-z0-9_.-]{1,80}\.quarantine\.[0-9_-]{1,40}\.json$", RegexOptions.CultureInvariant);

        static string Norm(string rel)
        {
            if (string.IsNullOrWhiteSpace(rel)) return null;
            string n = rel.Trim().Replace('\\', '/');
            // Leading slashes and any ".." segment are refused here, so Classify returns Denied
            // for them.
            if (n.StartsWith("/") || n.Contains("../") || n.Contains("/..") || n == "..") return null;   // traversal
            // A second-character colon marks a drive path such as "C:x"; the "db:" prefix is
            // exempted because quarantine entries use it.
            if (n.Length >= 2 && n[1] == ':' && !n.StartsWith("db:")) return null;                        // drive path
            return n;
        }

        /// <summary>
        /// Classify a candidate relative path. POSIX "/" separators expected
        /// (the caller normalises backslashes). A path that is not explicitly
        /// on the list is <see cref="DiagFileKind.Denied"/>.
        /// </summary>
        public static DiagFileKind Classify(string relativePath)
        {
            // Normalising here lets backslash paths match the slash-based patterns below.
            string n = Norm(relativePath);
            if (n == null) return DiagFileKind.Denied;
            if (DailyLogRx.IsMatch(n)) return DiagFileKind.DailyLog;
            if (n == "db_health.json") return DiagFileKind.DbHealth;
            if (MigrationRx.IsMatch(n)) return DiagFileKind.MigrationMarker;
            if (n == "update-result.txt") return DiagFileKind.UpdateResult;
            if (n == "autoupdate/state.txt") return DiagFileKind.AutoUpdateState;
            // Only error rows of these files are meant to be included, so their size is governed
            // by the audit byte cap rather than whole-file length.
            if (AuditRx.IsMatch(n)) return DiagFileKind.AuditJsonl;   // rows FILTERED, not whole-included
            if (QuarantineRx.IsMatch(n)) return DiagFileKind.QuarantineReason;
            return DiagFileKind.Denied;
        }
        /// <summary>
        /// Anything that matches none of the patterns or exact names is treated as not allowed.
        /// </summary>
        public static bool IsAllowed(string relativePath) => Classify(relativePath) != DiagFileKind.Denied;

        /// <summary>
        /// The daily logs to include: within <see cref="DailyLogDays"/>, newest
        /// first, greedily up to <see cref="MaxDailyLogBytes"/> total (a file
        /// that alone exceeds the cap is included as a TAIL sized to exactly
        /// the cap). Order is (RelativePath desc).
        /// </summary>
        public static IReadOnlyList<DiagFileCandidate> SelectDailyLogs(IEnumerable<DiagFileCandidate> files, DateTime nowUtc)
            => PickDailyLogs(files, nowUtc).Select(p => p.File).ToList();

        /// <summary>
        /// The same greedy plan as <see cref="SelectDailyLogs"/> but carrying the
        /// EFFECTIVE include length per file (stage 162 hardening). The first
        /// file to cross the 2 MiB FILE_CAP is included as a TAIL whose length is
        /// the exact remaining budget — so the PLANNED bundle size is already
        /// bounded to the cap + central directory, well under the server's 3 MiB
        /// DIAG_UPLOAD_MAX, and a pathological log-heavy install can never plan a
        /// ~14 MiB bundle the server then rejects. The planner records these
        /// lengths and the writer emits EXACTLY that many bytes, so the file's
        /// declared size matches the bytes it writes. Order is (RelativePath desc).
        /// </summary>
        public static IReadOnlyList<DiagDailyLogPick> PickDailyLogs(IEnumerable<DiagFileCandidate> files, DateTime nowUtc)
        {
            // The cutoff is fourteen days plus one hour before now, so with now at 12:00 UTC on
            // day 15 a log last written at 11:30 on day 1 still qualifies.
            DateTime cutoff = nowUtc.AddDays(-DailyLogDays).AddHours(-1); // 1 h timezone slack
            // Null candidates, non-daily names, stale files and empty files are all dropped before
            // any budget is spent.
            var eligible = (files ?? Enumerable.Empty<DiagFileCandidate>())
                .Where(f => f != null && Classify(f.RelativePath) == DiagFileKind.DailyLog
                            && f.LastWriteUtc >= cutoff && f.Length > 0)
                .OrderByDescending(f => Norm(f.RelativePath), StringComparer.Ordinal)
                .ToList();
            var picks = new List<DiagDailyLogPick>();
            long budget = MaxDailyLogBytes;
            foreach (var f in eligible)
            {
                // Once the budget reaches zero no further file is picked, even a small one.
                if (budget <= 0) break;
                // With 2 MiB of budget, a 1.5 MiB file is taken whole and the next 1 MiB file is
                // cut to its last 0.5 MiB.
                long inc = Math.Min(f.Length, budget);
                picks.Add(new DiagDailyLogPick(f, inc));
                budget -= inc;
                // A cut file exhausts the budget, so nothing older is considered after it.
                if (inc < f.Length) break; // tail cut for the cap
            }
            return picks;
        }

        // Backwards-compatible shim: a file included at its full length when it
        // can fit, otherwise a TAIL of the remaining cap budget. The bundle
        // planner uses PickDailyLogs' recorded lengths; this shim exists so the
        // Linux test suite can still reason about a single file's included size.
        public static long TailBytesFor(DiagFileCandidate f, long cap) => f == null ? 0 : Math.Min(f.Length, Math.Max(0, cap));

        /// <summary>Audit JSONL files: within <see cref="AuditDays"/>, newest first.</summary>
        public static IReadOnlyList<DiagFileCandidate> SelectAuditFiles(IEnumerable<DiagFileCandidate> files, DateTime nowUtc)
        {
            // Audit files use no timezone slack, unlike the daily-log cutoff.
            DateTime cutoff = nowUtc.AddDays(-AuditDays);
            return (files ?? Enumerable.Empty<DiagFileCandidate>())
                .Where(f => f != null && Classify(f.RelativePath) == DiagFileKind.AuditJsonl
                            && f.LastWriteUtc >= cutoff)
                .OrderByDescending(f => Norm(f.RelativePath), StringComparer.Ordinal)
                .ToList();
        }

        /// <summary>
        /// True when an audit JSONL line should be INCLUDED: an error row
        /// category/result, EXCEPT an ALTER-verb "db.nonquery.error" migration
        /// error (populated DB — expected, already quarantined).
        /// </summary>
        public static bool IsAuditErrorLine(string line)
        {
            // Only lines starting with '{' are considered, so blank lines, leading whitespace and
            // non-object lines are excluded.
            if (string.IsNullOrEmpty(line) || line[0] != '{') return false;
            // Matching is on exact compact text, so JSON written with spaces after the colons does
            // not count as an error row.
            bool isError = line.Contains("\"category\":\"error\"") || line.Contains("\"result\":\"error\"");
            if (!isError) return false;
            // ALTER-verb migration error ⇒ benign, skip.
            if (line.Contains("\"action\":\"db.nonquery.error\"") && line.Contains("\"verb\":\"alter\"")) return false;
            return true;
        }

        // ----- trigger decision -----
        public static DiagUploadTrigger Decide(bool requested, bool guardEventSinceLast, bool crashSinceLast,
            DateTime? lastAutoUploadUtc, DateTime nowUtc)
        {
            // A request bypasses both the pending-cause check and the daily interval.
            if (requested) return DiagUploadTrigger.Requested; // always honoured
            if (!guardEventSinceLast && !crashSinceLast) return DiagUploadTrigger.None;
            // Only a last automatic upload less than 24 hours ago suppresses; a missing timestamp
            // allows the upload.
            if (lastAutoUploadUtc.HasValue && nowUtc - lastAutoUploadUtc.Value < AutoUploadMinInterval)
                return DiagUploadTrigger.None;
            // When both causes are pending the guard event is reported, not the crash.
            return guardEventSinceLast ? DiagUploadTrigger.GuardEvent : DiagUploadTrigger.Crash;
        }

        /// <summary>
        /// Stage 163 trigger ownership. An explicit request wins, then a pending
        /// activation (see <see cref="ActivationPending"/>); otherwise only the
        /// automatic guard/crash cause applies. With no flags raised nothing
        /// uploads.
        /// </summary>
        public static DiagUploadTrigger Decide(bool requested, bool guardEventSinceLast, bool crashSinceLast,
            DateTime? lastAutoUploadUtc, DateTime nowUtc, bool activationPending)
        {
            if (requested) return DiagUploadTrigger.Requested;
            // Activation is not rate-limited by the automatic interval.
            if (activationPending) return DiagUploadTrigger.Activation;
            return Decide(false, guardEventSinceLast, crashSinceLast, lastAutoUploadUtc, nowUtc);
        }

        /// <summary>True when this running device has not yet been acknowledged under the current serial.</summary>
        public static bool ActivationPending(string sentSerial, string serial)
        {
            string s = (serial ?? "").Trim();
            // A blank current serial never counts as pending activation.
            if (s.Length == 0) return false;
            // Comparison ignores case and surrounding spaces, so "ab12 " and "AB12" are the same
            // serial.
            return !string.Equals((sentSerial ?? "").Trim(), s, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The causes that consume the once-a-day automatic slot.</summary>
        public static bool CountsAsAuto(DiagUploadTrigger t)
            => t == DiagUploadTrigger.GuardEvent || t == DiagUploadTrigger.Crash;

        /// <summary>Manifest trigger token (unknown = none).</summary>
        public static string TriggerToken(DiagUploadTrigger t)
        {
            switch (t)
            {
                case DiagUploadTrigger.Requested: return "requested";
                case DiagUploadTrigger.GuardEvent: return "guard";
                case DiagUploadTrigger.Crash: return "crash";
                case DiagUploadTrigger.Manual: return "manual";
                case DiagUploadTrigger.Activation: return "activation";
                // Any unlisted value, including None, maps to "none".
                default: return "none";
            }
        }

        /// <summary>Bounded note: control chars away (keep \n \t), trimmed, ≤ 1000.</summary>
        public static string CleanNote(string note)
        {
            if (string.IsNullOrWhiteSpace(note)) return string.Empty;
            var sb = new System.Text.StringBuilder(note.Length);
            // CRLF is folded first so a Windows line break becomes one '\n' rather than two.
            string normalised = note.Replace("\r\n", "\n").Replace('\r', '\n');
            foreach (char c in normalised)
            {
                if (c == '\n' || c == '\t' || !char.IsControl(c)) sb.Append(c);
            }
            string s = sb.ToString().Trim();
            // Truncation happens after trimming, so a long note may end in whitespace.
            return s.Length <= MaxNoteChars ? s : s.Substring(0, MaxNoteChars);
        }

        public static string SupportFileName(string serial, DateTime localTime)
        {
            string ts = localTime.ToString("yyyyMMdd_HHmm", System.Globalization.CultureInfo.InvariantCulture);
            // Every character outside letters, digits and '-' becomes '_', so "AB 12/3" becomes
            // "AB_12_3".
            string clean = Regex.Replace((serial ?? string.Empty).Trim(), "[^A-Za-z0-9\\-]", "_");
            if (clean.Length > 40) clean = clean.Substring(0, 40);
            // With no usable serial the serial part and its separator are both left out.
            return clean.Length == 0 ? "TORVIREL_support_" + ts + ".zip" : "TORVIREL_support_" + clean + "_" + ts + ".zip";
        }
    }

    /// <summary>One selected daily log plus the EXACT number of bytes the bundle
    /// will include from it (a full copy when it fits, else the budget tail).
    /// Recording the length lets the bundle STORED entry's declared size equal the
    /// bytes written (no mismatch) and bounds the planned upload size.</summary>
    public sealed class DiagDailyLogPick
    {
        /// <summary>
        /// Values are stored as given; the planner only ever passes a length between 1 and the
        /// file's length.
        /// </summary>
        public DiagDailyLogPick(DiagFileCandidate file, long includeBytes) { File = file; IncludeBytes = includeBytes; }
        public DiagFileCandidate File { get; }
        public long IncludeBytes { get; }
    }
}
