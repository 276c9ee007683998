using System;
using System.Globalization;
using QuateFen.Domain.Items;
using QuateFen.Domain.Validators;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// A cart line's stored shape as a value: <c>AmountBig</c> the count in the big unit,
    /// <c>Price</c> the per-big-unit price, <c>SoldUnit</c> the unit the line was sold in,
    /// <c>SoldQty</c> the quantity in that unit, and the three catalogue tier prices
    /// (<c>BoxPrice</c>, <c>PriceMid</c>, <c>RetailPrice</c>).
    /// </summary>
    public sealed class CartLineSnapshot
    {
        public decimal AmountBig { get; set; }
        public decimal Price { get; set; }
        public string SoldUnit { get; set; }
        public decimal SoldQty { get; set; }
        public decimal BoxPrice { get; set; }
        public decimal PriceMid { get; set; }
        public decimal RetailPrice { get; set; }
    }

    /// <summary>
    /// A resolved cart-line edit: either a refusal (<see cref="Refusal"/> set) or an edit
    /// (<see cref="Result"/> set; <see cref="SmallerUnit"/> says whether the line is restated in
    /// a smaller unit). Both null means the edit is not applicable and the caller does nothing.
    /// </summary>
    public sealed class CartLineEdit
    {
        public string Refusal { get; internal set; }
        public UnitSaleResult Result { get; internal set; }
        public bool SmallerUnit { get; internal set; }

        /// <summary>True when the edit is not applicable and the caller no-ops: neither a
        /// result nor a refusal.</summary>
        public bool NoOp { get { return Refusal == null && Result == null; } }
    }

    /// <summary>
    /// Resolves typed and stepped count edits on a cart line into stored values, and prices or
    /// stocks a line per ladder rung.
    /// </summary>
    public static class CartLineEditPolicy
    {
        /// <summary>
        /// The price triple one sold line reads: <c>QuantityOnly</c> quotes no prices, so every
        /// tier price is zero; otherwise the triple passes through unchanged.
        /// </summary>
        public static (decimal BoxPrice, decimal PriceMid, decimal RetailPrice) PricesFor(
            CartPriceMode mode, decimal boxPrice, decimal priceMid, decimal retailPrice)
        {
            if (mode == CartPriceMode.QuantityOnly) return (0m, 0m, 0m);
            return (boxPrice, priceMid, retailPrice);
        }

        /// <summary>How many units of a rung one big unit holds — <c>Small</c> = <c>SmallInBig</c>,
        /// <c>Mid</c> = <c>MidInBig</c>, otherwise 1 — and 1 when there are no tiers.</summary>
        public static decimal UnitsPerBig(UnitTiers t, UnitTier tier)
        {
            if (t == null) return 1m;
            if (tier == UnitTier.Small && t.HasSmall) return t.SmallInBig;
            if (tier == UnitTier.Mid && t.HasMid) return t.MidInBig;
            return 1m;
        }

        /// <summary>Which ladder rung a sold-unit name denotes, by exact ordinal match, or null
        /// when it matches none or there are no tiers.</summary>
        public static UnitTier? TierOf(UnitTiers t, string soldUnit)
        {
            if (t == null) return null;
            // A null sold unit is treated as empty, so it maps to no rung rather than throwing.
            string s = (soldUnit ?? string.Empty).Trim();
            if (s.Length == 0) return null;
            // Small is tested before Mid, so if both rungs share a name the line reads as Small.
            if (t.HasSmall && string.Equals(s, t.SmallName, StringComparison.Ordinal)) return UnitTier.Small;
            if (t.HasMid && string.Equals(s, t.MidName, StringComparison.Ordinal)) return UnitTier.Mid;
            return null;
        }

        /// <summary>The quantity the line stands at in its sold unit: the sold quantity when sold
        /// in a smaller rung, else the count in the big unit.</summary>
        public static decimal ShownQty(UnitTiers t, CartLineSnapshot s)
        {
            // A smaller-rung line with a zero SoldQty falls back to AmountBig, so Step never moves
            // from a zero count.
            return s == null
                ? 0m
                : (TierOf(t, s.SoldUnit).HasValue && s.SoldQty > 0 ? s.SoldQty : s.AmountBig);
        }

        /// <summary>
        /// A not-positive typed count is refused. A line sold in a smaller rung is restated through
        /// <see cref="CartUnitPolicy.SellInUnit"/>; any other line keeps the count in the big unit
        /// at its current price.
        /// </summary>
        public static CartLineEdit Typed(UnitTiers t, CartPriceMode mode, CartLineSnapshot s, decimal typed)
        {
            // Validation runs before the null check, so a non-positive count is refused even with
            // no line.
            string refusal = CartUnitPolicy.ValidateCount(typed);
            if (refusal != null) return new CartLineEdit { Refusal = refusal };
            // No line to edit: both fields stay null and the caller no-ops.
            if (s == null) return new CartLineEdit();
            UnitTier? tier = TierOf(t, s.SoldUnit);
            if (tier.HasValue)
            {
                var prices = PricesFor(mode, s.BoxPrice, s.PriceMid, s.RetailPrice);
                UnitSaleResult r = CartUnitPolicy.SellInUnit(t, tier.Value, typed,
                    prices.BoxPrice, prices.PriceMid, prices.RetailPrice, s.Price, true);
                return new CartLineEdit { Result = r, SmallerUnit = true };
            }
            // Without a small rung SmallInBig is zero and per becomes 1, e.g. typed 3 gives
            // TotalSmall 3; with SmallInBig 12 it gives 36.
            decimal per = (t != null && t.SmallInBig > 0m) ? t.SmallInBig : 1m;
            return new CartLineEdit
            {
                Result = new UnitSaleResult
                {
                    AmountBig = typed,
                    TotalSmall = typed * per,
                    LinePricePerBig = s.Price,
                    SoldUnit = null,
                    SoldQty = 0,
                    PriceChanged = false,
                },
                SmallerUnit = false,
            };
        }

        /// <summary>
        /// The typed text of the count, parsed and resolved through <see cref="Typed"/>; text
        /// that is not a number is refused.
        /// </summary>
        public static CartLineEdit TypedText(UnitTiers t, CartPriceMode mode, CartLineSnapshot s, string text)
        {
            decimal typed;
            // Text is normalized first so dialog input in other digit or separator forms parses.
            if (!PriceInputResolver.TryParse(UnitCountDialogText.Normalize(text), out typed))
                return new CartLineEdit { Refusal = "اكتب العدد بالأرقام (مثال: 7 أو 2.5)." };
            return Typed(t, mode, s, typed);
        }

        /// <summary>
        /// The +1/-1 step: moves the <see cref="ShownQty"/> by <paramref name="delta"/> and resolves
        /// the new count (no-op when it drops to zero or below).
        /// </summary>
        public static CartLineEdit Step(UnitTiers t, CartPriceMode mode, CartLineSnapshot s, int delta)
        {
            if (s == null) return new CartLineEdit();
            decimal next = ShownQty(t, s) + delta;
            // Dropping to zero is a silent no-op, not a refusal; removing a line is a separate
            // action.
            return next <= 0 ? new CartLineEdit() : Typed(t, mode, s, next);
        }

        /// <summary>
        /// The price of one unit at a ladder rung. <c>QuantityOnly</c> derives every rung from the
        /// big price (<c>Price / units-per-big</c>); otherwise Small takes the retail price and Mid
        /// the mid price (or one derived from the box price), each falling back to the derived big
        /// price; the big rung takes the box price for a line sold in a smaller rung, else the
        /// line's price.
        /// </summary>
        public static decimal UnitPriceFor(CartPriceMode mode, UnitTiers t, UnitTier tier, CartLineSnapshot s)
        {
            if (s == null) return 0m;
            decimal per = UnitsPerBig(t, tier);
            // Example: Price 120 with MidInBig 4 gives 30 per mid unit in QuantityOnly mode.
            if (mode == CartPriceMode.QuantityOnly) return per > 0m ? s.Price / per : s.Price;
            bool smallSold = TierOf(t, s.SoldUnit).HasValue;
            if (tier == UnitTier.Small && t != null && t.HasSmall)
                return s.RetailPrice > 0m ? s.RetailPrice : (per > 0m ? s.Price / per : s.Price);
            if (tier == UnitTier.Mid && t != null && t.HasMid)
            {
                if (s.PriceMid > 0m) return s.PriceMid;
                // Mid falls back to a price derived from the box price, then to Price divided by
                // MidInBig.
                decimal derived = Items.UnitTierPolicy.DeriveMidPrice(s.BoxPrice, t.MidInBig);
                return derived > 0m ? derived : (per > 0m ? s.Price / per : s.Price);
            }
            // A line sold in a smaller rung holds a per-big price worked out from that rung, so
            // the box price is preferred when known.
            return smallSold && s.BoxPrice > 0m ? s.BoxPrice : s.Price;
        }

        /// <summary>The stock in units of a rung: <c>stockBig * units-per-big</c> for a positive
        /// stock, otherwise null.</summary>
        public static decimal? AvailableIn(UnitTiers t, UnitTier tier, decimal stockBig)
        {
            // Zero or negative stock gives null, not zero, so callers can tell "none known" from a
            // count.
            return stockBig > 0m ? (decimal?)(stockBig * UnitsPerBig(t, tier)) : null;
        }
    }

    /// <summary>
    /// Renders a cart line's price for editing and turns shown or edited text back into a value.
    /// </summary>
    public static class PriceEditText
    {
        /// <summary>The total column's decimals.</summary>
        public const int TotalDecimals = 2;

        /// <summary>The unit-count boxes' decimals.</summary>
        public const int UnitDecimals = 4;

        /// <summary>The price text for one cell, culture-aware: rounded away from zero to
        /// <paramref name="decimals"/> places (clamped to 0..8) and rendered without trailing
        /// zeros.</summary>
        public static string Display(decimal value, int decimals, CultureInfo culture)
        {
            if (decimals < 0) decimals = 0;
            if (decimals > 8) decimals = 8;
            // Rounding happens before formatting so the '#' pattern cannot apply its own midpoint
            // rule; e.g. 2.345 at 2 decimals shows 2.35.
            decimal rounded = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            string pattern = decimals == 0 ? "0" : "0." + new string('#', decimals);
            return rounded.ToString(pattern, culture ?? CultureInfo.InvariantCulture);
        }

        /// <summary>Parses shown/typed price text under <paramref name="culture"/>, falling back to
        /// invariant parsing; false when the text is not a number (including empty/whitespace).</summary>
        public static bool TryParse(string text, CultureInfo culture, out decimal value)
        {
            value = 0m;
            if (string.IsNullOrWhiteSpace(text)) return false;
            string trimmed = text.Trim();
            // The culture parse is tried first, so text valid in both cultures, such as "1,234",
            // takes the culture's reading.
            return decimal.TryParse(trimmed, System.Globalization.NumberStyles.Number,
                culture ?? CultureInfo.CurrentCulture, out value)
                || decimal.TryParse(trimmed, System.Globalization.NumberStyles.Number,
                    CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// The commit rule for an edited box: an unchanged shown text keeps the original price
        /// exactly, otherwise the text is parsed.
        /// </summary>
        public static bool TryResolve(string text, string shownText, decimal original, CultureInfo culture, out decimal value)
        {
            // Re-parsing rounded display text would lose precision; e.g. an original 3.33333 shown
            // as "3.33" stays 3.33333 if left untouched.
            if (text != null && shownText != null && string.Equals(text.Trim(), shownText.Trim(), StringComparison.Ordinal))
            {
                value = original;
                return true;
            }
            return TryParse(text, culture, out value);
        }
    }
}
