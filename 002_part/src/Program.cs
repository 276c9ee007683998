using System;
using System.IO;
using System.Security;
using SQLitePCL;

/// MatrixCrypto.exe — sqlcipher_export command-line helper.
/// Commands: isencrypted, encrypt, decrypt, verify, shape, mirror (watch is retired and touches nothing).
/// The key is read from one line on stdin.
///
/// mirror promotes a plain snapshot to the encrypted .enc only if the snapshot is readable,
/// passes integrity_check and is not a shrink against the published .enc or the recorded
/// high-water Bills (.enc.best.json). Refusals exit with 3 and leave the .enc untouched.
/// Accepted promotions keep a rolling .bak .. .bak.7 set and a .enc.best copy.
internal static class Program
{
    private const int RC_ROW = 100;
    private const int RC_DONE = 101;

    // ---- safety-score defaults ----
    // Page-count ratio (secondary shrink check).
    private const double MinPageRatio = 0.30;          // candidate must keep >= 30% of the baseline's pages
    // Baseline Bills count from which the ratio refusal applies.
    private const long BaselineBillsForRatio = 50L;
    // Candidate Bills must keep at least this fraction of the baseline's Bills.
    private const double MinBillsRatio = 0.5;
    // Number of .bak generations kept beside the .enc.
    private const int MaxGenerations = 7;

    private static int Main(string[] args)
    {
        try
        {
            if (args.Length < 1) return Fail("no command");
            switch (args[0].ToLowerInvariant())
            {
                case "isencrypted":
                    if (args.Length < 2) return Fail("isencrypted <file>");
                    return IsEncrypted(args[1]) ? 0 : 1;
                case "encrypt":
                    if (args.Length < 3) return Fail("encrypt <srcPlain> <dstEnc> < key");
                    EncryptCore(args[1], args[2], ReadKey());
                    return 0;
                case "decrypt":
                    if (args.Length < 3) return Fail("decrypt <srcEnc> <dstPlain> < key");
                    return Decrypt(args[1], args[2], ReadKey());
                case "verify":
                    if (args.Length < 2) return Fail("verify <enc> < key");
                    return Verify(args[1], ReadKey()) ? 0 : Fail("verify failed");
                case "shape":
                    if (args.Length < 2) return Fail("shape <file> [--plain] [--no-integrity] < key");
                    bool sPlain = HasFlag(args, "--plain");
                    // --no-integrity = skip the PRAGMA integrity_check ONLY (page_count +
                    // row counts still read).
                    bool sDoIntegrity = !HasFlag(args, "--no-integrity");
                    string sKey = sPlain ? (string)null : ReadKey();
                    ShapeInfo shp = Shape(args[1], sKey, sDoIntegrity);
                    Console.Out.WriteLine(shp.ToJson());
                    return 0;
                case "watch":
                    Console.Error.WriteLine("MatrixCrypto: watch is retired (defect 555, copy mode) - nothing was touched");
                    return 0;
                case "mirror":
                    // Promotes a plain snapshot to the .enc ONLY if it passes the integrity gate
                    // AND is not a shrink against the published .enc or the recorded high-water mark.
                    if (args.Length < 3) return Fail("mirror <snapshotPlain> <encDb> [seenBills] < key");
                    // Optional Bills count the caller last saw; only ever makes a refusal more likely.
                    long seenB = 0;
                    // A value that does not parse leaves seenB at 0, which adds no extra refusal.
                    if (args.Length > 3) long.TryParse(args[3], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out seenB);
                    return Mirror(args[1], args[2], seenB, ReadKey());
                default:
                    return Fail("unknown command: " + args[0]);
            }
        }
        catch (Exception ex)
        {
            return Fail(ex.GetType().Name + ": " + ex.Message);
        }
    }

