namespace QuateFen.Domain.Contracting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// استحقاق إيجار الوحدات — منطق صافي بلا قاعدة بيانات.
    /// الشاشة بتختار بس — والتحقق والحساب هنا.
    /// </summary>
    public static class RentAccrual
    {
        /// <summary>قيود الإيجار المستحقة للترحيل (pending + DueDate &lt;= asOf)
        /// بترتيب تاريخي مستقر (DueDate ثم SeqNo).</summary>
        public static List<int> DueToPost(IEnumerable<RentLine> lines, DateTime asOf)
        {
            // A null sequence yields an empty list, and null entries are dropped inside the
            // filter. Both the due date and asOf are compared by date only, so a line due later on
            // the asOf day still counts.
            if (lines == null) return new List<int>();
            // Ties on the same due date are broken by SeqNo, so posting order stays the same from
            // run to run.
            return lines
                .Where(l => l != null && l.Kind == 3
                            && !l.Posted && l.Status == 0
                            && l.DueDate.Date <= asOf.Date)
                .OrderBy(l => l.DueDate.Date)
                .ThenBy(l => l.SeqNo)
                .Select(l => l.SeqNo)
                .ToList();
        }

        /// <summary>مستحقاية غير مسددة — قيد استحقاق معلّق لسه عليه مبلغ مدفوعش،
        /// ومترحّل أو موعده جه.</summary>
        public static bool IsCollectible(RentLine line, DateTime asOf)
        {
            // Unlike DueToPost, a posted line stays collectible whatever its due date, as long as
            // Amount is still above PaidAmount.
            if (line == null) return false;
            if (line.Kind != 3) return false;
            if (line.Status != 0) return false;
            // Overpaid lines (PaidAmount above Amount) count as settled, not as a negative
            // balance.
            if (line.Amount <= line.PaidAmount) return false;
            return line.Posted || line.DueDate.Date <= asOf.Date;
        }

        /// <summary>بوابة إنهاء عقد الإيجار: مينفعش الإنهاء ولا رد التأمين قبل نهاية المدة
        /// ولا لحد ما الإيجار يكون متحصّل كله ومفيش حاجة له. يرجع رسالة العربي عند المخالفة، وnull لو سليم.
        /// openUnpaidCycles = قيود استحقاق غير مسددة، pendingCheques = شيكات إيجار
        /// لسه تحت التحصيل، depositReceived/Refunded حالة التأمين عند المحاولة.</summary>
        public static string ValidateEnd(
            DateTime today,
            DateTime rentTo,
            int openUnpaidCycles,
            int pendingCheques,
            decimal depositReceived,
            decimal depositRefunded)
        {
            // The checks run in a fixed order and only the first failing one is reported. A lease
            // ending today passes this check because only the date parts are compared.
            if (today.Date < rentTo.Date)
                return "الإيجار لسه ماخلصش - نهاية المدة " + rentTo.Date.ToString("yyyy-MM-dd")
                     + ". الإنهاء ورد التأمين بعد نهاية المدة بس.";
            if (openUnpaidCycles > 0)
                return "الإيجار لسه عليه مستحقات (" + openUnpaidCycles + " دورة)"
                     + " - حصّل الإيجار المستحق الأول قبل الإنهاء.";
            if (pendingCheques > 0)
                return "الإيجار عليه شيك تحت التحصيل (" + pendingCheques + ")"
                     + " - حصّل الشيك الأول قبل الإنهاء.";
            // A zero deposit never trips this check, so a lease with no deposit can still be
            // ended.
            if (depositReceived > 0 && depositRefunded >= depositReceived)
                return "التأمين اترد بالفعل - مفيش حاجة تتردّ تاني.";
            return null;
        }

        /// <summary>المتبقي الواجب رده = التأمين المستلم - اللي اترد قبل كده (مش بالسالب).</summary>
        public static decimal DepositToRefund(decimal depositReceived, decimal depositRefunded)
        {
            // For example, received 1000 and refunded 1200 gives -200, which is clamped to 0.
            decimal left = depositReceived - depositRefunded;
            return left < 0 ? 0 : left;
        }

        /// <summary>قواعد التأمين لحظة الفتح:
        /// 1) التأمين بيتسلّم نقداً بس — الشيك مرفوض.
        /// 2) التأمين لازم يتسلّم بكامله يوم العقد، ومن غير تأمين المستلم لازم يكون صفر.
        /// يرجع رسالة الخطأ العربية، أو null لو مفيش مشكلة (صافي بلا قاعدة بيانات).</summary>
        public static string ValidateOpeningDeposit(decimal deposit, decimal receiveNow, string method)
        {
            if (deposit < 0) return "التأمين مينفعش يكون بالسالب.";
            if (receiveNow < 0) return "المبلغ المستلم مينفعش يكون بالسالب.";
            // A null or padded method is trimmed before the case-insensitive match, so " CHEQUE "
            // counts as a cheque.
            bool cheque = string.Equals((method ?? "").Trim(), "cheque",
                StringComparison.OrdinalIgnoreCase);
            // The cheque rule is skipped when there is no deposit, so any method is accepted with
            // zero received.
            if (deposit == 0)
            {
                if (receiveNow != 0)
                    return "مفيش تأمين على عقد الإيجار ده - المبلغ المستلم لازم يكون صفر.";
                return null;
            }
            if (cheque)
                return "تأمين الإيجار بيتسلّم نقداً بس - الشيك بيتحسب تحصيل على المحفظة"
                     + " والتأمين أمانة برّاها.";
            // The deposit must be received in full, so a partial amount such as 500 of 1000 is
            // rejected.
            if (receiveNow != deposit)
                return "التأمين (" + deposit + ") لازم يتسلّم كله يوم العقد"
                     + " - المستلم (" + receiveNow + ").";
            return null;
        }
    }
}
