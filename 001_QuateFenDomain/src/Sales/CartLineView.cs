using System;
using System.Globalization;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// How a cart line is shown: the quantity and unit price in the unit the line is read in,
    /// plus the detail texts restating it in the big unit.
    /// </summary>
    public sealed class CartLineDisplay
    {
        public CartLineKind Kind { get; internal set; }
        public decimal Qty { get; internal set; }
        public decimal UnitPrice { get; internal set; }
        public string Unit { get; internal set; } = "";
        public decimal UnitsPerBig { get; internal set; } = 1m;
        public string QtyDetail { get; internal set; } = "";
        public string PriceDetail { get; internal set; } = "";
    }

    /// <summary>
    /// Builds display values and detail texts for one cart line and converts typed unit prices back
    /// to big-unit prices.
    /// </summary>
    public static class CartLineView
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Shows a line in its sold unit when one is recorded, in retail pieces when a fraction of
        /// a big unit is sold by the piece, and otherwise as it is stored.
        /// </summary>
        public static CartLineDisplay Of(decimal amount, decimal price, decimal qtyInQty, string soldUnit, decimal soldQty, string bigName, string smallName, bool retailPieces)
        {
            string big = (bigName ?? "").Trim();
            string small = (smallName ?? "").Trim();
            string sold = (soldUnit ?? "").Trim();
            var shown = new CartLineDisplay { Kind = CartLineKind.Normal, Qty = amount, Unit = big, UnitPrice = price, UnitsPerBig = 1m };
            try
            {
                // amount > 0 guards the division below; a sold unit equal to the big name uses the
                // stored view.
                if (sold.Length > 0 && soldQty > 0m && amount > 0m && sold != big)
                {
                    // Units per big are inferred from the stored ratio, e.g. soldQty 6 over amount
                    // 0.5 gives 12; Snap absorbs rounding drift.
                    decimal perBig = Snap(soldQty / amount);
                    if (perBig <= 0m) return shown;
                    shown.Kind = CartLineKind.SoldUnit;
                    shown.Qty = soldQty;
                    shown.Unit = sold;
                    shown.UnitsPerBig = perBig;
                    shown.UnitPrice = Math.Round(price / perBig, 4);
                }
                else if (retailPieces && qtyInQty > 1m && amount > 0m && amount < 1m && small.Length > 0 && small != big)
                {
                    shown.Kind = CartLineKind.RetailPiece;
                    shown.Qty = Snap(amount * qtyInQty);
                    shown.Unit = small;
                    shown.UnitsPerBig = qtyInQty;
                    shown.UnitPrice = Math.Round(price / qtyInQty, 4);
                }
                else
                {
                    return shown;
                }

                shown.QtyDetail = "= " + amount.ToString("0.####", Inv) + " " + big;
                shown.PriceDetail = (big.Length > 0 ? "ال" + big + " " : "") + price.ToString("0.00", Inv);
            }
            catch (ArithmeticException)
            {
                return new CartLineDisplay { Kind = CartLineKind.Normal, Qty = amount, Unit = big, UnitPrice = price };
            }
            return shown;
        }

        /// <summary>The big-unit price for a unit price typed against a shown line.</summary>
        public static decimal ToBigPrice(CartLineDisplay shown, decimal unitPrice)
        {
            if (shown == null) return unitPrice;
            decimal perBig = shown.UnitsPerBig > 0m ? shown.UnitsPerBig : 1m;
            // Inverse of the display division, e.g. unit price 2.5 at 12 per big gives 30.
            return Math.Round(unitPrice * perBig, 4);
        }

        /// <summary>Rounds to 4 places and snaps to the whole number when within 0.001 of it.</summary>
        private static decimal Snap(decimal v)
        {
            decimal rounded = Math.Round(v, 4);
            decimal whole = Math.Round(rounded, 0);
            // Example: 11.9996 becomes 12, but 11.998 stays 11.998.
            return Math.Abs(rounded - whole) < 0.001m ? whole : rounded;
        }
    }
}
