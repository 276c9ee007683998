/*
 * Decides whether a backup file may replace the live database. It runs a fixed chain of checks and
 * stops at the first hard rejection: missing or tiny file, non-SQLite or encrypted header,
 * unreadable or failed integrity, and missing required tables. Against a readable live database it
 * then compares the shop serial and the bill counts. Those two checks can reject with CanOverride
 * set, or, when the matching override flag is passed, downgrade to an acceptance with a loss
 * warning. Both messages can be merged into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Data
{
    public sealed class RestoreFacts
    {
        public bool Exists { get; set; }
        public long Bytes { get; set; }
        public bool HeaderIsSqlite { get; set; }
        public bool LooksEncrypted { get; set; }
        public bool Readable { get; set; }
        public bool IntegrityOk { get; set; }
        public long Bills { get; set; }
        public List<string> Tables { get; set; } = new List<string>();
        public string ShopSerial { get; set; }
    }

    public sealed class RestoreDecision
    {
        public RestoreVerdict Verdict { get; set; }
        public string Message { get; set; }
        public List<string> MissingTables { get; } = new List<string>();
        /// <summary>Set for the RejectForeignShop and RejectMuchSmaller verdicts: true when the user may
        /// force through with a typed confirmation.</summary>
        public bool CanOverride { get; set; }
    }

    public static class RestorePolicy
    {
        /// <summary>
        /// Every one of these must appear in the candidate's table list, compared
        /// case-insensitively after trimming.
        /// </summary>
        public static readonly IReadOnlyList<string> RequiredTables = new[]
        {
            "Bills", "BillItems", "Products", "Customers", "Controllers", "Accountants", "DaftarToDays"
        };

        public static bool IsAccepted(RestoreVerdict v) => v == RestoreVerdict.Accept || v == RestoreVerdict.AcceptWithLossWarning;

        public static RestoreDecision Decide(RestoreFacts candidate, RestoreFacts live, bool overrideForeignShop, bool overrideMuchSmaller)
        {
            var d = new RestoreDecision();

            // Files under 512 bytes are treated the same as absent ones.
            if (candidate == null || !candidate.Exists || candidate.Bytes < 512)
                return Set(d, RestoreVerdict.RejectEmptyFile, "الملف المختار فاضي أو مش موجود — مينفعش يتاسترجع.");
            if (!candidate.HeaderIsSqlite)
            {
                if (candidate.LooksEncrypted)
                    return Set(d, RestoreVerdict.RejectEncryptedFile, "الملف ده مشفَّر ومقدرناش نفكّه — مينفعش يتاسترجع كده.");
                return Set(d, RestoreVerdict.RejectNotSqlite, "الملف ده مش قاعدة بيانات البرنامج.");
            }
            if (!candidate.Readable || !candidate.IntegrityOk)
                return Set(d, RestoreVerdict.RejectCorrupt, "النسخة دي تالفة (فحص السلامة فشل) — مينفعش تتاسترجع.");

            // A null table list counts as empty, and null names are ignored, so every required
            // table is then reported missing.
            var have = new HashSet<string>((candidate.Tables ?? new List<string>()).Where(t => t != null).Select(t => t.Trim()), StringComparer.OrdinalIgnoreCase);
            foreach (var t in RequiredTables)
                if (!have.Contains(t)) d.MissingTables.Add(t);
            if (d.MissingTables.Count > 0)
                return Set(d, RestoreVerdict.RejectMissingTables, "النسخة ناقصها جداول أساسية (" + string.Join("، ", d.MissingTables) + ") — مش قاعدة محل كاملة.");

            // Without a readable live database, both the serial and bill comparisons are skipped.
            bool haveLive = live != null && live.Exists && live.Readable;

            bool warnLoss = false;
            string lossMsg = null;

            // Norm turns blank serials into null, so a missing serial on either side skips the
            // foreign-shop check.
            string candSerial = Norm(candidate.ShopSerial);
            string liveSerial = haveLive ? Norm(live.ShopSerial) : null;
            if (candSerial != null && liveSerial != null && !string.Equals(candSerial, liveSerial, StringComparison.OrdinalIgnoreCase))
            {
                if (!overrideForeignShop)
                {
                    d.CanOverride = true;
                    return Set(d, RestoreVerdict.RejectForeignShop, "النسخة دي تبع محل تاني (سيريال مختلف) — لو متأكد لازم تكتب التأكيد بنفسك.");
                }
                warnLoss = true;
                lossMsg = "النسخة تبع محل تاني (اتقبلت بتأكيد صريح).";
            }

            long cBills = candidate.Bills;
            long lBills = haveLive ? live.Bills : 0L;
            // Runs only when the candidate has fewer bills than a live database that has some.
            if (haveLive && lBills > 0 && cBills < lBills)
            {
                long lost = lBills - cBills;
                // Hard rejection when the candidate has zero bills, or when live has at least 50
                // and the candidate has under half. Live 100 and candidate 40 is rejected. Live 30
                // and candidate 10 only warns, losing 20.
                if ((cBills == 0 || (lBills >= 50 && cBills < lBills * 0.5)) && !overrideMuchSmaller)
                {
                    d.CanOverride = true;
                    return Set(d, RestoreVerdict.RejectMuchSmaller, "النسخة فيها " + N(cBills) + " فاتورة والقاعدة الحالية فيها " + N(lBills) + " — هتخسر " + N(lost) + " فاتورة. لو متأكد لازم تكتب التأكيد بنفسك.");
                }
                warnLoss = true;
                // Appends to the foreign-shop note, so one accepted decision can carry both
                // warnings.
                lossMsg = (lossMsg == null ? "" : lossMsg + " ") + "هتخسر " + N(lost) + " فاتورة اتعملت بعد النسخة دي.";
            }

            if (warnLoss)
                return Set(d, RestoreVerdict.AcceptWithLossWarning, lossMsg);

            return Set(d, RestoreVerdict.Accept, "النسخة سليمة (" + N(cBills) + " فاتورة).");
        }

        /// <summary>
        /// Writes into the same decision object and returns it, so MissingTables and CanOverride
        /// set earlier are kept.
        /// </summary>
        private static RestoreDecision Set(RestoreDecision d, RestoreVerdict v, string msg)
        {
            d.Verdict = v;
            d.Message = msg;
            return d;
        }

        private static string Norm(string s)
        {
            if (s == null) return null;
            s = s.Trim();
            return s.Length == 0 ? null : s;
        }

        /// <summary>
        /// Invariant culture keeps the counts as plain digits whatever the machine's locale.
        /// </summary>
        private static string N(long n) => n.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