    private static bool HasFlag(string[] args, string flag)
    {
        // Flags are searched only after the command and file arguments, so a file named like a
        // flag is not mistaken for one.
        for (int i = 2; i < args.Length; i++)      // args[0]=command, args[1]=file
            if (string.Equals(args[i], flag, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    // The key rides on stdin — keeps it off the command line / process listing.
    private static string ReadKey()
    {
        string key;
        using (Stream sin = Console.OpenStandardInput())
        using (StreamReader sr = new StreamReader(sin, new System.Text.UTF8Encoding(false)))
            key = sr.ReadLine();   // read ONE line only
        // Also strips the tab, space and CR/LF from the ends, so a key cannot begin or end with
        // whitespace.
        if (key != null) key = key.Trim('\uFEFF', '\r', '\n', '\t', ' ');   // PS pipes an unwanted UTF-8 BOM
        if (string.IsNullOrEmpty(key)) throw new Exception("empty key on stdin");
        return key;
    }

    private static string Esc(string s) { return s.Replace("'", "''"); }

    /// An ordinary SQLite3 file starts with "SQLite format 3\0"; anything else, or a file
    /// shorter than 16 bytes, counts as encrypted. Checked without opening Sqlite.
    private static bool IsEncrypted(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException(path);
        byte[] hdr = new byte[16];
        using (FileStream fs = File.OpenRead(path)) { if (fs.Read(hdr, 0, 16) < 16) return true; }
        // Only the first 15 bytes are compared. A file shorter than 16 bytes counts as encrypted,
        // so an empty file passes as "encrypted".
        return System.Text.Encoding.ASCII.GetString(hdr, 0, 15) != "SQLite format 3";
    }

    /// Writes an encrypted copy of srcPlain to dstEnc via ATTACH ... KEY + sqlcipher_export.
    private static void EncryptCore(string srcPlain, string dstEnc, string key)
    {
        if (!File.Exists(srcPlain)) throw new FileNotFoundException(srcPlain);
        // The destination is deleted first, so ATTACH creates a fresh file rather than exporting
        // into an existing database.
        if (File.Exists(dstEnc)) File.Delete(dstEnc);

        Batteries_V2.Init();
        SQLitePCL.sqlite3 db;
        ChkOpen(raw.sqlite3_open(srcPlain, out db), "open src");
        try
        {
            ExecOk(db, "ATTACH DATABASE '" + Esc(dstEnc) + "' AS enc KEY '" + Esc(key) + "';");
            ExecOk(db, "SELECT sqlcipher_export('enc');");
            ExecOk(db, "DETACH DATABASE enc;");
        }
        finally { raw.sqlite3_close(db); }
        // Checks the header, so a key that left the output as plain SQLite is treated as an error.
        if (!IsEncrypted(dstEnc)) throw new Exception("output not encrypted (plain header)");
    }


    private static int Decrypt(string srcEnc, string dstPlain, string key)
    {
        if (!File.Exists(srcEnc)) return Fail("src not found: " + srcEnc);
        // Refuse an existing destination: a caller that wants to overwrite must delete it first.
        if (File.Exists(dstPlain)) return Fail("decrypt: destination already exists - refusing to overwrite it (defect 555)");
        Batteries_V2.Init();
        SQLitePCL.sqlite3 db;
        ChkOpen(raw.sqlite3_open(srcEnc, out db), "open enc");
        try
        {
            // Key FIRST, then sqlcipher_export into a plain (key='') attached database.
            ExecOk(db, "PRAGMA key='" + Esc(key) + "';");
            // With a wrong key the header cannot be read, so this query fails and ExecOk throws
            // before any destination file is written.
            ExecOk(db, "SELECT count(*) FROM sqlite_master;");   // proof the key is right
            ExecOk(db, "ATTACH DATABASE '" + Esc(dstPlain) + "' AS pln KEY '';");
            ExecOk(db, "SELECT sqlcipher_export('pln');");
            ExecOk(db, "DETACH DATABASE pln;");
        }
        finally { raw.sqlite3_close(db); }
        // The header check confirms the export produced a plain file and not a keyed one.
        if (IsEncrypted(dstPlain)) return Fail("output still encrypted (decrypt failed)");
        return 0;
    }

    private static bool Verify(string enc, string key)
    {
        if (!File.Exists(enc)) return false;
        Batteries_V2.Init();
        SQLitePCL.sqlite3 db;
        if (raw.sqlite3_open_v2(enc, out db, raw.SQLITE_OPEN_READONLY, null) != 0) return false;
        try
        {
            if (raw.sqlite3_exec(db, "PRAGMA key='" + Esc(key) + "';") != 0) return false;
            SQLitePCL.sqlite3_stmt st;
            if (raw.sqlite3_prepare_v2(db, "PRAGMA integrity_check;", out st) != 0) return false;
            string ic = null;
            if (raw.sqlite3_step(st) == RC_ROW) ic = raw.sqlite3_column_text(st, 0).utf8_to_string();
            raw.sqlite3_finalize(st);
            // Only the single row "ok" counts as success; the first row of a failing check is an
            // error message.
            return ic == "ok";
        }
        finally { raw.sqlite3_close(db); }
    }

    /// Opens a database read-only ONLY to take its measure — never to mutate it. With a key,
    /// "PRAGMA key='...';" runs first.
    private static ShapeInfo Shape(string path, string key, bool integrity)
    {
        ShapeInfo info = new ShapeInfo();
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return info;   // Readable:false
        Batteries_V2.Init();
        SQLitePCL.sqlite3 db;
        if (raw.sqlite3_open_v2(path, out db, raw.SQLITE_OPEN_READONLY, null) != 0)
        {
            try { raw.sqlite3_close(db); } catch { }
            return info;                                     // Readable:false
        }
        try
        {
            if (key != null && raw.sqlite3_exec(db, "PRAGMA key='" + Esc(key) + "';") != 0) return info;
            // Blocks writes on this connection as well as the read-only open; its result is not
            // checked.
            raw.sqlite3_exec(db, "PRAGMA query_only=1;");

            long pages;
            // A wrong key or a non-database file makes this fail, and the result stays
            // Readable:false with every count at 0.
            if (!TryScalar(db, "PRAGMA page_count;", out pages)) return info;   // readable=false
            info.Pages = pages;
            info.Bills = CountOrZero(db, "Bills");
            info.Products = CountOrZero(db, "Products");
            info.Customers = CountOrZero(db, "Customers");
            info.Daftar = CountOrZero(db, "DaftarToDays");

            if (integrity)
            {
                SQLitePCL.sqlite3_stmt st;
                string ic = null;
                if (raw.sqlite3_prepare_v2(db, "PRAGMA integrity_check;", out st) == 0)
                {
                    if (raw.sqlite3_step(st) == RC_ROW) ic = raw.sqlite3_column_text(st, 0).utf8_to_string();
                    raw.sqlite3_finalize(st);
                }
                // A prepare failure or no row leaves ic null, which counts as failed integrity.
                info.Integrity = (ic == "ok");
            }
            else
                info.Integrity = true;
            info.Readable = true;
        }
        catch { info.Readable = false; }
        finally { raw.sqlite3_close(db); }
        return info;
    }

    private static bool TryScalar(SQLitePCL.sqlite3 db, string sql, out long v)
    {
        v = 0;
        SQLitePCL.sqlite3_stmt st;
        if (raw.sqlite3_prepare_v2(db, sql, out st) != 0) return false;
        try
        {
            int step = raw.sqlite3_step(st);
            if (step == RC_ROW) { v = raw.sqlite3_column_int64(st, 0); return true; }
            // DONE with no row is still success, with v left at 0.
            return step == RC_DONE;
        }
        finally { raw.sqlite3_finalize(st); }
    }

    /// A missing table is normal and counts as 0 rows.
    private static long CountOrZero(SQLitePCL.sqlite3 db, string table)
    {
        long n;
        if (!TryScalar(db,
            "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='" + Esc(table) + "';", out n) || n == 0)
            return 0;
        long c;
        // The name is bracketed, not escaped; only the fixed table names above are passed in. A
        // failing count is also reported as 0.
        return TryScalar(db, "SELECT count(*) FROM [" + table + "];", out c) ? c : 0;
    }

    // ------------------------------------------------------------------ safety score

    /// Decides accept/refuse for a promotion. candidate = the snapshot about to be promoted,
    /// baseline = the currently published .enc (null or unreadable = no baseline).
    /// Verdicts: RefuseCorrupt, AcceptNoBaseline, RefuseEmptyAgainstNonEmpty, RefuseShrunk, Accept.
    private static string Compare(ShapeInfo candidate, ShapeInfo baseline)
    {
        // The candidate gate comes first, so an unreadable or failing snapshot is refused even
        // when there is no baseline.
        if (candidate == null || !candidate.Readable || !candidate.Integrity) return "RefuseCorrupt";
        if (baseline == null || !baseline.Readable) return "AcceptNoBaseline";
        // A candidate with no rows in any of the four counted tables is refused if the baseline
        // has any.
        if (candidate.EmptyOfRows && !baseline.EmptyOfRows) return "RefuseEmptyAgainstNonEmpty";
        // Example: a baseline of 120 Bills refuses a candidate with fewer than 60. Below 50
        // baseline Bills this test is skipped, so small databases may shrink freely here.
        if (baseline.Bills >= BaselineBillsForRatio && candidate.Bills < baseline.Bills * MinBillsRatio) return "RefuseShrunk";
        // Example: a baseline of 1000 pages refuses a candidate under 300 pages. This applies
        // whatever the Bills count.
        if (baseline.Pages > 0 && candidate.Pages < baseline.Pages * MinPageRatio) return "RefuseShrunk";
        return "Accept";
    }

    private static bool IsRefusal(string verdict)
    {
        // Every verdict starting with "Refuse" is a refusal; the Accept verdicts are not.
        return verdict != null && verdict.StartsWith("Refuse", StringComparison.Ordinal);
    }

    // ------------------------------------------------------------ backup generations

    private static string GenPath(string enc, int i)
    {
        // Index 0 is plain ".bak"; 1..7 carry a numeric suffix.
        return i <= 0 ? enc + ".bak" : enc + ".bak." + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// Slides the .bak set one generation older BEFORE the candidate is published:
    ///   .bak -> .bak.1 -> ... -> .bak.7
    /// The oldest generation (.bak.7) is dropped, unless it is unreadable or holds more Bills than
    /// the incoming copy: then it is PINNED, moved aside to .bak.pin.<utc>.
    /// Returns whether the incoming Bills may become the new high-water record.
    private static bool RotateGenerations(string enc, long incomingBills, string key)
    {
        string oldest = GenPath(enc, MaxGenerations);
        if (File.Exists(oldest))
        {
            ShapeInfo old = Shape(oldest, key, false);
            // long.MaxValue forces the pin test below to be true.
            long oldBills = old.Readable ? old.Bills : long.MaxValue;
            // Pinning when the oldest copy holds more Bills keeps a larger history from being
            // rotated away by smaller promotions; an unreadable oldest copy counts as
            // long.MaxValue Bills, so it is always pinned, never deleted.
            bool pin = incomingBills < 0 || oldBills > incomingBills;
            if (pin)
            {
                string pinPath = enc + ".bak.pin." + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
                int n = 2;
                while (File.Exists(pinPath))
                {
                    // Split('~')[0] strips any earlier suffix, so a clash yields "<stamp>~2", then
                    // "<stamp>~3", rather than "<stamp>~2~3".
                    pinPath = pinPath.Split('~')[0] + "~" + n.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    n++;
                }
                File.Move(oldest, pinPath);
            }
            else File.Delete(oldest);
        }
        // Walks from the oldest slot down so each move lands in a slot already emptied: .bak.6 ->
        // .bak.7 first, .bak -> .bak.1 last. Walking upward would overwrite the generation about
        // to be moved.
        for (int i = MaxGenerations - 1; i >= 0; i--)
        {
            string from = GenPath(enc, i);
            if (!File.Exists(from)) continue;
            string to = GenPath(enc, i + 1);
            // Clears the target slot in case an earlier interrupted run left a file there.
            if (File.Exists(to)) File.Delete(to);
            File.Move(from, to);
        }
        long best = ReadBestBills(enc);
        // The caller uses this to decide whether to copy the new .enc to .enc.best. A negative
        // count never qualifies; with no record (-1) any count qualifies, and ties qualify, so
        // equal Bills refresh the copy.
        return incomingBills >= 0 && (best < 0 || incomingBills >= best);
    }

    /// Bills of the high-water record (<enc>.best + <enc>.best.json). -1 = unknown.
    private static long ReadBestBills(string enc)
    {
        try
        {
            string best = enc + ".best";
            string json = best + ".json";
            // The number counts only while the .best copy it describes also exists.
            if (!File.Exists(best) || !File.Exists(json)) return -1;
            string text = File.ReadAllText(json);
            int start = text.IndexOf("\"bills\":", StringComparison.Ordinal);
            if (start < 0) return -1;
            // 8 is the length of "bills": including both quotes and the colon. No whitespace may
            // follow the colon, which matches the format UpdateBest writes.
            start += 8;
            int end = start;
            while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '-')) end++;
            long bills;
            return long.TryParse(text.Substring(start, end - start), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out bills) ? bills : -1;
        }
        catch { return -1; }
    }

    /// Copies the published .enc to <enc>.best and records its Bills in <enc>.best.json.
    private static void UpdateBest(string enc, long bills)
    {
        try
        {
            string best = enc + ".best";
            string tmp = best + ".tmp";
            File.Copy(enc, tmp, true);
            // Copying to a temp name first and then replacing means .best is never left
            // half-written.
            if (File.Exists(best)) File.Replace(tmp, best, null);
            else File.Move(tmp, best);
            string json = best + ".json";
            File.WriteAllText(json, "{\"bills\":" + bills.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + ",\"utc\":\"" + DateTime.UtcNow.ToString("o") + "\"}");
        }
        catch (Exception ex)
        {
            // A failure here is only logged; the promotion has already succeeded.
            Console.Error.WriteLine("MatrixCrypto WARN: .enc.best update failed: " + ex.Message);
        }
    }

    /// Moves a refused work file (and its -wal/-shm/-journal) aside as .quarantine.<utc>,
    /// writes a diagnostic JSON beside it and an .alert file next to the work path.
    private static string QuarantineWork(string work, string verdict, ShapeInfo ws, ShapeInfo es)
    {
        string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", System.Globalization.CultureInfo.InvariantCulture);
        string q = work + ".quarantine." + stamp;
        File.Move(work, q);
        foreach (string sfx in new string[] { "-wal", "-shm", "-journal" })
            if (File.Exists(work + sfx)) File.Move(work + sfx, q + sfx);
        string json = "{\"reason\":\"watchdog " + verdict + "\",\"utc\":\"" + DateTime.UtcNow.ToString("o")
            + "\",\"work\":" + ws.ToJson() + ",\"enc\":" + (es == null ? "null" : es.ToJson()) + "}";
        File.WriteAllText(q + ".json", json, new System.Text.UTF8Encoding(false));
        string alert = work + ".alert";
        File.WriteAllText(alert, "watchdog " + verdict + " work=" + ws.ToJson() + " enc=" + (es == null ? "-" : es.ToJson())
            + " quarantine=" + Path.GetFileName(q), new System.Text.UTF8Encoding(false));
        return q;
    }

    // ------------------------------------------------------------------ mirror

    /// Fail-closed promotion of a plain snapshot. One file, every step gated.
    private static int Mirror(string snap, string enc, long seenBills, string key)
    {
        // Serialise: only one mirror run per .enc at a time.
        string lockPath = enc + ".mirror.lock";
        System.IO.FileStream alk;
        try { alk = new System.IO.FileStream(lockPath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None); }
        catch (System.IO.IOException) { TryDel(snap); MirrorLog(enc, "skipped: another mirror job is running"); return 0; }
        catch (System.UnauthorizedAccessException) { TryDel(snap); MirrorLog(enc, "skipped: mirror lock not writable"); return 0; }
        try
        {
            if (!File.Exists(snap)) { MirrorLog(enc, "failed: snapshot missing"); return Fail("mirror: snapshot missing"); }

            // Snapshot: byte-valid, with real content.
            ShapeInfo cand = Shape(snap, null, true);
            if (!cand.Readable || !cand.Integrity)
            {
                TryDel(snap);
                MirrorLog(enc, "failed: snapshot unreadable " + cand.ToJson());
                return Fail("mirror: snapshot unreadable");
            }

            // The currently published .enc is the baseline.
            ShapeInfo live = File.Exists(enc) ? Shape(enc, key, false) : null;
            string verdict;
            if (live != null && live.Readable) verdict = Compare(cand, live);
            else
            {
                // No readable baseline: judge against the high-water record and the caller's seen Bills.
                long shopMax = Math.Max(ReadBestBills(enc), seenBills);
                // Without a readable baseline, the larger of the recorded high-water Bills and the
                // caller's seenBills stands in. With shopMax 200, a candidate under 100 Bills is
                // refused; below 50 only an all-empty candidate is refused.
                if (shopMax > 0 && cand.EmptyOfRows) verdict = "RefuseEmptyAgainstNonEmpty";
                else if (shopMax >= BaselineBillsForRatio && cand.Bills < shopMax * MinBillsRatio) verdict = "RefuseShrunk";
                else verdict = "AcceptNoBaseline";
            }

            if (IsRefusal(verdict))
            {
                // Drop the snapshot; a refused snapshot is never promoted.
                TryDel(snap);
                MirrorLog(enc, "refused " + verdict + " snapshot=" + cand.ToJson() + " enc=" + (live != null ? live.ToJson() : "-")
                    + " seen=" + seenBills.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // 3 = refused by the safety score, with the .enc untouched; 2 comes from Fail and
                // means a hard error.
                return 3;   // distinct from 2 = hard error
            }

            // Encrypt to a TEMP name, verify that, and only then swap it into place.
            string tmp = enc + ".tmp." + System.Diagnostics.Process.GetCurrentProcess().Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Clears a leftover temp file from an earlier run with the same process id.
            TryDel(tmp);
            EncryptCore(snap, tmp, key);

            // The temp copy is verified before anything is rotated, so a failed encryption leaves
            // the .enc and every .bak untouched.
            if (!Verify(tmp, key)) { TryDel(tmp); TryDel(snap); MirrorLog(enc, "failed: verify(tmp)"); return Fail("mirror: verify(tmp) failed"); }

            bool adoptBest;
            if (File.Exists(enc))
            {
                adoptBest = RotateGenerations(enc, cand.Bills, key);   // enc.bak ... enc.bak.7
                // File.Replace moves the current .enc to .bak and puts tmp in its place; the
                // rotation above must have emptied .bak first.
                File.Replace(tmp, enc, enc + ".bak");
            }
            else
            {
                File.Move(tmp, enc);                                   // first ever promotion
                // On a first promotion the high-water record is adopted only when none exists yet,
                // so an existing higher record is not lowered.
                adoptBest = ReadBestBills(enc) < 0;
            }

            // Post-promotion proof: the file actually at <enc> still opens and is clean.
            if (!Verify(enc, key)) { MirrorLog(enc, "failed: verify(final)"); return Fail("mirror: verify(final .enc) failed"); }

            // The best copy is written only after the final verify passes, so .enc.best never
            // takes a file that failed it.
            if (adoptBest) UpdateBest(enc, cand.Bills);

            // The snapshot has been consumed.
            TryDel(snap);
            MirrorLog(enc, "ok bills=" + cand.Bills.ToString(System.Globalization.CultureInfo.InvariantCulture) + " verdict=" + verdict);
            return 0;
        }
        catch (Exception ex)
        {
            TryDel(snap);
            MirrorLog(enc, "failed: " + ex.GetType().Name + ": " + ex.Message);
            return Fail("mirror: " + ex.Message);
        }
        finally { try { alk.Dispose(); } catch { } }
    }


    private static void MirrorLog(string enc, string msg)
    {
        try
        {
            string log = enc + ".mirror.log";
            // Past 64 KiB the older half is dropped before appending. The cut is by characters, so
            // the first kept line may be partial.
            if (File.Exists(log) && new FileInfo(log).Length > 65536)
            {
                string t = File.ReadAllText(log);
                File.WriteAllText(log, t.Substring(t.Length / 2), new System.Text.UTF8Encoding(false));
            }
            File.AppendAllText(log,
                DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture) + " " + msg + Environment.NewLine,
                new System.Text.UTF8Encoding(false));
        }
        catch { }
        Console.Error.WriteLine("MatrixCrypto mirror: " + msg);
    }

    private static void ExecOk(SQLitePCL.sqlite3 db, string sql)
    {
        int rc = raw.sqlite3_exec(db, sql);
        if (rc != 0)
        {
            // Any statement mentioning "key" is masked so the key text never appears in an error
            // message.
            string shown = sql.IndexOf("key", StringComparison.OrdinalIgnoreCase) >= 0 ? "<statement with key>" : sql;
            throw new Exception("rc=" + rc + " (" + raw.sqlite3_errmsg(db).utf8_to_string() + ") on: " + shown);
        }
    }
    private static void ChkOpen(int rc, string what) { if (rc != 0) throw new Exception(what + " rc=" + rc); }
    private static void TryDel(string p) { try { if (File.Exists(p)) File.Delete(p); } catch { } }
    private static int Fail(string msg) { Console.Error.WriteLine("MatrixCrypto ERROR: " + msg); return 2; }

    private sealed class ShapeInfo
    {
        public bool Readable;
        public bool Integrity;
        public long Pages;
        public long Bills;
        public long Products;
        public long Customers;
        public long Daftar;

        public bool EmptyOfRows
        {
            // Zero or negative counts in all four tables count as empty; a missing table counts as
            // 0 via CountOrZero.
            get { return Bills <= 0 && Products <= 0 && Customers <= 0 && Daftar <= 0; }
        }

        public string ToJson()
        {
            System.Globalization.CultureInfo ic = System.Globalization.CultureInfo.InvariantCulture;
            return "{\"readable\":" + (Readable ? "true" : "false")
                + ",\"integrity\":" + (Integrity ? "true" : "false")
                + ",\"pages\":" + Pages.ToString(ic)
                + ",\"bills\":" + Bills.ToString(ic)
                + ",\"products\":" + Products.ToString(ic)
                + ",\"customers\":" + Customers.ToString(ic)
                + ",\"daftar\":" + Daftar.ToString(ic)
                + "}";
        }
    }
}
