/*
 * Builds the WhatsApp texts sent to a customer: a receipt for a cash collection and a summary of
 * an account statement over a date range. Both texts format balances with
 * WhatsAppMessageTemplate.FormatBalance, where positive means "له" and negative means "عليه".
 * Plain amounts and dates are formatted with invariant culture. Phone validation and link building
 * are delegated to TenantReadyMessage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using QuateFen.Domain.Text;

namespace QuateFen.Domain.WhatsApp
{
    /// <summary>
    /// نصوص رسائل العميل: تحصيل نقدية + كشف حساب.
    /// </summary>
    public static class CustomerWhatsAppText
    {
        /// <summary>أقصى عدد حركات في نص الكشف (واتساب).</summary>
        public const int MaxStatementLines = 30;

        /// <summary>
        /// An immutable row for one statement line. Pending rows are printed without their amounts
        /// or balance.
        /// </summary>
        public sealed class StatementLine
        {
            public StatementLine(DateTime time, string type, decimal debit, decimal credit, decimal balance, bool isPending)
            {
                Time = time;
                Type = type;
                Debit = debit;
                Credit = credit;
                Balance = balance;
                IsPending = isPending;
            }

            public DateTime Time { get; }
            public string Type { get; }
            public decimal Debit { get; }
            public decimal Credit { get; }
            public decimal Balance { get; }
            public bool IsPending { get; }
        }

        /// <summary>
        /// Rounds to two decimals with invariant culture and no grouping separators, so 1234.5
        /// becomes "1234.50" and -7 becomes "-7.00".
        /// </summary>
        private static string N(decimal v)
        {
            return Math.Round(v, 2).ToString("F2", CultureInfo.InvariantCulture);
        }

        private static string D(DateTime d)
        {
            return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The payment is added because positive balances mean the customer is owed money. For
        /// example, -500 (customer owes) plus 200 paid gives -300, shown as "300.00 عليه".
        /// </summary>
        public static decimal RemainingAfterCollection(decimal previousWallet, decimal paid)
        {
            return previousWallet + paid;
        }

        /// <param name="previousWallet">رصيد العميل قبل الدفعة (المحفظة)</param>
        /// <param name="paid">المبلغ المدفوع (+)</param>
        /// <param name="payMethodLabel">طريقة الدفع (كاش / انستاباي …)</param>
        public static string BuildCollectionReceipt(decimal previousWallet, decimal paid, string payMethodLabel, DateTime at, string shopName)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.IsNullOrWhiteSpace(shopName)
                ? "🧾 إيصال استلام دفعة"
                : "🧾 إيصال استلام دفعة — " + shopName.Trim());
            sb.AppendLine("التاريخ: " + at.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
            sb.AppendLine();
            sb.AppendLine("الرصيد السابق: " + WhatsAppMessageTemplate.FormatBalance(previousWallet));
            // The paid amount is shown as a plain signed number, not through FormatBalance. The
            // payment method is appended in parentheses only when one is given.
            sb.AppendLine("المدفوع: " + N(paid) + (string.IsNullOrWhiteSpace(payMethodLabel) ? "" : " (" + payMethodLabel.Trim() + ")"));
            var rem = RemainingAfterCollection(previousWallet, paid);
            sb.AppendLine("المتبقي: " + WhatsAppMessageTemplate.FormatBalance(rem));
            sb.AppendLine();
            sb.Append("شكراً لتعاملك معانا 🌹");
            return sb.ToString();
        }

        public static string BuildStatementSummary(
            DateTime from,
            DateTime to,
            decimal openingBalance,
            IEnumerable<StatementLine> rows,
            decimal totalDebit,
            decimal totalCredit,
            decimal closingBalance,
            string shopName)
        {
            // Null rows are treated as an empty list. The rows are materialised once because the
            // list is counted and then skipped over.
            var list = (rows ?? Enumerable.Empty<StatementLine>()).ToList();

            var sb = new StringBuilder();
            sb.AppendLine(string.IsNullOrWhiteSpace(shopName) ? "📄 كشف حساب" : "📄 كشف حساب — " + shopName.Trim());
            sb.AppendLine("الفترة: من " + D(from) + " إلى " + D(to));
            sb.AppendLine("الرصيد الافتتاحي: " + WhatsAppMessageTemplate.FormatBalance(openingBalance));
            sb.AppendLine();

            var toShow = list;
            // Only the last rows in enumeration order are kept. With 45 rows, the first 15 are
            // skipped and the header reads "(آخر 30 حركة من 45)".
            if (list.Count > MaxStatementLines)
            {
                toShow = list.Skip(list.Count - MaxStatementLines).ToList();
                sb.AppendLine("(آخر " + MaxStatementLines + " حركة من " + list.Count + ")");
            }

            foreach (var row in toShow)
            {
                var t = new StringBuilder();
                t.Append(D(row.Time)).Append(" · ").Append((row.Type ?? "").Trim());
                if (row.IsPending)
                {
                    t.Append(" (معلّق)");
                }
                else
                {
                    // A zero debit or credit is left out, so a row normally shows only the side
                    // that moved, followed by its balance.
                    if (row.Debit != 0m) t.Append(" · مدين ").Append(N(row.Debit));
                    if (row.Credit != 0m) t.Append(" · دائن ").Append(N(row.Credit));
                    t.Append(" · الرصيد ").Append(WhatsAppMessageTemplate.FormatBalance(row.Balance));
                }

                sb.AppendLine(t.ToString());
            }

            // This tests the full list, not the trimmed one, so the note appears only when there
            // are no rows at all.
            if (list.Count == 0)
            {
                sb.AppendLine("مفيش حركات في الفترة دي.");
            }

            sb.AppendLine();
            // The totals and closing balance come from the caller and are not summed from the
            // rows. They therefore stay unaffected by the 30-row cut.
            sb.AppendLine("إجمالي مدين: " + N(totalDebit));
            sb.AppendLine("إجمالي دائن: " + N(totalCredit));
            sb.Append("الرصيد الختامي: " + WhatsAppMessageTemplate.FormatBalance(closingBalance));
            return sb.ToString();
        }

        public static bool HasValidPhone(string phone)
        {
            // A phone counts as valid when the Egyptian MSISDN normaliser returns a non-null
            // value.
            return TenantReadyMessage.NormalizeEgyptianMsisdn(phone) != null;
        }

        /// <summary>https://wa.me/… لروابط الواجهة.</summary>
        public static string Link(string phone, string text)
        {
            var wa = TenantReadyMessage.WaMeLink(phone, text);
            // When no number-specific link is returned, this falls back to a wa.me link with no
            // recipient, carrying only the URL-escaped text.
            return wa ?? "https://wa.me/?text=" + Uri.EscapeDataString(text ?? string.Empty);
        }
    }
}
