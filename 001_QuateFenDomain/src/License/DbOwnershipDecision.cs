using System;
using QuateFen.Domain.Mobile;

namespace QuateFen.Domain.License
{
    /// <summary>
    /// Verdict of the DB ownership guards, which compare the serial a
    /// database was stamped with against the serial in use.
    /// </summary>
    public enum DbOwnershipVerdict
    {
        /// <summary>Same tenant, or nothing to compare — no guard.</summary>
        Allow,
        /// <summary>Different tenant (another branch).</summary>
        Block,
        /// <summary>Ownership cannot be decided because a stamp or serial is missing.</summary>
        Unknown
    }

    /// <summary>
    /// Message is empty for Allow; callers should not rely on it then.
    /// </summary>
    public sealed class DbOwnershipDecision
    {
        public DbOwnershipVerdict Verdict { get; set; }

        /// <summary>
        /// Unknown never blocks sync; only a proven mismatch does.
        /// </summary>
        public bool BlocksSync => Verdict == DbOwnershipVerdict.Block;

        public bool NeedsConfirmation { get; set; }

        public string Message { get; set; } = string.Empty;
    }

    /// <summary>
    /// Pure decisions for (a) starting a sync and (b) saving setup against a
    /// database that may belong to another branch.
    /// </summary>
    public static class DbOwnershipPolicy
    {
        /// <summary>The operator's confirm phrase — exact Arabic, not case-folded.</summary>
        public const string ConfirmPhrase = "القاعدة دي لنفس المحل";

        /// <summary>
        /// A serial made only of whitespace or invisible marks counts as missing.
        /// </summary>
        static bool Known(string s) => !string.IsNullOrWhiteSpace(ActivationFlowPolicy.NormalizeSerial(s));

        /// <summary>
        /// Sync start: the opened DB's stamped serial against the licensed
        /// serial. Block ⇒ the database holds another branch's data and its
        /// sync must not start.
        /// </summary>
        public static DbOwnershipDecision EvaluateSyncStart(string dbStampedSerial, string licensedSerial)
        {
            // Missing stamp or serial yields Unknown, which lets sync run.
            if (!Known(dbStampedSerial) || !Known(licensedSerial))
                return new DbOwnershipDecision
                {
                    Verdict = DbOwnershipVerdict.Unknown,
                    Message = "ملكية القاعدة مش معروفة (مفيش ختم أو سيريال ترخيص) — المزامنة شغّالة عادي.",
                };
            // Compared after normalization, so formatting differences never block.
            if (TenantSlotPolicy.IsSameTenant(dbStampedSerial, licensedSerial))
                return new DbOwnershipDecision { Verdict = DbOwnershipVerdict.Allow };

            return new DbOwnershipDecision
            {
                Verdict = DbOwnershipVerdict.Block,
                Message = "القاعدة دي مسجّلة لسيريال تاني غير ترخيص الجهاز ده ⇒ المزامنة مع السيرفر واقفة عشان ماتخلطش بيانات محلين.\n"
                    + "البيع والشغل على الجهاز شغّالين عادي. لو ده فرع تاني: ماتستخدمش نفس القاعدة — كلّم راميكو لإعداد الفرع."
            };
        }

        /// <summary>
        /// Setup save: the incoming serial against the DB already open. Allowed
        /// when the DB has no bills, a serial is missing, or both serials are
        /// the same tenant; otherwise blocked until the operator types the
        /// confirm phrase.
        /// </summary>
        public static DbOwnershipDecision EvaluateSetupSave(string dbStampedSerial, string incomingSerial, bool dbHasBills)
        {
            // Missing information allows the save; only a known mismatch on a database with bills
            // is blocked.
            if (!dbHasBills || !Known(dbStampedSerial) || !Known(incomingSerial)
                || TenantSlotPolicy.IsSameTenant(dbStampedSerial, incomingSerial))
                return new DbOwnershipDecision { Verdict = DbOwnershipVerdict.Allow };

            // Block here can be lifted by the confirm phrase, unlike the sync-start block.
            return new DbOwnershipDecision
            {
                Verdict = DbOwnershipVerdict.Block,
                NeedsConfirmation = true,
                Message = "القاعدة المفتوحة فيها فواتير ومسجّلة لسيريال تاني.\n"
                    + "لو ده **نفس المحل** والسيريال اتغيّر (إعادة إصدار) اكتب بالظبط: «" + ConfirmPhrase + "».\n"
                    + "لو ده **محل أو فرع تاني**: ماتكمّلش — المحل التاني لازم قاعدة لوحده، وإلا هتتخلط بيانات المحلين."
            };
        }

        /// <summary>Exact-phrase gate — surrounding whitespace is trimmed, no case folding.</summary>
        public static bool IsConfirmPhrase(string typed) =>
            string.Equals((typed ?? string.Empty).Trim(), ConfirmPhrase, StringComparison.Ordinal);
    }
}
