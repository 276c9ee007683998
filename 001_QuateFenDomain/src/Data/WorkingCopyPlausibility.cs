namespace QuateFen.Domain.Data
{
    /// <summary>What a database currently claims to hold — the subset of columns that are comparable
    /// across two otherwise unlike files. Bills and the three business lists together let the
    /// comparator tell "something was just deleted" from "this whole file is an empty shell".</summary>
    public sealed class DbShape
    {
        public bool Readable { get; set; }
        public bool IntegrityOk { get; set; }
        public long PageCount { get; set; }
        public long Bills { get; set; }
        public long Products { get; set; }
        public long Customers { get; set; }
        public long DaftarToDays { get; set; }
        /// <summary>
        /// Treated as empty only when all four counts are zero or below.
        /// </summary>
        public bool IsEmptyOfRows => Bills <= 0 && Products <= 0 && Customers <= 0 && DaftarToDays <= 0;
        public override string ToString()
            => string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "pages={0} bills={1} products={2} customers={3} daftar={4} integrity={5} readable={6}",
                PageCount, Bills, Products, Customers, DaftarToDays, IntegrityOk, Readable);
    }

    /// <summary>A pure decision about whether an incoming working copy is consistent enough versus
    /// the copy already on this device to be promoted over it — the write-direction twin of
    /// <see cref="RestorePolicy"/>.</summary>
    public static class WorkingCopyPlausibility
    {
        /// <summary>A candidate whose file is below this fraction of the baseline's page count looks
        /// like a copy that was cut short rather than one where rows were deleted.</summary>
        public const double MinPageRatio = 0.30;

        /// <summary>Below this baseline Bills count the Bills ratio check is skipped; the empty and
        /// page-ratio tests still apply.</summary>
        public const long BaselineBillsForRatio = 50;

        /// <summary>A candidate carrying less than this fraction of the baseline's Bills rows is
        /// treated as a wipe, not a delete.</summary>
        public const double MinBillsRatio = 0.50;

        /// <summary>
        /// The order matters. A candidate that is corrupt is refused even when there is no
        /// baseline. A missing or unreadable baseline accepts anything readable, and only after
        /// that do the shrink tests run.
        /// </summary>
        public static PlausibilityVerdict Compare(DbShape candidate, DbShape baseline)
        {
            if (candidate == null || !candidate.Readable || !candidate.IntegrityOk)
                return PlausibilityVerdict.RefuseCorrupt;
            if (baseline == null || !baseline.Readable)
                return PlausibilityVerdict.AcceptNoBaseline;

            // An empty candidate may still replace an empty baseline, so a fresh device can keep
            // receiving copies.
            if (candidate.IsEmptyOfRows && !baseline.IsEmptyOfRows)
                return PlausibilityVerdict.RefuseEmptyAgainstNonEmpty;

            // With a baseline of 100 bills, a candidate holding 49 is refused and one holding 50
            // passes. A baseline under 50 bills skips this test.
            if (baseline.Bills >= BaselineBillsForRatio && candidate.Bills < baseline.Bills * MinBillsRatio)
                return PlausibilityVerdict.RefuseShrunk;
            // The page test runs even when the bills test passes. With 1000 baseline pages, fewer
            // than 300 pages is refused. A baseline page count of 0 disables this test.
            if (baseline.PageCount > 0 && candidate.PageCount < baseline.PageCount * MinPageRatio)
                return PlausibilityVerdict.RefuseShrunk;

            return PlausibilityVerdict.Accept;
        }

        /// <summary>True for every verdict <see cref="Compare"/> returns that <b>must</b> stop the
        /// promotion and leave the previous destination file untouched.</summary>
        public static bool IsRefusal(PlausibilityVerdict v)
            => v == PlausibilityVerdict.RefuseCorrupt
            || v == PlausibilityVerdict.RefuseEmptyAgainstNonEmpty
            || v == PlausibilityVerdict.RefuseShrunk;

        /// <summary>
        /// Tolerates null shapes so it can explain RefuseCorrupt and AcceptNoBaseline without
        /// throwing. Unlisted verdicts fall back to the enum name.
        /// </summary>
        public static string Explain(PlausibilityVerdict v, DbShape candidate, DbShape baseline)
        {
            string c = candidate == null ? "(مش موجودة)" : candidate.Bills.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string b = baseline == null ? "(مش موجود)" : baseline.Bills.ToString(System.Globalization.CultureInfo.InvariantCulture);
            switch (v)
            {
                case PlausibilityVerdict.Accept:
                    return "النسخة الواردة معقولة (فواتيرها " + c + " مقابل " + b + " في المرجع).";
                case PlausibilityVerdict.AcceptNoBaseline:
                    return "مفيش مرجع للمقارنة — النسخة الواردة اتقبلت بلا فحص معقولية (فواتيرها " + c + ").";
                case PlausibilityVerdict.RefuseCorrupt:
                    return "النسخة الواردة نفسها مش مقروءة أو فحص السلامة فشل — ممنوع تدهس المرجع (" + b + " فاتورة).";
                case PlausibilityVerdict.RefuseEmptyAgainstNonEmpty:
                    return "النسخة الواردة بلا أي بيانات (فواتير " + c + ") والمرجع فيه " + b + " فاتورة — ده الشكل بالظبط اللي بيمسح بيانات المحل، اترفضت.";
                case PlausibilityVerdict.RefuseShrunk:
                    return "النسخة الواردة انكمشت أكتر من الحد (فواتير " + c + " مقابل " + b + " · صفحات "
                        + (candidate?.PageCount ?? 0).ToString(System.Globalization.CultureInfo.InvariantCulture) + " مقابل "
                        + (baseline?.PageCount ?? 0).ToString(System.Globalization.CultureInfo.InvariantCulture) + ") — اترفضت.";
                default:
                    return v.ToString();
            }
        }
    }
}
