using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace QuateFen.Domain.Data
{
    /// <summary>
    /// Pure backup location policy (stage 161) — the desktop twin of the
    /// Android storage policy, stripped of Android plumbing (no SAF docs).
    /// Kept in Domain (no filesystem, no SQLite) so the rules are exercised
    /// by the Linux runner byte-for-byte.
    /// </summary>
    public static class BackupLocationPolicy
    {
        /// <summary>Fixed sibling folder name (the twin of Android's Documents/QuateFen_Backups).</summary>
        public const string FolderName = "QuateFen_Backups";

        /// <summary>
        /// "D:\QuateFen" (distribution folder OR version folder) →
        /// "D:\QuateFen_Backups\QuateFen" — a sibling of the install with
        /// the SAME distribution name; portable + installer mode alike.
        /// rootOverride (TORVIREL_BACKUP_ROOT) replaces the root folder (UNC/SMB
        /// is fine) but NEVER the mirrored name. Drive ROOT paths ("E:\") and
        /// UNC roots are normal; a program folder that is not rooted, or a
        /// result that lands inside the program folder, is refused (null).
        /// </summary>
        public static string SiblingBackupDir(string programDir, string rootOverride)
        {
            var prog = Split(programDir, out string progRoot);
            if (prog == null || prog.Count == 0) return null;
            // The last resolved segment becomes the mirrored folder name, so "D:\Apps\QuateFen"
            // yields "D:\QuateFen_Backups\QuateFen".
            string distName = prog[prog.Count - 1];

            string backupRoot = progRoot;
            if (!string.IsNullOrWhiteSpace(rootOverride))
            {
                List<string> custom = Split(rootOverride, out string customRoot);
                // An unrooted override refuses the whole result rather than falling back to the
                // program root.
                if (custom == null) return null;
                backupRoot = custom.Count == 0
                    ? customRoot
                    : customRoot + string.Join("\\", custom) + "\\";
            }

            string dir = backupRoot + FolderName + "\\" + distName;
            string progProtected = progRoot + string.Join("\\", prog);
            // With an override equal to the program folder the result would be a subfolder of it,
            // so it is refused.
            if (dir.Equals(progProtected, StringComparison.OrdinalIgnoreCase)
                || dir.StartsWith(progProtected + "\\", StringComparison.OrdinalIgnoreCase))
                return null; // would land inside the program folder
            return dir;
        }

        /// <summary>
        /// Rooted path → (root, segments) with "." / ".." resolved and spaces
        /// inside folder names preserved (operator folder names with spaces are
        /// real folders and must never be trimmed). Accepted: drive roots
        /// ("E:\" or "E:") and UNC roots ("\\server\share").
        /// </summary>
        private static List<string> Split(string path, out string root)
        {
            root = null;
            if (string.IsNullOrWhiteSpace(path)) return null;
            // Forward slashes are accepted as separators; only outer whitespace is trimmed, not
            // spaces inside names.
            string p = path.Trim().Replace('/', '\\');
            var raw = new List<string>(p.Split('\\'));

            int start;
            if (p.StartsWith("\\\\", StringComparison.Ordinal))
            {
                var unc = new List<string>();
                foreach (var r in raw) if (r.Length > 0) unc.Add(r);
                // Fewer than two non-empty UNC parts means no share, so the path is refused.
                if (unc.Count < 2) return null; // \\server\share required
                root = "\\\\" + unc[0] + "\\" + unc[1] + "\\";
                raw = unc.GetRange(2, unc.Count - 2);
                start = 0;
            }
            else if (raw.Count > 0 && raw[0].Length == 2 && raw[0][1] == ':' && char.IsLetter(raw[0][0]))
            {
                // The drive letter is upper-cased so later case-insensitive comparisons see one
                // root form.
                root = char.ToUpperInvariant(raw[0][0]) + ":\\";
                start = 1;
            }
            else
            {
                return null; // relative or otherwise unrooted
            }

            var parts = new List<string>();
            for (int i = start; i < raw.Count; i++)
            {
                string seg = raw[i];
                if (seg.Length == 0 || seg == ".") continue;
                if (seg == "..")
                {
                    // A ".." that would climb above the root refuses the path instead of clamping.
                    if (parts.Count == 0) return null; // escapes the root — refuse
                    parts.RemoveAt(parts.Count - 1);
                    continue;
                }
                parts.Add(seg);
            }
            return parts;
        }
    }

    /// <summary>
    /// One found backup: a distinctly-named directory that yielded a full
    /// manifest+bak trio (or, for legacy backups, an integrity-checked .bak).
    /// Pure data — infrastructure reads the directory/manifest and fills it
    /// in; the retention plan only selects/refuses.
    /// </summary>
    public sealed class BackupEntry
    {
        public string Path { get; set; }
        public DateTime CreatedUtc { get; set; }
        public long Bytes { get; set; }
        public long? Bills { get; set; } // null for legacy backups
        public bool HasManifest { get; set; }
    }

    public sealed class BackupRetentionPlan
    {
        /// <summary>
        /// A non-null reason means the Delete list must not be acted on.
        /// </summary>
        public string RefusedReason { get; set; } // non-null = refused, nothing may be deleted
        public bool Refused => RefusedReason != null;
        public List<string> Delete { get; } = new List<string>();
        public string Explain { get; set; }
    }
}
