using System;
using System.Globalization;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// معنى "مفيش ولا حركة في الفترة دي" في كشف الحساب: بنقول للمستخدم اللي فعلاً
    /// متسجّل في الكاش على الموبايل، ونقترح التحديث من السيرفر أو تغيير الفترة.
    ///
    /// الدالة دي بتقرّر اللي تتعرض وبس — مفيش تغيير في أي حاجة متسجّلة.
    /// </summary>
    public static class StatementPeriodHint
    {
        /// <summary>نص الرسالة — أو فاضي لو ما فيه ما يتقال.</summary>
        public static string Build(
            bool isSupplier,
            int totalRows,
            DateTime? firstRow,
            DateTime? lastRow,
            DateTime from,
            DateTime to,
            int rowsInPeriod = 0)
        {
            // في حركات جوّه الفترة: مفيش رسالة.
            if (rowsInPeriod > 0) return string.Empty;

            var who = isSupplier ? "للمورد ده" : "للعميل ده";
            var whoShort = isSupplier ? "المورد ده" : "العميل ده";

            // A missing first or last date is treated like an empty cache, even when the count is
            // positive.
            if (totalRows <= 0 || firstRow == null || lastRow == null)
                return "مفيش ولا حركة " + who + " في الكاش اللي على الموبايل. "
                    + "لو الديسكتوب فيه حركات اضغط «" + "🔄 تحديث من السيرفر"
                    + "» — ولو لسه مش ظاهرة يبقى الديسكتوب ما بعتهاش "
                    + "(اتأكد إنه شغّال ومتزامن).";

            var lastStr = lastRow.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            var firstStr = firstRow.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            var totalStr = totalRows.ToString(CultureInfo.InvariantCulture);

            // Only dates are compared, so a row late on the day before from still counts as before
            // the period.
            if (lastRow.Value.Date < from.Date)
                return "آخر حركة " + who + " على الموبايل بتاريخ "
                    + lastStr + " (قبل الفترة دي) — عنده " + totalStr
                    + " حركة في الكاش. لو الديسكتوب فيه حركات أحدث اضغط «"
                    + "🔄 تحديث من السيرفر" + "» — ولو لسه مش ظاهرة يبقى الديسكتوب "
                    + "ما بعتهاش (اتأكد إنه شغّال ومتزامن).";

            if (firstRow.Value.Date > to.Date)
                return "أول حركة " + who + " على الموبايل بتاريخ "
                    + firstStr + " (بعد الفترة دي) — غيّر الفترة.";

            // Reached when the cached rows cover the period's dates, yet none fall inside it.
            return "حركات " + whoShort + " على الموبايل (" + totalStr + " حركة) "
                + "بين " + firstStr + " و" + lastStr + " لكن مفيش ولا واحدة جوّه الفترة دي — غيّر الفترة.";
        }
    }
}
