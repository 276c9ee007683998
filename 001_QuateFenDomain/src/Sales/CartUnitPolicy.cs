using System;
using QuateFen.Domain.Items;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// A line restated in a unit: the count in the big unit, the count in small units, the price
    /// per big unit, the unit and quantity sold in, and whether the price moved.
    /// </summary>
    public sealed class UnitSaleResult
    {
        public decimal AmountBig { get; set; }
        public decimal TotalSmall { get; set; }
        public decimal LinePricePerBig { get; set; }
        public string SoldUnit { get; set; }
        public decimal SoldQty { get; set; }
        public bool PriceChanged { get; set; }
    }

    /// <summary>
    /// Turns a count in one ladder rung, or a typed total, into the line's stored big-unit amount
    /// and per-big price.
    /// </summary>
    public static class CartUnitPolicy
    {
        public const string CountRefusal = "الكمية لازم تكون أكبر من صفر.\n\nلو عايز تشيل الصنف، استخدم حذف الصف من السلة.";

        /// <summary>A retail sale needs the retail choice, more than one piece per big unit and a
        /// retail price.</summary>
        public static bool IsRetailSale(bool retailRadio, decimal qtyinqty, decimal retailPrice)
        {
            return retailRadio && qtyinqty > 1m && retailPrice > 0m;
        }

        /// <summary>The big-unit price a retail price implies, or the current line price when
        /// there is no retail price.</summary>
        public static decimal SmallPricePerBig(decimal retailPrice, decimal smallInBig, decimal currentLinePrice)
        {
            // A missing SmallInBig counts as 1, so the retail price then becomes the big price
            // itself.
            decimal per = smallInBig > 0m ? smallInBig : 1m;
            return retailPrice > 0m ? retailPrice * per : currentLinePrice;
        }

        /// <summary>Null for a positive count, else the refusal text.</summary>
        public static string ValidateCount(decimal count)
        {
            return count <= 0m ? CountRefusal : null;
        }

        /// <summary>
        /// Sells <paramref name="count"/> units of a rung: Small prices through the retail price,
        /// Mid through the mid price (or one derived from the big price); the big unit keeps the
        /// current price unless the line was in a smaller unit and a big price is known.
        /// </summary>
        public static UnitSaleResult SellInUnit(UnitTiers tiers, UnitTier tier, decimal count, decimal bigPrice, decimal midPrice, decimal retailPrice, decimal currentLinePrice, bool lineInSmallerUnit = false)
        {
            if (tiers == null) throw new ArgumentNullException(nameof(tiers));
            // per only feeds the Small and big branches; Mid divides by MidInBig directly.
            decimal per = tiers.SmallInBig > 0m ? tiers.SmallInBig : 1m;

            if (tier == UnitTier.Small && tiers.HasSmall)
            {
                // Example: retail 2.5 with 12 per big gives a per-big price of 30; count 18 gives
                // AmountBig 1.5.
                decimal smallPrice = SmallPricePerBig(retailPrice, per, currentLinePrice);
                return new UnitSaleResult
                {
                    AmountBig = count / per,
                    TotalSmall = count,
                    LinePricePerBig = smallPrice,
                    SoldUnit = tiers.SmallName,
                    SoldQty = count,
                    PriceChanged = smallPrice != currentLinePrice,
                };
            }

            if (tier == UnitTier.Mid && tiers.HasMid)
            {
                decimal mid = midPrice > 0m ? midPrice : UnitTierPolicy.DeriveMidPrice(bigPrice, tiers.MidInBig);
                // The mid price is scaled back to a per-big price, e.g. 40 times 3 mid per big
                // gives 120.
                decimal midPerBig = mid > 0m ? mid * tiers.MidInBig : currentLinePrice;
                return new UnitSaleResult
                {
                    AmountBig = count / tiers.MidInBig,
                    TotalSmall = count * tiers.SmallInMid,
                    LinePricePerBig = midPerBig,
                    SoldUnit = tiers.MidName,
                    SoldQty = count,
                    PriceChanged = midPerBig != currentLinePrice,
                };
            }

            // A big-unit sale keeps the current price except when returning from a smaller unit
            // whose per-big price differs.
            decimal bigPerBig = lineInSmallerUnit && bigPrice > 0m ? bigPrice : currentLinePrice;
            return new UnitSaleResult
            {
                AmountBig = count,
                TotalSmall = count * per,
                LinePricePerBig = bigPerBig,
                SoldUnit = tiers.BigName,
                SoldQty = count,
                PriceChanged = bigPerBig != currentLinePrice,
            };
        }

        /// <summary>
        /// The quantity a typed line total stands for: in retail pieces for a retail sale, else in
        /// the big unit at the current price. Null for a non-positive total, no tiers, or no price.
        /// </summary>
        public static UnitSaleResult QtyFromTotal(decimal total, bool retailSale, UnitTiers tiers, decimal retailPrice, decimal currentLinePrice)
        {
            if (total <= 0m || tiers == null) return null;
            decimal per = tiers.SmallInBig > 0m ? tiers.SmallInBig : 1m;

            if (retailSale && per > 1m && retailPrice > 0m)
            {
                // Example: total 15 at retail 2.5 gives 6 pieces; with 12 per big that is 0.5 big
                // units at 30 per big.
                decimal pieces = total / retailPrice;
                decimal pricePerBig = retailPrice * per;
                return new UnitSaleResult
                {
                    AmountBig = pieces / per,
                    TotalSmall = pieces,
                    LinePricePerBig = pricePerBig,
                    SoldUnit = tiers.SmallName,
                    SoldQty = pieces,
                    PriceChanged = pricePerBig != currentLinePrice,
                };
            }

            // A zero or negative price would divide by zero, so no quantity is derived.
            if (currentLinePrice <= 0m) return null;
            decimal amount = total / currentLinePrice;
            return new UnitSaleResult
            {
                AmountBig = amount,
                TotalSmall = amount * per,
                LinePricePerBig = currentLinePrice,
                SoldUnit = null,
                SoldQty = 0m,
                PriceChanged = false,
            };
        }
    }
}
