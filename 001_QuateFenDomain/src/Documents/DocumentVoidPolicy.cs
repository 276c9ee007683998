/*
 * Decides whether a document may be voided or a voided one restored, and validates the note
 * entered with a void. Callers fill a VoidCandidate or RestoreCandidate with facts already looked
 * up. EvaluateVoid or EvaluateRestore then walks fixed checks in order. It returns the first
 * refusal as a VoidDecision with a stable code and a user-facing message, or an allowed decision
 * when no check applies. CheckNote and KindLabel supply note validation and display names.
 */
using System;

namespace QuateFen.Domain.Documents
{
    /// <summary>
    /// Input to EvaluateVoid; each flag or count below triggers at most one refusal.
    /// </summary>
    public sealed class VoidCandidate
    {
        public VoidDocumentKind Kind { get; set; }
        public bool ActorHasPermission { get; set; }
        public bool ShiftOpen { get; set; }
        public bool JournalRowsLocated { get; set; }
        public bool AlreadyVoided { get; set; }
        public bool IsContraDocument { get; set; }
        public bool IsCheque { get; set; }
        public bool HasShipment { get; set; }
        public bool IsInstallment { get; set; }
        /// <summary>
        /// Read only together with IsInstallment; a positive count selects the
        /// installment_collected refusal instead of the general installment one.
        /// </summary>
        public int CollectedInstallments { get; set; }
        public int LinkedReturnsCount { get; set; }
        public int LaterPaymentsCount { get; set; }
        public bool PartyIsCombined { get; set; }
        /// <summary>
        /// Whitespace-only counts as empty, and the name is trimmed before it goes into the refusal
        /// message.
        /// </summary>
        public string ShortStockItemName { get; set; }   // non-empty = can't reverse
        public bool IsLoanInstallmentExpense { get; set; }
        public bool IsSalaryAdvanceExpense { get; set; }
        public bool IsMobileOrigin { get; set; }
        public bool PaidByWalletOrBank { get; set; }
        public bool HasAssembledItems { get; set; }
    }

    public sealed class RestoreCandidate
    {
        public VoidDocumentKind Kind { get; set; }
        public bool ActorHasPermission { get; set; }
        public bool ShiftOpen { get; set; }
        /// <summary>
        /// EvaluateRestore refuses only the Restored state; any other state passes that check.
        /// </summary>
        public VoidRecordState State { get; set; }
        public VoidReason Reason { get; set; }
        public bool HasReplacement { get; set; }          // a replacement document was made for the record
        public string ShortStockItemName { get; set; }
        public bool OriginalDocumentVoided { get; set; }  // return whose parent invoice is voided
    }

    /// <summary>
    /// Result of both evaluations; an allowed decision carries an empty Code and Message.
    /// </summary>
    public sealed class VoidDecision
    {
        public bool Allowed { get; set; }
        public string Code { get; set; }                  // machine reason, stable
        public string Message { get; set; }               // user-facing text
    }

    public static class DocumentVoidPolicy
    {
        /// <summary>
        /// Suffix appended to the mobile-origin refusal message.
        /// </summary>
        private const string NotInThisVersion = " لسه مش متاح في النسخة دي.";
        public const int MaxNoteLength = 300;
        public const int MinNoteLetters = 3;

        /// <summary>
        /// Checks run top to bottom and the first match wins, so a document with several problems
        /// reports only the earliest. Permission and already-voided come first, and contra
        /// documents are refused before the shift or journal-row checks.
        /// </summary>
        public static VoidDecision EvaluateVoid(VoidCandidate c)
        {
            if (c == null) return No("invalid", "بيانات المستند مش مكتملة.");
            if (!c.ActorHasPermission) return No("no_permission", "مالكش صلاحية إلغاء المستندات.");
            if (c.AlreadyVoided) return No("already_voided", "المستند ده ملغي قبل كده.");
            if (c.IsContraDocument)
                return No("is_contra",
                    "ده قيد إلغاء لمستند تاني ومايتلغيش. لو عاوز ترجّع المستند الأصلي استخدم «استرجاع» من المستندات المحذوفة.");
            if (!c.ShiftOpen)
                return No("no_open_shift", "مفيش وردية مفتوحة. افتح وردية الأول عشان حركة الفلوس تتسجّل فيها.");
            // Refused when the document's journal rows weren't located with certainty, before any
            // of the payment- or kind-specific checks.
            if (!c.JournalRowsLocated)
                return No("rows_not_located",
                    "مش قادرين نحدد قيود المستند ده في اليومية بشكل مؤكد، فالإلغاء اتوقف عشان مفيش رقم يتغيّر غلط.");
            if (c.IsCheque)
                return No("cheque", "المستند ده مدفوع بشيك — إلغاء مستندات الشيكات لسه مش متاح في النسخة دي.");
            if (c.HasShipment)
                return No("shipping", "المستند ده عليه بوليصة شحن — إلغاء مستندات الشحن لسه مش متاح في النسخة دي.");
            // Sits before the plain installment check so an invoice with collected installments
            // gets its own code and shows the collected count.
            if (c.IsInstallment && c.CollectedInstallments > 0)
                return No("installment_collected",
                    "دي فاتورة تقسيط واتحصّل منها أقساط (" + c.CollectedInstallments + ") — ماينفعش تتلغي بعد التحصيل.");
            if (c.IsInstallment)
                return No("installment", "دي فاتورة تقسيط — إلغاء فواتير التقسيط لسه مش متاح في النسخة دي.");
            if (c.PaidByWalletOrBank)
                return No("wallet_or_bank",
                    "جزء من الفاتورة دي اتدفع بمحفظة إلكترونية أو حساب بنكي — إلغاؤها لسه مش متاح في النسخة دي.");
            if (c.HasAssembledItems)
                return No("assembled", "الفاتورة دي فيها صنف مجمّع — إلغاؤها لسه مش متاح في النسخة دي.");
            // Linked returns block the void; the message directs the user to void the return
            // first.
            if (c.LinkedReturnsCount > 0)
                return No("has_returns", "المستند ده عليه مرتجع — الغي المرتجع الأول.");
            if (c.LaterPaymentsCount > 0)
                return No("later_payments", "المستند ده اتسجّل عليه دفعات بعد حفظه — إلغاؤه لسه مش متاح في النسخة دي.");
            if (c.PartyIsCombined)
                return No("combined_party",
                    "كود الطرف في المستند ده متكرر عند عميل ومورد في نفس الوقت، فقيوده مابتتحددش بأمان. صلّح الأكواد المتكررة الأول وبعدين جرّب تاني.");
            if (!string.IsNullOrWhiteSpace(c.ShortStockItemName))
                return No("stock_short",
                    "الكمية الموجودة من «" + c.ShortStockItemName.Trim() + "» ماتكفيش لإلغاء المستند ده (جزء منها اتباع أو اتصرف).");
            if (c.IsLoanInstallmentExpense)
                return No("loan_installment", "ده قسط قرض — إلغاؤه لسه مش متاح في النسخة دي.");
            if (c.IsSalaryAdvanceExpense)
                return No("salary_advance", "دي سلفة موظف — إلغاؤها لسه مش متاح في النسخة دي.");
            if (c.IsMobileOrigin)
                return No("mobile_origin", "المستند ده اتعمل من الموبايل — إلغاؤه" + NotInThisVersion);
            return Yes();
        }

