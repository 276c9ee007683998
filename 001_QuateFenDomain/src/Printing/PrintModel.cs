/*
 * Display-ready data for an A4 document: rows, inline fields and totals cells are held as already
 * formatted strings inside a PrintDocumentModel. The model also answers the two questions a table
 * renderer needs per column. Caption gives the header text, taking a per-document override first
 * and otherwise a label looked up through PrintLabels.T in the model's Language. Cell gives a
 * row's text for a column, turning null values into empty strings so a renderer never receives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuateFen.Domain.Printing
{
    /// <summary>One table row on the A4 document.</summary>
    public sealed class PrintLine
    {
        public string Code;
        public string Name;
        public string Unit;
        public string Qty;
        public string Price;
        public string Total;
        /// <summary>
        /// When true, Cell leaves this row's Index cell empty instead of printing the number passed
        /// in.
        /// </summary>
        public bool IsSubLine;
    }

    /// <summary>An inline field beside the title (المندوب / المخزن / التاريخ / الوقت).</summary>
    public sealed class PrintField
    {
        public string Label;
        public string Value;
        public ReceiptField? Field;
    }

    /// <summary>A totals-strip cell (الاجمالي / صافي الفاتورة / رصيد…).</summary>
    public sealed class PrintTotal
    {
        public PrintTotalKey Key;
        public string Label;
        public string Value;
        public bool Emphasis;
        public ReceiptField? Field;
    }

    /// <summary>
    /// The A4 document, resolved to display strings. Pure data:
    /// no WPF, no printer, no store.
    /// </summary>
    public sealed class PrintDocumentModel
    {
        public PrintDocKind Kind;
        public ReceiptLanguage Language;
        public string Title;
        public string Subtitle;
        public string Number;
        public DateTime Time;
        /// <summary>
        /// On by default, so a document shows its time unless a caller turns it off.
        /// </summary>
        public bool ShowTime = true;
        public string CustomerName;
        /// <summary>
        /// Default caption before the party name; a caller can replace it for each document.
        /// </summary>
        public string PartyLabel = "العميل:";
        public string CustomerPhone;
        public string Mandob;
        public readonly List<PrintField> Fields = new List<PrintField>();
        public readonly List<PrintLine> Lines = new List<PrintLine>();
        public readonly List<PrintTotal> Totals = new List<PrintTotal>();
        public bool ShowBalanceBox;
        public string Paid;
        public string Remaining;
        public string PreviousBalance;
        public string PreviousBalanceSide;
        public string CurrentBalance;
        public string CurrentBalanceSide;
        public string BarcodeText;
        public IReadOnlyList<ReceiptColumn> ForcedColumns;
        /// <summary>
        /// Caption checks this map before anything else, so an entry here wins for its column
        /// whatever QtyCaption is passed.
        /// </summary>
        public readonly Dictionary<ReceiptColumn, string> CaptionOverrides = new Dictionary<ReceiptColumn, string>();
        public readonly Dictionary<ReceiptColumn, float> WidthOverrides = new Dictionary<ReceiptColumn, float>();
        /// <summary>
        /// The Qty header depends on qc: QtyCaption.Count selects ColCount and any other value
        /// selects ColQty. The default branch serves Total and any column value not listed above.
        /// </summary>
        public string Caption(ReceiptColumn c, QtyCaption qc)
        {
            if (CaptionOverrides.TryGetValue(c, out var o)) return o;
            switch (c)
            {
                case ReceiptColumn.Index: return PrintLabels.T(PrintLabel.ColIndex, Language);
                case ReceiptColumn.Code: return PrintLabels.T(PrintLabel.ColCode, Language);
                case ReceiptColumn.Name: return PrintLabels.T(PrintLabel.ColItem, Language);
                case ReceiptColumn.Unit: return PrintLabels.T(PrintLabel.ColUnit, Language);
                case ReceiptColumn.Qty: return PrintLabels.T(qc == QtyCaption.Count ? PrintLabel.ColCount : PrintLabel.ColQty, Language);
                case ReceiptColumn.Price: return PrintLabels.T(PrintLabel.ColPrice, Language);
                default: return PrintLabels.T(PrintLabel.ColTotal, Language);
            }
        }
        /// <summary>One table cell for <paramref name="l"/> in column <paramref name="c"/>.</summary>
        public string Cell(PrintLine l, ReceiptColumn c, int index)
        {
            switch (c)
            {
                // The number is written with the invariant culture, so its digits do not follow
                // the thread's culture; the caller supplies index and so decides how rows are
                // numbered.
                case ReceiptColumn.Index: return l.IsSubLine ? "" : index.ToString(CultureInfo.InvariantCulture);
                case ReceiptColumn.Code: return l.Code ?? "";
                case ReceiptColumn.Name: return l.Name ?? "";
                case ReceiptColumn.Unit: return l.Unit ?? "";
                case ReceiptColumn.Qty: return l.Qty ?? "";
                case ReceiptColumn.Price: return l.Price ?? "";
                // The default branch returns the row's Total for Total and for any column value
                // not listed above.
                default: return l.Total ?? "";
            }
        }
    }
}
