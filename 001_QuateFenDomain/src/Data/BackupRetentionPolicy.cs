using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QuateFen.Domain.Data
{
    /// <summary>Retention rules for backup copies.  Deletion is refused only when the NEWEST backup
    ///          looks worse than the older ones (empty, or much smaller than the median), and then
    ///          nothing is deleted.</summary>
    public static class BackupRetentionPolicy
    {
        public const int KeepLatest = 30,
                         KeepWeekly = 12,
                         KeepMonthly = 12,
                         DebounceMinutes = 10;     // a busy scheduler loop must not pile copies

        /// <summary>A newest backup smaller than this ratio of the older median looks like a file
        ///          that lost most of its data (a truncated snapshot).  Chosen low on purpose: a shop
        ///          that merely shrank a little must not trip it.</summary>
        public const double SuspiciousBytesRatio = 0.30;

        /// <summary>A manifest-less backup is presumed garbage and becomes deletable unless it is this
        ///          factor larger than the newest one.  A legitimately LARGER file must survive, so
        ///          this errs the cautious way.</summary>
        public const double ManifestlessLargerRatio = 1.20;

        /// <summary>May an automatic copy happen now?  A burst of refreshes collapses into one copy.
        ///          Manual user backups and the safety net before a restore must NOT be debounced —
        ///          that is the caller's decision, made by not calling this.</summary>
        public static bool ShouldRun(BackupTrigger trigger, DateTime? lastSuccessUtc, DateTime nowUtc)
        {
            // Only these three triggers are debounced; Manual and BeforeRestore fall through to
            // true, as does any first run with no recorded success.
            bool automatic = trigger == BackupTrigger.Login || trigger == BackupTrigger.Timer || trigger == BackupTrigger.Exit;
            if (!automatic || !lastSuccessUtc.HasValue) return true;
            // Exactly ten minutes after the last success already counts as due, e.g. last 12:00
            // and now 12:10 gives 10.0 >= 10, so it runs.
            return (nowUtc - lastSuccessUtc.Value).TotalMinutes >= DebounceMinutes;
        }

        // ---------------------------------------------------------------------------------------

        public static BackupRetentionPlan Plan(IReadOnlyList<BackupEntry> entries, DateTime nowUtc)
        {
            var plan = new BackupRetentionPlan();
            // Null entries and entries without a path are dropped. Ties on CreatedUtc are ordered
            // by path ignoring case, so list[0] and the Take below pick the same copies on every
            // run.
            var list = (entries ?? new List<BackupEntry>()).Where(e => e != null && !string.IsNullOrEmpty(e.Path))
                          .OrderByDescending(e => e.CreatedUtc).ThenBy(e => e.Path, StringComparer.OrdinalIgnoreCase).ToList();
            if (list.Count == 0)
            {
                plan.Explain = "مفيش نسخ احتياطية."; return plan;
            }

            var newest = list[0];
            // The suspicion check runs before the count check, so a bad newest copy refuses
            // rotation even when nothing would be deleted anyway.
            string badNewest = SuspiciousNewest(list);
            if (badNewest != null)
            {
                plan.RefusedReason = badNewest;
                plan.Explain = "التدوير اترفض — " + badNewest + " (مفيش ولا نسخة اتمسحت).";
                return plan;
            }
            // With 30 or fewer copies Rule 1 already keeps them all, so the grouping below is
            // skipped.
            if (list.Count <= KeepLatest)
            {
                plan.Explain = "عدد النسخ " + list.Count.ToString(CultureInfo.InvariantCulture)
                             + " ≤ " + KeepLatest.ToString(CultureInfo.InvariantCulture) + " — مفيش حذف.";
                return plan;
            }

            // Rule 1 — the newest copies, unconditionally.
            var keep = new HashSet<BackupEntry>(list.Take(KeepLatest));

            // Rule 2 — one per week, for the most recent weeks.
            foreach (var g in list.GroupBy(e => WeekKey(e.CreatedUtc)).OrderByDescending(g => g.Key).Take(KeepWeekly))
                keep.Add(g.OrderByDescending(e => e.CreatedUtc).First());
            // Rule 3 — one per month, for the most recent months.
            foreach (var g in list.GroupBy(e => e.CreatedUtc.Year * 100 + e.CreatedUtc.Month).OrderByDescending(g => g.Key).Take(KeepMonthly))
                keep.Add(g.OrderByDescending(e => e.CreatedUtc).First());

            // Counts only copies spared by Rule 4, not those kept by Rules 1 to 3, so the
            // explanation can show the two apart.
            int protectedCount = 0;
            foreach (var e in list)
            {
                if (keep.Contains(e)) continue;

                // Rule 4 — never delete a copy richer than the newest one.
                if (IsProtected(e, newest)) { protectedCount++; continue; }

                // Delete holds each path at most once, because the list was walked once and each
                // entry is visited once.
                plan.Delete.Add(e.Path);
            }

            plan.Explain = "نسخ=" + list.Count.ToString(CultureInfo.InvariantCulture)
                         + " · محفوظة بالقاعدة=" + keep.Count.ToString(CultureInfo.InvariantCulture)
                         + " · محمية (أكبر من الأحدث)=" + protectedCount.ToString(CultureInfo.InvariantCulture)
                         + " · هتتمسح=" + plan.Delete.Count.ToString(CultureInfo.InvariantCulture);
            return plan;
        }

        // ---------------------------------------------------------------------------------------

        /// <summary>Reasons the NEWEST backup is not trustworthy enough to anchor deletion, or null.
        ///          These are based ONLY on content the backups themselves can prove; the live db is
        ///          deliberately not consulted.</summary>
        private static string SuspiciousNewest(List<BackupEntry> list)
        {
            // A single copy has nothing to compare against, so it is never suspicious on its own.
            if (list.Count < 2) return null;
            var newest = list[0];

            // (a) empty while older copies are not → pruning would delete the past.
            if (newest.HasManifest && newest.Bills.HasValue && newest.Bills.Value == 0 &&
                list.Skip(1).Any(e => e.Bills.HasValue && e.Bills.Value > 0))
                return "newest backup is empty (0 bills) while older backups have bills";

            // (b) the newest is much smaller than the older ones.  Compared among THE BACKUPS ONLY, so
            //     a live db that has legitimately shrunk cannot freeze the rotation.
            var others = list.Skip(1).Take(5).Select(e => e.Bytes).Where(b => b > 0).OrderBy(b => b).ToList();
            // Only the next five older copies with a non-zero size feed the median. When all of
            // them are 0 bytes, test (b) is skipped.
            if (others.Count > 0)
            {
                // For an odd count the middle element is used, otherwise the mean of the two
                // middle ones, e.g. sizes {100,200,300,400} give (200+300)/2 = 250. With ratio
                // 0.30 the newest is then refused below 75 bytes.
                double median = others.Count % 2 == 1 ? others[others.Count / 2] : (others[others.Count / 2 - 1] + others[others.Count / 2]) / 2.0;
                if (median > 0 && newest.Bytes < median * SuspiciousBytesRatio)
                    return "newest backup is much smaller than the previous ones (" + newest.Bytes.ToString(CultureInfo.InvariantCulture)
                         + " vs median " + ((long)median).ToString(CultureInfo.InvariantCulture) + " bytes)";
            }
            return null;
        }

        private static bool IsProtected(BackupEntry e, BackupEntry newest)
        {
            // Evidence that a copy is richer than the newest one it competes with.  A richer backup may
            // be the only remaining record of the shop's history, so it is never deleted.
            const double R = ManifestlessLargerRatio;

            // When both sides have a manifest and a bill count, bills alone decide. An equal count
            // is not protected.
            if (e.HasManifest && e.Bills.HasValue && newest.HasManifest && newest.Bills.HasValue)
                return e.Bills.Value > newest.Bills.Value;       // richer ⇒ protected

            // A file with no manifest has nothing to compare on except size, and is otherwise treated as
            // poor.  Only one this much larger than the newest is kept; anything else ages out.
            if (!e.HasManifest && newest.Bytes > 0) return e.Bytes > newest.Bytes * R;

            // A copy with a bill count against a manifest-less newest one: only the size can compare them.
            if (e.HasManifest && e.Bills.HasValue && !newest.HasManifest)
                return newest.Bytes > 0 && e.Bytes > newest.Bytes * R;
            // A manifest copy without a bill count, or one with a count against a newest of 0
            // bytes, gets no protection.
            return false;
        }

        private static int WeekKey(DateTime d)
        {
            // ISO year-week key: the year is the ISO week's own year, so days near a year end
            // share their week's key.
            return ISOWeek.GetYear(d) * 100 + ISOWeek.GetWeekOfYear(d);
        }
    }

    /// <summary>What a backup run is for.  AUTOMATIC kinds are debounced; MANUAL and SAFETY-NET always run.</summary>
    public enum BackupTrigger { Login, Timer, Exit, Manual, BeforeRestore }
}
