using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Documents
{
    /// <summary>فاتورة عادية في الوردية المفتوحة ساعتها — بنختار منها فاتورة التعديل.</summary>
    public sealed class EditFlowBill
    {
        public int Id { get; set; }
        public decimal Total { get; set; }
        public int ShiftId { get; set; }
        public System.DateTime Time { get; set; }
    }

    /// <summary>اللي بنعرفه ساعة فتح الفاتورة للتعديل: عكسية الإلغاء + وردية الإلغاء + وقت الإلغاء بالظبط.</summary>
    public sealed class EditFlowContext
    {
        /// <summary>
        /// Id of the contra invoice written by the void; the replacement must come after it.
        /// </summary>
        public int ContraDocId { get; set; }
        public int ShiftId { get; set; }
        public System.DateTime VoidedAt { get; set; }
    }

    /// <summary>استهداف فاتورة التعديل وكود السبب (edit/delete).</summary>
    public static class DocumentEditFlow
    {
        /// <summary>فاتورة التعديل بالذات: أول فاتورة بإجمالي موجب في نفس الوردية، id أكبر من العكسية، ووقتها من بعد الإلغاء. ترجع null لو مفيش.</summary>
        public static int? PickReplacement(EditFlowContext ctx, IEnumerable<EditFlowBill> billsAfter)
        {
            if (ctx == null || billsAfter == null) return null;
            // All four conditions must hold; the lowest qualifying Id wins, so a later unrelated
            // sale in the same shift is not picked.
            var pick = billsAfter
                .Where(b => b != null
                    && b.Id > ctx.ContraDocId
                    && b.Total > 0
                    && b.ShiftId == ctx.ShiftId
                    && b.Time >= ctx.VoidedAt)
                .OrderBy(b => b.Id)
                .FirstOrDefault();
            return pick == null ? (int?)null : pick.Id;
        }

        /// <summary>كود السبب: "edit" لما زر "تعديل" اتداس، و"delete" لغير كده.</summary>
        public static string ReasonCode(bool forEdit)
        {
            return forEdit ? "edit" : "delete";
        }
    }
}
