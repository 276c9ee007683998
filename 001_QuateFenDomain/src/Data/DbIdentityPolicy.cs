using System;
using System.Globalization;
using System.Text;

namespace QuateFen.Domain.Data
{
    /// <summary>The snapshot of every piece of evidence about which database a machine turning on
    ///          SHOULD be using.  It is DATA only; all the deciding is in
    ///          <see cref="DbIdentityPolicy"/>, so the callers cannot disagree.</summary>
    public sealed class DbIdentityEvidence
    {
        /// <summary>
        /// The data flags are filled by the caller; this class never reads the filesystem.
        /// </summary>
        public bool WorkExists { get; set; }          // Matrix_WAL.db present
        public long WorkBytes { get; set; }
        public bool WorkHeaderIsSqlite { get; set; }   // "SQLite format 3"
        public bool EncExists { get; set; }           // Matrix_WAL.db.enc present
        public long EncBytes { get; set; }
        public bool EncBakExists { get; set; }        // .db.enc.bak
        public bool PreEncryptBakExists { get; set; } // pre-encryption-*.db BESIDE the DB
        public bool DirtyMarkerExists { get; set; }   // a past non-clean session
        public bool SeenMarkerExists { get; set; }
        public long SeenBills { get; set; }
        public int ProgramFolderBackups { get; set; }
        public int LocalAppDataBackups { get; set; }   // APP_BACKUP_DIR
        public int SiblingBackups { get; set; }        // backup SHARE ('BckupSales')
        public bool QuarantineOrRetiredExists { get; set; }
        public bool CryptoExeExists { get; set; }      // MatrixCrypto.exe locatable
        public bool EncFlagOn { get; set; }            // Env.LocalEncryptionEnabled

        /// <summary>True when there is ANY sign that this machine has been a sales terminal before —
        ///          such a machine must never be treated as a fresh install.</summary>
        public bool HasAnyHistory =>
            EncExists || EncBakExists || PreEncryptBakExists || DirtyMarkerExists || SeenMarkerExists ||
            ProgramFolderBackups > 0 || LocalAppDataBackups > 0 || SiblingBackups > 0 || QuarantineOrRetiredExists;
    }

    /// <summary>
    /// Which situation a machine turning on is in.
    /// </summary>
    public enum DbIdentity
    {
        /// <summary>No database, seen or unseen. The ONLY situation that deserves a new empty shop.</summary>
        FreshInstall,

        /// <summary>A real sales terminal is here but its working DB is not readable.
        ///          Recover / encrypt — never create.</summary>
        ExistingNeedsRecovery,

        /// <summary>A database is present and usable. Never reset, recreate or re-seed.</summary>
        ExistingUsable,

        /// <summary>Genuinely ambiguous: the working file exists but is unreadable and there is NO history.
        ///          Could be a fresh machine whose install half-failed, or a shop that lost its file.
        ///          Asking the OWNER is cheap; choosing wrongly is not reversible.</summary>
        Ambiguous,
    }

    public static class DbIdentityPolicy
    {
        public static DbIdentity Decide(DbIdentityEvidence e)
        {
            if (e == null) throw new ArgumentNullException("e");

            if (e.WorkExists)
            {
                // Usable needs both a non-empty file and the SQLite header; either alone falls
                // through.
                if (e.WorkBytes > 0 && e.WorkHeaderIsSqlite) return DbIdentity.ExistingUsable;
                // Ambiguous is returned only when the working file exists; without one, no history
                // means FreshInstall.
                if (!e.HasAnyHistory) return DbIdentity.Ambiguous;   // unreadable, nothing else known
                return DbIdentity.ExistingNeedsRecovery;
            }
            // No working file, but an encrypted one exists — recoverable, never recreate.
            if (e.EncExists)
            {
                // A 0-byte .enc can NOT be decrypted — propose restoring over it.
                if (e.EncBytes <= 0) return DbIdentity.ExistingNeedsRecovery;
                // Decrypting needs the helper to be locatable and encryption to be enabled.
                if (!e.CryptoExeExists
                    || !e.EncFlagOn)
                    return DbIdentity.ExistingNeedsRecovery;
                return DbIdentity.ExistingUsable;
            }
            // FreshInstall is reachable only with no working file, no .enc and no trace of
            // history.
            if (!e.HasAnyHistory) return DbIdentity.FreshInstall;

            // History but no database at all: recover, never start an empty one.
            return DbIdentity.ExistingNeedsRecovery;
        }