        /// <summary>
        /// Follows the same first-refusal pattern as EvaluateVoid, with permission and restored
        /// state checked before replacement, shift and parent-invoice checks.
        /// </summary>
        public static VoidDecision EvaluateRestore(RestoreCandidate c)
        {
            if (c == null) return No("invalid", "بيانات المستند مش مكتملة.");
            if (!c.ActorHasPermission) return No("no_permission", "مالكش صلاحية استرجاع المستندات.");
            if (c.State == VoidRecordState.Restored)
                return No("already_restored", "المستند ده اترجّع قبل كده.");
            // A record with a replacement document can't be restored, since that would leave two
            // live copies of one operation.
            if (c.HasReplacement)
                return No("replaced_by_edit",
                    "المستند ده اتعدّل واتعمل له مستند بديل — استرجاع القديم هيعمل نسختين شغّالين من نفس العملية.");
            if (!c.ShiftOpen)
                return No("no_open_shift", "مفيش وردية مفتوحة. افتح وردية الأول عشان حركة الفلوس تتسجّل فيها.");
            // A return whose parent invoice is voided is refused; the parent has to be restored
            // first.
            if (c.OriginalDocumentVoided)
                return No("original_voided", "الفاتورة الأصلية بتاعة المرتجع ده اتلغت — مايتسترجعش مرتجع على فاتورة ملغية. استرجع الفاتورة الأول.");
            if (!string.IsNullOrWhiteSpace(c.ShortStockItemName))
                return No("stock_short", "الكمية الموجودة من «" + c.ShortStockItemName.Trim() + "» ماتكفيش لاسترجاع المستند ده.");
            return Yes();
        }

        /// <summary>Either the empty string (keep it) or the reason it can't be saved.</summary>
        public static string CheckNote(string note)
        {
            // Null becomes empty and leading and trailing spaces are dropped before both checks,
            // so the length limit applies to the trimmed text.
            string t = (note ?? "").Trim();
            int letters = 0;
            // Only letters and digits count toward the minimum: "  a-b " trims to "a-b" with 2
            // letters and is refused, while punctuation still counts toward the 300-character
            // limit.
            foreach (char ch in t) if (char.IsLetterOrDigit(ch)) letters++;
            if (letters < MinNoteLetters)
                return "اكتب سبب الإلغاء (كلمة واضحة على الأقل) — السبب بيتسجّل في تتبع المحذوفات.";
            if (t.Length > MaxNoteLength)
                return "السبب طويل — اختصره في " + MaxNoteLength + " حرف بالكتير.";
            // An empty return means the note is acceptable.
            return "";
        }

        public static string KindLabel(VoidDocumentKind kind)
        {
            switch (kind)
            {
                case VoidDocumentKind.Sale: return "فاتورة مبيعات";
                case VoidDocumentKind.Purchase: return "فاتورة مشتريات";
                case VoidDocumentKind.SalesReturn: return "مرتجع مبيعات";
                case VoidDocumentKind.PurchaseReturn: return "مرتجع مشتريات";
                case VoidDocumentKind.Expense: return "سند مصروفات";
                // Kinds without a label map to an empty string.
                default: return "";
            }
        }

        private static VoidDecision Yes()
        {
            return new VoidDecision { Allowed = true, Code = "", Message = "" };
        }

        private static VoidDecision No(string code, string message)
        {
            return new VoidDecision { Allowed = false, Code = code, Message = message };
        }
    }
}
