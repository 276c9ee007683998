using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QuateFen.Domain.Documents
{
    /// <summary>شريط التصفية فوق شاشة تاريخ الحذف: كل قيمة «الكل» بتتسجّل null.</summary>
    public sealed class DeletedDocumentsFilter
    {
        public string Kind { get; set; }       // كود النوع من DocumentVoidSchema.KindCode
        public string State { get; set; }      // Voided | Restored
        public string Approver { get; set; }   // اسم المصرّح بالاسم (المدوّن به، مش بكود الصلاحية)
        public DateTime? From { get; set; }    // تاريخ (يوم كامل تلقائيًا)
        public DateTime? To { get; set; }      // تاريخ (يوم كامل تلقائيًا)
    }

    /// <summary>إجماليات الشريط على الصفوف اللي عدّت التصفية.</summary>
    public sealed class DeletedDocumentsSummary
    {
        public int Total { get; set; }
        public int Voided { get; set; }
        public int Restored { get; set; }
        public int Mismatch { get; set; }
        public int NotChecked { get; set; }
    }

    public static class DeletedDocumentsView
    {
        /// <summary>تطبيق التصفية: الأحدث أولاً ثابتًا (Time ثم Id).</summary>
        public static IReadOnlyList<DeletedDocumentRow> Apply(IEnumerable<DeletedDocumentRow> rows, DeletedDocumentsFilter filter)
        {
            // A null source yields an empty list instead of throwing, so the screen can bind
            // straight to the result.
            if (rows == null) return Array.Empty<DeletedDocumentRow>();
            // A null filter behaves like all fields set to "all".
            var f = filter ?? new DeletedDocumentsFilter();
            var kind = Clean(f.Kind);
            var state = Clean(f.State);
            var approver = Clean(f.Approver);
            // From is truncated to midnight so the whole start day is included whatever time was
            // picked.
            DateTime? from = f.From.HasValue ? (DateTime?)f.From.Value.Date : null;
            // To becomes an exclusive bound at the next midnight, so a To of the 5th keeps rows up
            // to 23:59:59 on the 5th.
            DateTime? toExclusive = f.To.HasValue ? (DateTime?)f.To.Value.Date.AddDays(1) : null;

            return rows
                .Where(r => r != null)
                .Where(r => kind == null || string.Equals(Clean(r.DocKind), kind, StringComparison.OrdinalIgnoreCase))
                .Where(r => state == null || string.Equals(Clean(r.State), state, StringComparison.OrdinalIgnoreCase))
                .Where(r => approver == null || string.Equals(Clean(r.ApprovedBy), approver, StringComparison.Ordinal))
                .Where(r => !from.HasValue || r.Time >= from.Value)
                .Where(r => !toExclusive.HasValue || r.Time < toExclusive.Value)
                .OrderByDescending(r => r.Time)
                .ThenByDescending(r => r.Id)
                .ToList();
        }

        /// <summary>زرار الاستعادة يظهر بس لما الصف State = "voided" ومفيش فاتورة تعديل بدلها، ونوع المستند من الأنواع اللي بتتستعاد.</summary>
        public static bool CanRestore(DeletedDocumentRow row)
        {
            if (row == null) return false;
            // An edited document already has a replacement invoice, so restoring it as well would
            // count it twice.
            return string.Equals(Clean(row.State), "voided", StringComparison.OrdinalIgnoreCase)
                && !row.ReplacementDocId.HasValue
                && (string.Equals(Clean(row.DocKind), DocumentVoidSchema.KindCode(VoidDocumentKind.Sale), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Clean(row.DocKind), DocumentVoidSchema.KindCode(VoidDocumentKind.Purchase), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Clean(row.DocKind), DocumentVoidSchema.KindCode(VoidDocumentKind.SalesReturn), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Clean(row.DocKind), DocumentVoidSchema.KindCode(VoidDocumentKind.PurchaseReturn), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Clean(row.DocKind), DocumentVoidSchema.KindCode(VoidDocumentKind.Expense), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>القيمة المخزنة -> حالة الفحص. الفاضي = مش متفحص، "ok" = سليم، أي حاجة تانية = تحذير صريح.</summary>
        public static DeletedDocumentCheck CheckOf(string stored)
        {
            // Whitespace-only values count as not checked, the same as null.
            var s = Clean(stored);
            if (s == null) return DeletedDocumentCheck.NotChecked;
            return string.Equals(s, "ok", StringComparison.OrdinalIgnoreCase)
                ? DeletedDocumentCheck.Ok
                : DeletedDocumentCheck.Mismatch;
        }

        /// <summary>زوج الرصيد (قبل ← بعد) للعرض؛ لو ناقص قيمة يرجع "—".</summary>
        public static string BalanceText(decimal? before, decimal? after)
        {
            // Both values must be present; a half pair shows the dash rather than a misleading
            // arrow.
            if (before.HasValue && after.HasValue) return Num(before.Value) + " ← " + Num(after.Value);
            return "—";
        }

        /// <summary>إجماليات الشريط: العدد الكلي، المحذوفة والمرجعة، واللي عندها تحذير أو لسه مش متفحصة.</summary>
        public static DeletedDocumentsSummary Summarize(IEnumerable<DeletedDocumentRow> rows)
        {
            var s = new DeletedDocumentsSummary();
            foreach (var r in (rows ?? Enumerable.Empty<DeletedDocumentRow>()).Where(x => x != null))
            {
                s.Total++;
                // Any state other than "restored", including empty or unknown, is counted as
                // voided, so Voided plus Restored always equals Total.
                if (string.Equals(Clean(r.State), "restored", StringComparison.OrdinalIgnoreCase)) s.Restored++;
                else s.Voided++;
                var check = CheckOf(r.CheckResult);
                if (check == DeletedDocumentCheck.Mismatch) s.Mismatch++;
                else if (check == DeletedDocumentCheck.NotChecked) s.NotChecked++;
            }
            return s;
        }

        /// <summary>
        /// Invariant culture with at most two decimals, e.g. 1234.5 prints as "1,234.5".
        /// </summary>
        private static string Num(decimal v) { return v.ToString("#,0.##", CultureInfo.InvariantCulture); }

        /// <summary>الفاضي يبقى null عشان الفلتر يتعامل معاه كأنه "الكل".</summary>
        private static string Clean(string s)
        {
            if (s == null) return null;
            s = s.Trim();
            return s.Length == 0 ? null : s;
        }
    }
}