        /// <summary>Why this machine is in its situation, in plain Arabic, for the dialog that the choice is wrapped in.</summary>
        public static string Explain(DbIdentityEvidence e)
        {
            if (e == null) throw new ArgumentNullException("e");
            // The text follows Decide, so the dialog and the gate cannot give different answers.
            DbIdentity d = Decide(e);
            var b = new StringBuilder();
            switch (d)
            {
                case DbIdentity.FreshInstall:
                    b.Append("تثبيت جديد: مفيش قاعدة ولا أي أثر لقاعدة قديمة على الجهاز.");
                    break;
                case DbIdentity.ExistingUsable:
                    // Usable with no working file can only come from the .enc branch, so the
                    // encrypted wording applies there.
                    b.Append(e.WorkExists
                        ? "قاعدة شغّالة موجودة وهيدرها سليم (" + e.WorkBytes.ToString(CultureInfo.InvariantCulture) + " بايت)."
                        : "القاعدة مشفَّرة (" + e.EncBytes.ToString(CultureInfo.InvariantCulture) + " بايت) والمساعد موجود — هتتفكّ.");
                    break;
                case DbIdentity.Ambiguous:
                    b.Append("نسخة شغّالة تالفة (").Append(e.WorkBytes.ToString(CultureInfo.InvariantCulture))
                     .Append(" بايت) ومفيش أي أثر تاريخ — محتاج قرارك.");
                    break;
                default: // ExistingNeedsRecovery
                    b.Append("المحل ده شغّال هنا قبل كده لكن القاعدة مش مقروءة: ")
                     .Append(HistorySummary(e))
                     .Append(" ⇒ ممنوع نبدأ قاعدة فاضية.");
                    break;
            }
            return b.ToString();
        }

        private static string HistorySummary(DbIdentityEvidence e)
        {
            var parts = new StringBuilder();
            void Add(string s) { if (parts.Length > 0) parts.Append(" · "); parts.Append(s); }
            if (e.WorkExists && e.WorkBytes == 0) Add("الملف الشغّال 0 بايت");
            else if (e.WorkExists && !e.WorkHeaderIsSqlite) Add("الملف الشغّال مش قاعدة SQLite (مشفَّر؟)");
            if (e.EncExists) Add(e.EncBytes > 0
                ? "ملف مشفَّر " + e.EncBytes.ToString(CultureInfo.InvariantCulture) + " بايت"
                : "ملف مشفَّر 0 بايت");
            if (e.EncExists && !e.CryptoExeExists) Add("مساعد التشفير ناقص");
            if (e.EncExists && !e.EncFlagOn) Add("علم التشفير مطفي");
            if (e.EncBakExists) Add("نسخة مشفَّرة سابقة");
            if (e.PreEncryptBakExists) Add("نسخة ما قبل التشفير");
            if (e.DirtyMarkerExists) Add("علامة جلسة ما خلصتش");
            if (e.SeenMarkerExists) Add("آخر مرة كانت القاعدة فيها " + e.SeenBills.ToString(CultureInfo.InvariantCulture) + " فاتورة");
            // SiblingBackups and QuarantineOrRetiredExists count as history but are not listed, so
            // the summary can read "no details" while recovery is still required.
            if (e.ProgramFolderBackups > 0) Add(e.ProgramFolderBackups.ToString(CultureInfo.InvariantCulture) + " نسخة احتياطية في فولدر البرنامج");
            if (e.LocalAppDataBackups > 0) Add(e.LocalAppDataBackups.ToString(CultureInfo.InvariantCulture) + " نسخة احتياطية في بيانات المستخدم");
            return parts.Length > 0 ? parts.ToString() : "مفيش تفاصيل";
        }
    }
}
