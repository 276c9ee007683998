using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Printing
{
    /// <summary>One printable row — the snapshot a grid row already carries.</summary>
    public sealed class PrintLineInput
    {
        public string Code;
        public string Name;
        public string Unit;
        public decimal Qty;
        public decimal Price;
        public decimal Total;
        public bool IsSubLine;
    }

    /// <summary>
    /// A saved sale. A transfer and the Day Book have their own inputs below.
    /// </summary>
    public sealed class SaleDocInput
    {
        public int Number;
        public DateTime Time;
        public bool IsCheck;
        /// <summary>
        /// A new sale input defaults to cash.
        /// </summary>
        public bool IsCash = true;
        public string CustomerName;
        public string CustomerPhone;
        public string Mandob;
        public string CustomerCode;
        public string CustomerAddress;
        public decimal DiscountAmount;
        public decimal Net;
        public decimal Paid;
        public decimal Shipping;
        public decimal Vat;
        public decimal WalletBefore;
        /// <summary>Null when no balance after the sale is known.</summary>
        public decimal? WalletAfter;
        public List<PrintLineInput> Lines { get; } = new List<PrintLineInput>();
    }

    /// <summary>A saved purchase.</summary>
    public sealed class PurchaseDocInput
    {
        public int Number;
        public DateTime Time;
        /// <summary>
        /// A new purchase input defaults to cash.
        /// </summary>
        public bool IsCash = true;
        public string SupplierName;
        public string SupplierCode;
        public decimal DiscountAmount;
        public decimal Net;
        public decimal Paid;
        /// <summary>
        /// OldBalance and NowBalance are plain decimals here, never null.
        /// </summary>
        public decimal OldBalance;
        public decimal NowBalance;
        public List<PrintLineInput> Lines { get; } = new List<PrintLineInput>();
    }

    /// <summary>
    /// A recorded store-to-store move: rows have no prices.
    /// </summary>
    public sealed class TransferDocInput
    {
        public int Number;
        public DateTime Time;
        /// <summary>The store the goods left.</summary>
        public string FromStore;
        /// <summary>The store the goods arrived at.</summary>
        public string ToStore;
        public string User;
        public List<PrintLineInput> Lines { get; } = new List<PrintLineInput>();
    }

    /// <summary>One archive row: type + description + amount.</summary>
    public sealed class DayBookRowInput
    {
        public string Type;
        public string Description;
        public decimal Amount;
    }

    /// <summary>
    /// The Day Book as loaded: a date window, the rows and the summary lines.
    /// </summary>
    public sealed class DayBookDocInput
    {
        public DateTime From;
        public DateTime To;
        /// <summary>Null = every account's day came out.</summary>
        public string User;
        public List<DayBookRowInput> Rows { get; } = new List<DayBookRowInput>();
        /// <summary>
        /// The label and amount pairs keep their list order for printing.
        /// </summary>
        public List<(string Label, decimal Amount)> Summary { get; } = new List<(string, decimal)>();
        /// <summary>
        /// Holds text-valued summary lines, separate from the numeric Summary.
        /// </summary>
        public List<(string Label, string Value)> SummaryText { get; } = new List<(string, string)>();
    }
}
