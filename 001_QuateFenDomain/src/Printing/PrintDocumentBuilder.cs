/*
 * Turns sale, sale-return, purchase, transfer and day-book inputs into a PrintDocumentModel with a
 * title, header fields, item lines, totals rows and an optional balance box. All label text comes
 * from PrintLabels in the requested language. Sale and SaleReturn share Common for the header and
 * lines, while Purchase, Transfer and DayBook fill the header themselves. Totals rows are appended
 * in printing order, so the list order is the printed order. Item sums and counts skip sub-lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QuateFen.Domain.Printing
{
    /// <summary>
    /// Builds the shared PrintDocumentModel from transaction data, so every renderer prints the
    /// same content from the same model.
    /// </summary>
    public static class PrintDocumentBuilder
    {
        /// <summary>
        /// Fixed two decimals, with a dot separator and no digit grouping whatever the thread
        /// culture is: 1234.5 becomes "1234.50".
        /// </summary>
        public static string Money(decimal v)
        {
            return v.ToString("F2", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 2.500 becomes "2.5", 3 becomes "3",
        /// and 1.23456 becomes "1.235".
        /// </summary>
        public static string Qty(decimal v)
        {
            return v.ToString("0.###", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A blank string, or a lone "0" after trimming, counts as absent, so a zero placeholder
        /// produces no header row.
        /// </summary>
        static bool HasValue(string s)
        {
            return !string.IsNullOrWhiteSpace(s) && s.Trim() != "0";
        }

        /// <summary>
        /// A negative wallet prints the debit label, and zero or positive prints credit. The inline
        /// form keeps bilingual text on one line, which suits a small cell.
        /// </summary>
        static string Side(decimal wallet, ReceiptLanguage lang)
        {
            return PrintLabels.Inline(wallet < 0 ? PrintLabel.Debit : PrintLabel.Credit, lang);
        }
        /// <summary>
        /// Uses the block form, so Bilingual labels come back as two lines joined by a newline.
        /// </summary>
        static string L(PrintLabel k, ReceiptLanguage lang) { return PrintLabels.T(k, lang); }

        /// <summary>
        /// A sub-line whose price or total is zero gets an empty cell instead of "0.00". Quantity
        /// is always formatted. A parent line always shows both money values.
        /// </summary>
        static PrintLine Line(PrintLineInput i)
        {
            return new PrintLine
            {
                Code = i.Code,
                Name = i.Name,
                Unit = i.Unit,
                IsSubLine = i.IsSubLine,
                Qty = Qty(i.Qty),
                Price = i.IsSubLine && i.Price == 0 ? "" : Money(i.Price),
                Total = i.IsSubLine && i.Total == 0 ? "" : Money(i.Total)
            };
        }

        /// <summary>
        /// Builds the sale invoice. The totals are always the standard qty / subtotal / [discount] /
        /// [shipping] / [vat] / net block, followed by the paid / remaining / balance values.
        /// </summary>
        public static PrintDocumentModel Sale(SaleDocInput d, ReceiptLanguage lang = ReceiptLanguage.Arabic)
        {
            // Cheque takes precedence: IsCheck selects the cheque title even when IsCash is also
            // set.
            var titleKey = d.IsCheck ? PrintLabel.SaleCheck : d.IsCash ? PrintLabel.SaleCash : PrintLabel.SaleCredit;
            var m = Common(d, PrintDocKind.SaleInvoice, L(titleKey, lang), lang);
            // The code is trimmed before printing. A blank or "0" code adds no row.
            if (HasValue(d.CustomerCode))
                m.Fields.Add(new PrintField{ Label = L(PrintLabel.CustomerCode, lang), Value = d.CustomerCode.Trim(), Field = ReceiptField.CustomerCode });
            if (HasValue(d.CustomerAddress))
                m.Fields.Add(new PrintField{ Label = L(PrintLabel.CustomerAddress, lang), Value = d.CustomerAddress.Trim(), Field = ReceiptField.CustomerCode });
            // The subtotal is the sum of parent line totals. Net is taken as supplied, and nothing
            // here checks it against subtotal, discount, shipping and VAT.
            var sub = d.Lines.Where(l => !l.IsSubLine).Sum(l => l.Total);
            m.Totals.Add(TotalCount(d.Lines, lang));
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Subtotal, Label = L(PrintLabel.Subtotal, lang), Value = Money(sub) });
            // Discount, shipping and VAT rows appear only when strictly positive, so zero or
            // negative amounts are omitted.
            if (d.DiscountAmount > 0)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Discount, Label = L(PrintLabel.Discount, lang), Value = Money(d.DiscountAmount) });
            if (d.Shipping > 0)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Shipping, Label = L(PrintLabel.Shipping, lang), Value = Money(d.Shipping) });
            if (d.Vat > 0)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Vat, Label = L(PrintLabel.Vat, lang), Value = Money(d.Vat) });
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Net, Label = L(PrintLabel.NetDue, lang), Value = Money(d.Net), Emphasis = true });
            // Example: WalletBefore 100, Net 250 and Paid 200 give remaining 50. With no
            // WalletAfter supplied, the balance after is 100 - 50 = 50, shown as credit.
            var remaining = d.Net - d.Paid;
            var wafter = d.WalletAfter ?? (d.WalletBefore - remaining);
            // The box appears for cheque or credit sales, or for a cash sale with a prior balance
            // or an unpaid remainder. Only a fully paid cash sale with a zero prior balance hides
            // it.
            m.ShowBalanceBox = d.IsCheck || !d.IsCash || d.WalletBefore != 0m || remaining != 0m;
            m.Paid = Money(d.Paid);
            m.Remaining = Money(remaining);
            // Balances print as absolute values, and the direction moves into the side label: -75
            // prints "75.00" with the debit label.
            m.PreviousBalance = Money(Math.Abs(d.WalletBefore));
            m.PreviousBalanceSide = Side(d.WalletBefore, lang);
            m.CurrentBalance = Money(Math.Abs(wafter));
            m.CurrentBalanceSide = Side(wafter, lang);
            return m;
        }

        /// <summary>
        /// Sales return (مرتجع مبيعات). Totals: return subtotal / [discount] / net return / refunded /
        /// [on account]. No balance box is filled.
        /// </summary>
        public static PrintDocumentModel SaleReturn(SaleDocInput d, ReceiptLanguage lang = ReceiptLanguage.Arabic)
        {
            var title = L(PrintLabel.SaleReturn, lang);
            var m = Common(d, PrintDocKind.SaleReturn, title, lang);
            // The subtotal sums parent lines only. Unlike a sale, a return gets no total-quantity
            // row.
            var sub = d.Lines.Where(l => !l.IsSubLine).Sum(l => l.Total);
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Subtotal, Label = L(PrintLabel.ReturnTotal, lang), Value = Money(sub) });
            if (d.DiscountAmount > 0)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Discount, Label = L(PrintLabel.Discount, lang), Value = Money(d.DiscountAmount) });
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Net, Label = L(PrintLabel.ReturnNet, lang), Value = Money(d.Net), Emphasis = true });
            // Paid is shown as the amount refunded to the customer.
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Refunded, Label = L(PrintLabel.Refunded, lang), Value = Money(d.Paid) });
            // The on-account row appears only when Net and Paid differ. Net 300 with 200 refunded
            // prints 100.00. If more is refunded than the net, the value is negative.
            if (d.Net - d.Paid != 0m)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Summary, Label = L(PrintLabel.OnAccount, lang), Value = Money(d.Net - d.Paid) });
            return m;
        }

        /// <summary>
        /// Sums the quantities of parent lines and formats them with Qty. Field tags the row as the
        /// total-quantity field.
        /// </summary>
        static PrintTotal TotalCount(IEnumerable<PrintLineInput> lines, ReceiptLanguage lang)
        {
            return new PrintTotal { Key = PrintTotalKey.TotalQty, Label = L(PrintLabel.TotalCount, lang), Value = Qty(lines.Where(l => !l.IsSubLine).Sum(l => l.Qty)), Field = ReceiptField.TotalQty };
        }

        /// <summary>
        /// Fills the header and copies every input line, sub-lines included, in input order. The
        /// document number is written with invariant culture and used both as the printed number
        /// and as the barcode text.
        /// </summary>
        static PrintDocumentModel Common(SaleDocInput d, PrintDocKind kind, string title, ReceiptLanguage lang)
        {
            var m = new PrintDocumentModel
            {
                Kind = kind,
                Title = title,
                Number = d.Number.ToString(CultureInfo.InvariantCulture),
                Time = d.Time,
                CustomerName = d.CustomerName,
                CustomerPhone = d.CustomerPhone,
                Mandob = d.Mandob,
                BarcodeText = d.Number.ToString(CultureInfo.InvariantCulture),
                Language = lang,
                PartyLabel = L(PrintLabel.Customer, lang),
            };
            foreach (var l in d.Lines) m.Lines.Add(Line(l));
            return m;
        }

        /// <summary>
        /// The supplier's name goes into CustomerName. PartyLabel switches the caption to supplier,
        /// so renderers can use the same header slot for both parties.
        /// </summary>
        public static PrintDocumentModel Purchase(PurchaseDocInput d, ReceiptLanguage lang = ReceiptLanguage.Arabic)
        {
            var m = new PrintDocumentModel
            {
                Kind = PrintDocKind.PurchaseInvoice,
                Title = L(d.IsCash ? PrintLabel.PurchaseCash : PrintLabel.PurchaseCredit, lang),
                Number = d.Number.ToString(CultureInfo.InvariantCulture),
                Time = d.Time,
                CustomerName = d.SupplierName,
                PartyLabel = L(PrintLabel.Supplier, lang),
                Language = lang,
                BarcodeText = d.Number.ToString(CultureInfo.InvariantCulture),
            };
            // Only whitespace suppresses this row, so a "0" code still prints, and the value is
            // not trimmed.
            if (!string.IsNullOrWhiteSpace(d.SupplierCode))
                m.Fields.Add(new PrintField { Label = L(PrintLabel.SupplierCode, lang), Value = d.SupplierCode });
            foreach (var l in d.Lines) m.Lines.Add(Line(l));
            var sub = d.Lines.Where(l => !l.IsSubLine).Sum(l => l.Total);
            m.Totals.Add(TotalCount(d.Lines, lang));
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Subtotal, Label = L(PrintLabel.Subtotal, lang), Value = Money(sub) });
            if (d.DiscountAmount > 0) m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Discount, Label = L(PrintLabel.Discount, lang), Value = Money(d.DiscountAmount) });
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Net, Label = L(PrintLabel.Net, lang), Value = Money(d.Net), Emphasis = true });
            // Purchases always show the balance box. Old and new balances are printed signed,
            // exactly as supplied, and their side labels are left empty.
            m.ShowBalanceBox = true;
            m.Paid = Money(d.Paid);
            m.Remaining = Money(d.Net - d.Paid);
            m.PreviousBalance = Money(d.OldBalance);
            m.CurrentBalance = Money(d.NowBalance);
            m.PreviousBalanceSide = "";
            m.CurrentBalanceSide = "";
            return m;
        }

        public static PrintDocumentModel Transfer(TransferDocInput d, ReceiptLanguage lang = ReceiptLanguage.Arabic)
        {
            // ForcedColumns limits the table to index, code, name, unit and quantity, so no price
            // or total column prints.
            var m = new PrintDocumentModel
            {
                Kind = PrintDocKind.StockTransfer,
                Title = L(PrintLabel.StockTransfer, lang),
                Language = lang,
                Number = d.Number.ToString(CultureInfo.InvariantCulture),
                Time = d.Time,
                BarcodeText = d.Number.ToString(CultureInfo.InvariantCulture),
                ForcedColumns = new[] { ReceiptColumn.Index, ReceiptColumn.Code, ReceiptColumn.Name, ReceiptColumn.Unit, ReceiptColumn.Qty },
            };
            // All three fields are always added. A null store or user prints an empty value
            // instead of dropping the row.
            m.Fields.Add(new PrintField { Label = L(PrintLabel.FromStore, lang), Value = d.FromStore ?? "" });
            m.Fields.Add(new PrintField { Label = L(PrintLabel.ToStore, lang), Value = d.ToStore ?? "" });
            m.Fields.Add(new PrintField { Label = L(PrintLabel.User, lang), Value = d.User ?? "" });
            foreach (var l in d.Lines) m.Lines.Add(Line(l));
            // Counts parent lines only. Sub-lines count neither here nor in the total quantity
            // below, which is the emphasized row.
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.ItemsCount, Label = L(PrintLabel.ItemsCount, lang), Value = d.Lines.Count(l => !l.IsSubLine).ToString(CultureInfo.InvariantCulture) });
            m.Totals.Add(new PrintTotal { Key = PrintTotalKey.TotalQty, Label = L(PrintLabel.TotalQty, lang), Value = Qty(d.Lines.Where(l => !l.IsSubLine).Sum(l => l.Qty)), Emphasis = true });
            return m;
        }

        public static PrintDocumentModel DayBook(DayBookDocInput d, ReceiptLanguage lang = ReceiptLanguage.Arabic)
        {
            // When both ends fall on the same calendar day, a single yyyy-MM-dd date is printed.
            // Otherwise both dates are printed, joined by an arrow.
            var range = d.From.Date == d.To.Date
                ? d.From.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                : d.From.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " ⇐ " + d.To.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Time is the moment of printing, not part of the reported range.
            var m = new PrintDocumentModel
            {
                Kind = PrintDocKind.DayBookList,
                Title = L(PrintLabel.DayBook, lang),
                Subtitle = range,
                Time = DateTime.Now,
                Language = lang,
                ForcedColumns = new[] { ReceiptColumn.Index, ReceiptColumn.Unit, ReceiptColumn.Name, ReceiptColumn.Total },
            };
            // The day book reuses the Unit, Name and Total columns for type, description and
            // amount, so only their captions and widths change.
            m.CaptionOverrides[ReceiptColumn.Unit] = L(PrintLabel.ColType, lang);
            m.CaptionOverrides[ReceiptColumn.Name] = L(PrintLabel.ColDescription, lang);
            m.CaptionOverrides[ReceiptColumn.Total] = L(PrintLabel.ColAmount, lang);
            m.WidthOverrides[ReceiptColumn.Unit] = 78;   // type column
            m.WidthOverrides[ReceiptColumn.Total] = 52;  // amount column
            if (!string.IsNullOrEmpty(d.User)) m.Fields.Add(new PrintField { Label = L(PrintLabel.User, lang), Value = d.User });
            // A null type or description becomes empty text. The amount is always formatted as
            // money.
            foreach (var r in d.Rows)
                m.Lines.Add(new PrintLine { Unit = r.Type ?? "", Name = r.Description ?? "", Total = Money(r.Amount) });
            // Numeric summaries come first, then text summaries, and both use the Summary key.
            foreach (var s in d.Summary)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Summary, Label = s.Label, Value = Money(s.Amount) });
            foreach (var s in d.SummaryText)
                m.Totals.Add(new PrintTotal { Key = PrintTotalKey.Summary, Label = s.Label, Value = s.Value ?? "" });
            // Only the last totals row is emphasized, whichever list it came from. With no
            // summaries, nothing is emphasized.
            if (m.Totals.Count > 0) m.Totals[m.Totals.Count - 1].Emphasis = true;
            return m;
        }
    }
}
