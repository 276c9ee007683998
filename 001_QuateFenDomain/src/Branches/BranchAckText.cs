using System;

namespace QuateFen.Domain.Branches
{
    /// <summary>
    /// نص التوضيح اللي بيتعرض للمستخدم فوق حالة الفاتورة المرسلة لفرع تاني حسب
    /// رد السيرفر: اتسجّلت (success) أو اترفضت (failed) أو مش موجودة، وأي حالة
    /// تانية بتتعرض كانتظار.
    /// </summary>
    public static class BranchAckText
    {
        public enum State
        {
            Waiting = 0,
            Recorded = 1,
            Rejected = 2,
            Missing = 3
        }

        /// <summary>
        /// بيحدد حالة الـ ACK من الرد بتاع السيرفر. الحالة دي متفصلة عن النص
        /// المعروض عشان الشرط والعرض يفضلوا متسقين من غير تكرار.
        /// </summary>
        public static State StateOf(bool found, string status)
        {
            // Not found wins over any status.
            if (!found) return State.Missing;
            // Status is trimmed and compared in lower case, so "SUCCESS " maps to Recorded. Null,
            // empty and unknown values map to Waiting.
            switch ((status ?? "").Trim().ToLowerInvariant())
            {
                case "success": return State.Recorded;
                case "failed": return State.Rejected;
                default: return State.Waiting;
            }
        }

        /// <summary>
        /// النص اللي بيتعرض تحت حالة الفاتورة. العربي افتراضي والإنجليزي بالبراميتر
        /// english، مع رقم الفاتورة في الفرع لو اتسجلت، والسبب لو الفرع رفضها،
        /// والانتظار لكل الحالات اللي مالهاش رسالة مخصوصة هنا.
        /// </summary>
        public static string Text(bool found, string status, int? newInvoiceId, string error, bool english = false)
        {
            switch (StateOf(found, status))
            {
                case State.Recorded:
                    if (!newInvoiceId.HasValue)
                        return english ? "Recorded at the branch" : "اتسجّلت في الفرع";
                    return english
                        ? "Recorded at the branch as invoice #" + newInvoiceId.Value
                        : "اتسجّلت في الفرع برقم " + newInvoiceId.Value;
                case State.Rejected:
                    // A blank error is shown as an explicit "no reason" text instead of an empty
                    // suffix.
                    string reason = string.IsNullOrWhiteSpace(error) ? (english ? "no reason given" : "من غير سبب") : error.Trim();
                    return english ? "Rejected by the branch: " + reason : "الفرع رفضها: " + reason;
                case State.Missing:
                    return english ? "Not found on the server" : "مش موجودة على السيرفر";
                default:
                    return english ? "Waiting for the branch PC (it is kept, not lost)" : "مستنية جهاز الفرع (محفوظة ومش هتضيع)";
            }
        }
    }
}
