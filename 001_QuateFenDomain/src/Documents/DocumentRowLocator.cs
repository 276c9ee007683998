/*
 * Links a document from the delete screen to the ledger rows it created, giving a LocateResult
 * with the matched row Ids or a reason in Why. A sale is found by its bill number and exact type.
 * A purchase, return or expense is found by a signature: a positive amount within Tolerance, the
 * same party and shift when both sides know them, and a time within MaxMinutesApart. When no row
 * or several rows fit, nothing is chosen and Located stays false. Sales and purchase returns share
 * LocateReturn and differ only in the two type strings passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Documents
{
    /// <summary>مستند جاي من شاشة الحذف: رقمه + إجماليه + ورديته ووقته + الطرف.</summary>
    public sealed class LocatorDoc
    {
        public int DocId { get; set; }
        public decimal ExpectedTotal { get; set; }
        /// <summary>
        /// A null shift on either the document or the row turns off the shift comparison rather
        /// than failing it.
        /// </summary>
        public int? ShiftId { get; set; }
        public DateTime Time { get; set; }
        /// <summary>العميل في فاتورة العميل، السواق في فاتورة السواق، المورد في فاتورة المورد (null لو مفيش طرف).</summary>
        public string PartyKey { get; set; }
    }

    /// <summary>صف دفتر اليومية اللي التحديد بيفحصه.</summary>
    public sealed class LocatorJournalRow
    {
        public int Id { get; set; }
        public string TypeSand { get; set; }
        public decimal Amount { get; set; }
        public int? ShiftId { get; set; }
        public DateTime Time { get; set; }
        /// <summary>
        /// LocateReturn pairs a refund row with its main row through this value. Nullable equality
        /// treats two nulls as equal, so if the main row has no bill number, refund rows without
        /// one also pair with it.
        /// </summary>
        public int? BillId { get; set; }
        public string PartyKey { get; set; }
    }

    /// <summary>مستند مصروفات جاي من شاشة الحذف — التحديد فيه بالمبلغ + البند + الوصف + الوردية + الوقت (مفيش رقم سند).</summary>
    public sealed class ExpenseLocatorDoc
    {
        public decimal Amount { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public int? ShiftId { get; set; }
        public DateTime Time { get; set; }
    }

    /// <summary>صف دفتر المصروفات اللي التحديد بيفحصه.</summary>
    public sealed class ExpenseLocatorRow
    {
        public int Id { get; set; }
        public string TypeSand { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// For expenses, a row's Description is compared with the document's Type, and NameX is
        /// compared with the document's Description.
        /// </summary>
        public string Description { get; set; }
        public string NameX { get; set; }
        /// <summary>
        /// An expense row matches only when this is blank or "0".
        /// </summary>
        public string XCode { get; set; }
        public int? ShiftId { get; set; }
        public DateTime Time { get; set; }
    }

    public sealed class LocateResult
    {
        /// <summary>
        /// False means Why holds the reason and JournalIds is empty; Ids are added only after every
        /// check passes.
        /// </summary>
        public bool Located { get; set; }
        public string Why { get; set; }
        /// <summary>
        /// For a paid-out return this holds the main row Id first and then the refund row Id.
        /// </summary>
        public List<int> JournalIds { get; } = new List<int>();
    }

    /// <summary>
    /// بنربط المستند بالصفوف اللي ليه في الدفاتر — الصف لازم يتحدد بالرقم أو بتوقيع مضبوط
    /// (المبلغ والطرف والوردية والوقت). أكتر من صف على نفس المستند = مش هيتم (ما بنخمّنش).
    /// </summary>
    public static class DocumentRowLocator
    {
        /// <summary>
        /// Inclusive money margin. A 100.00 document matches rows of 99.99 to 100.01, but not
        /// 100.02.
        /// </summary>
        public const decimal Tolerance = 0.01m;

        /// <summary>
        /// The sale and purchase locators gather rows whose type starts with these texts. A row
        /// that adds anything after the base text is treated as the separate payment row named in
        /// the Why messages.
        /// </summary>
        public const string SaleType = "فاتورة مبيعات";
        public const string PurchaseType = "فاتورة مشتريات";
        public const string SalesReturnType = "مرتجع مبيعات";
        public const string SalesReturnRefundType = "صرف مرتجع مبيعات";
        public const string ExpenseType = "سند مصروفات";
        public const string PurchaseReturnType = "مرتجع مشتريات";
        public const string PurchaseReturnRefundType = "صرف مرتجع مشتريات";

        /// <summary>
        /// Compared against the absolute gap in fractional minutes, in either direction. A row 10.5
        /// minutes from the document fails, while one 9 minutes earlier passes.
        /// </summary>
        public const int MaxMinutesApart = 10;

        public static LocateResult LocateSale(LocatorDoc doc, IEnumerable<LocatorJournalRow> candidates)
        {
            var result = new LocateResult();
            if (doc == null || candidates == null)
            {
                result.Why = "مفيش بيانات";
                return result;
            }
            // Candidates are chosen by bill number only; amount, shift and time are checked
            // afterwards on the single survivor.
            var rows = candidates.Where(r => r != null && r.BillId.HasValue && r.BillId.Value == doc.DocId
                && (r.TypeSand ?? "").StartsWith(SaleType, StringComparison.Ordinal)).ToList();
            if (rows.Count == 0) { result.Why = "مفيش صف مبيعات برقم المستند"; return result; }
            // This runs before the count check, so a sale that also has a payment row reports that
            // reason even if several rows exist.
            if (rows.Any(r => r.TypeSand != SaleType)) { result.Why = "فيه صف دفع بمحفظة/بنك على نفس الرقم"; return result; }
            if (rows.Count != 1) { result.Why = "أكتر من صف مبيعات على نفس الرقم (" + rows.Count + ")"; return result; }
            var row = rows[0];
            // Rejects zero or negative rows before the total is compared, so a reversing entry of
            // the same size is never taken.
            if (row.Amount <= 0) { result.Why = "الصف بقيمة مش موجبة (قيد عكسي؟)"; return result; }
            if (Math.Abs(row.Amount - doc.ExpectedTotal) > Tolerance) { result.Why = "إجمالي الصف " + row.Amount + " غير إجمالي المستند " + doc.ExpectedTotal; return result; }
            // The shift is compared only when both sides carry one.
            if (row.ShiftId.HasValue && doc.ShiftId.HasValue && row.ShiftId.Value != doc.ShiftId.Value) { result.Why = "الصف في وردية تانية"; return result; }
            if (Math.Abs((row.Time - doc.Time).TotalMinutes) > MaxMinutesApart) { result.Why = "وقت الصف بعيد عن وقت المستند"; return result; }
            result.Located = true;
            result.JournalIds.Add(row.Id);
            return result;
        }

        /// <summary>مرتجع بيع اتسجّل بالفعل: صف المرتجع الأساسي + صف الصرف لو اتصرف.</summary>
        public static LocateResult LocateSalesReturn(LocatorDoc doc, IEnumerable<LocatorJournalRow> candidates, bool paidOut)
        {
            return LocateReturn(doc, candidates, paidOut, SalesReturnType, SalesReturnRefundType);
        }

        /// <summary>سند مصروفات اتسجّل: من غير رقم سند بيتحدد بالمبلغ الموجب + البند + الوصف + الوردية + الوقت،
        /// والصف لازم يكون من غير كود X. أكتر من صف = مش هيتم (لا تجميع ولا افتراض الأحدث).</summary>
        public static LocateResult LocateExpense(ExpenseLocatorDoc doc, IEnumerable<ExpenseLocatorRow> candidates)
        {
            var result = new LocateResult();
            if (doc == null || candidates == null)
            {
                result.Why = "مفيش بيانات";
                return result;
            }
            var type = (doc.Type ?? "").Trim();
            var name = (doc.Description ?? "").Trim();
            // All conditions must hold at once. Blank and null texts are trimmed to empty, so an
            // empty document Type only matches rows with an empty Description.
            var rows = candidates.Where(r => r != null
                && r.TypeSand == ExpenseType
                && r.Amount > 0
                && Math.Abs(r.Amount - doc.Amount) <= Tolerance
                && ((r.XCode ?? "").Trim() == "" || (r.XCode ?? "").Trim() == "0")
                && (r.Description ?? "").Trim() == type
                && (r.NameX ?? "").Trim() == name
                && (!r.ShiftId.HasValue || !doc.ShiftId.HasValue || r.ShiftId.Value == doc.ShiftId.Value)
                && Math.Abs((r.Time - doc.Time).TotalMinutes) <= MaxMinutesApart
            ).ToList();
            // Zero and several matches both fail. No tie-break by time or Id is attempted.
            if (rows.Count != 1) { result.Why = rows.Count == 0 ? "مفيش قيد مصروف يطابق" : "أكتر من قيد مصروف يطابق (" + rows.Count + ") — مش هخمّن"; return result; }
            result.Located = true;
            result.JournalIds.Add(rows[0].Id);
            return result;
        }

        /// <summary>مرتجع شراء اتسجّل بالفعل (نفس شكل مرتجع البيع): صف المرتجع الأساسي مربوط بالطرف والإجمالي
        /// والوردية والوقت، وصف صرف القيمة لو اتصرف على نفس رقم السند.</summary>
        public static LocateResult LocatePurchaseReturn(LocatorDoc doc, IEnumerable<LocatorJournalRow> candidates, bool paidOut)
        {
            return LocateReturn(doc, candidates, paidOut, PurchaseReturnType, PurchaseReturnRefundType);
        }

        /// <summary>
        /// Every row, main or refund, must first pass the shared signature. A refund row must
        /// therefore also be positive and equal the document total within Tolerance, besides
        /// sharing the main row's bill number.
        /// </summary>
        private static LocateResult LocateReturn(LocatorDoc doc, IEnumerable<LocatorJournalRow> candidates, bool paidOut, string mainType, string refundType)
        {
            var result = new LocateResult();
            if (doc == null || candidates == null)
            {
                result.Why = "مفيش بيانات";
                return result;
            }
            var rows = candidates.Where(r => r != null
                && r.Amount > 0
                && (doc.PartyKey == null || r.PartyKey == null || r.PartyKey == doc.PartyKey)
                && Math.Abs(r.Amount - doc.ExpectedTotal) <= Tolerance
                && (!r.ShiftId.HasValue || !doc.ShiftId.HasValue || r.ShiftId.Value == doc.ShiftId.Value)
                && Math.Abs((r.Time - doc.Time).TotalMinutes) <= MaxMinutesApart
            ).ToList();
            var mains = rows.Where(r => r.TypeSand == mainType).ToList();
            // Exactly one main row must remain after the signature filter; otherwise the reason
            // reports how many were found.
            if (mains.Count != 1) { result.Why = mains.Count == 0 ? "مفيش صف مرتجع يطابق" : "أكتر من صف مرتجع يطابق (" + mains.Count + ") — مش هخمّن"; return result; }
            var main = mains[0];
            var refunds = rows.Where(r => r.TypeSand == refundType && r.BillId == main.BillId).ToList();
            // With paidOut, exactly one refund row is required. Without it, any refund row is a
            // conflict, because the return should then sit on the account only.
            if (paidOut && refunds.Count != 1) { result.Why = refunds.Count == 0 ? "صف صرف القيمة مش موجود على نفس رقم السند" : "أكتر من صف صرف على نفس رقم السند"; return result; }
            if (!paidOut && refunds.Count != 0) { result.Why = "فيه صف صرف قيمة والمرتجع متسجّل على الحساب"; return result; }
            result.Located = true;
            result.JournalIds.Add(main.Id);
            if (paidOut) result.JournalIds.Add(refunds[0].Id);
            return result;
        }

        /// <summary>فاتورة شراء اتسجّلت بالفعل: صف أساسي واحد بإجمالي موجب يطابق الإجمالي والمورد والوردية والوقت، ومن غير صف دفع بمحفظة/بنك على نفس رقم السند في نفس الوقت.</summary>
        public static LocateResult LocatePurchase(LocatorDoc doc, IEnumerable<LocatorJournalRow> candidates)
        {
            var result = new LocateResult();
            if (doc == null || candidates == null)
            {
                result.Why = "مفيش بيانات";
                return result;
            }
            // This first pass filters only on type prefix and party, so it keeps the payment rows
            // the later check looks for. Only the main-row pass applies amount, shift and time.
            var rows = candidates.Where(r => r != null && (r.TypeSand ?? "").StartsWith(PurchaseType, StringComparison.Ordinal)
                && (doc.PartyKey == null || r.PartyKey == null || r.PartyKey == doc.PartyKey)).ToList();
            var mains = rows.Where(r => r.TypeSand == PurchaseType
                && r.Amount > 0 && Math.Abs(r.Amount - doc.ExpectedTotal) <= Tolerance
                && (!r.ShiftId.HasValue || !doc.ShiftId.HasValue || r.ShiftId.Value == doc.ShiftId.Value)
                && Math.Abs((r.Time - doc.Time).TotalMinutes) <= MaxMinutesApart).ToList();
            if (mains.Count == 0) { result.Why = "مفيش صف مشتريات يطابق الإجمالي والمورد والوردية والوقت"; return result; }
            if (mains.Count != 1) { result.Why = "أكتر من صف مشتريات يطابق (" + mains.Count + ") — مش هخمّن"; return result; }
            var row = mains[0];
            // The payment-row check runs only when the main row has a bill number. It matches on
            // that number and time alone, whatever the amount or shift.
            if (row.BillId.HasValue && rows.Any(r => r.TypeSand != PurchaseType && r.BillId == row.BillId
                && Math.Abs((r.Time - doc.Time).TotalMinutes) <= MaxMinutesApart)) { result.Why = "فيه صف دفع بمحفظة/بنك على نفس رقم السند"; return result; }
            result.Located = true;
            result.JournalIds.Add(row.Id);
            return result;
        }
    }
}
