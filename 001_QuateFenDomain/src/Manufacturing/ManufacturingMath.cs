using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Manufacturing
{
    /// <summary>
    /// Manufacturing math and variance classification — pure arithmetic and
    /// branch logic, platform-free and unit-testable.
    /// </summary>
    public static class ManufacturingMath
    {
        public const string VarianceStateUnfavorable = "انحراف غير ملائم (إسراف)";
        public const string VarianceStateFavorable = "انحراف ملائم (توفير)";
        public const string VarianceStateOverLoaded = "زيادة محملة على المنتج";
        public const string VarianceStateMatched = "مطابق للمعيار (Standard)";

        /// <summary>
        /// Variance states:
        ///   H &gt; 0                                   → Unfavorable
        ///   H == 0 &amp;&amp; Net &gt; Total                     → OverLoaded
        ///   H &lt; 0 OR (Net &lt; Total &amp;&amp; H == 0)           → Favorable
        ///   else                                    → Matched
        /// </summary>
        public static string ClassifyVariance(decimal totalAmount, decimal netAmount, decimal hAmount)
        {
            // Any positive H wins regardless of the Net/Total comparison.
            if (hAmount > 0m)
                return VarianceStateUnfavorable;
            // Net above Total counts as over-loaded only when H is exactly zero.
            if (hAmount == 0m && netAmount > totalAmount)
                return VarianceStateOverLoaded;
            // The Net < Total part is reached only when H is zero, since positive H returned
            // earlier.
            if (hAmount < 0m || (netAmount < totalAmount && hAmount == 0m))
                return VarianceStateFavorable;
            // Reached only when H is zero and Net equals Total.
            return VarianceStateMatched;
        }

        /// <summary>
        /// A consumed raw-material line as the cost math sees it.
        /// </summary>
        public struct ConsumedItemSnapshot
        {
            public decimal NetAmount;
            public decimal HAmount;
            public decimal Price;

            public ConsumedItemSnapshot(decimal netAmount, decimal hAmount, decimal price)
            {
                NetAmount = netAmount;
                HAmount = hAmount;
                Price = price;
            }
        }

        /// <summary>
        /// The batch's total cost = Σ max(0, Net − H) ⋅ Price + expenses.
        /// Each line is clamped on its own, so items are never netted against
        /// each other.
        /// </summary>
        public static decimal CalculateBatchTotalCost(
            IEnumerable<ConsumedItemSnapshot> items,
            decimal totalExpenses)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            decimal totalItemCosts = 0m;
            foreach (ConsumedItemSnapshot it in items)
            {
                // Example: Net 10, H 12, price 5 gives 0, not −10, so one line's surplus never
                // lowers another line's cost.
                decimal itemNet = it.NetAmount - it.HAmount;
                if (itemNet < 0m) itemNet = 0m; // clamp per item, before multiplying by price
                totalItemCosts += itemNet * it.Price;
            }
            // Expenses are added as given, even when negative.
            return totalItemCosts + totalExpenses;
        }

        /// <summary>
        /// The batch's unit cost = batch total cost / batch qty; a zero or
        /// negative batch qty yields 0.
        /// </summary>
        public static decimal ComputeBatchUnitCost(decimal batchTotalCost, decimal batchQty)
        {
            // Guards the division; a zero-qty batch reports unit cost 0 rather than throwing.
            if (batchQty <= 0m)
                return 0m;
            return batchTotalCost / batchQty;
        }

        /// <summary>
        /// Batch size from the input side: qty = floor(input / standard weight
        /// per unit), wastage = the remainder clamped at 0. A non-positive
        /// standard weight yields qty 0 with the whole input as wastage; a
        /// non-positive input yields (0, 0).
        /// </summary>
        public static (decimal Qty, decimal Wastage) EstimateBatchQty(
            decimal totalInputWeight,
            decimal oneUnitStandardWeight)
        {
            // Checked before the input guard, so a negative input with a bad standard weight is
            // returned as negative wastage.
            if (oneUnitStandardWeight <= 0m)
                return (Qty: 0m, Wastage: totalInputWeight);

            if (totalInputWeight <= 0m)
                return (Qty: 0m, Wastage: 0m);

            // Example: input 10.5 at standard 2 gives qty 5 and wastage 0.5.
            decimal qty = Math.Floor(totalInputWeight / oneUnitStandardWeight);
            decimal wastage = totalInputWeight - qty * oneUnitStandardWeight;
            // Guards against a negative remainder.
            if (wastage < 0m) wastage = 0m;
            return (Qty: qty, Wastage: wastage);
        }

        /// <summary>
        /// Weighted-average unit cost after adding a new batch to existing
        /// stock. Negative quantities and a negative old cost count as zero;
        /// with no quantity at all the new batch's unit cost is returned.
        /// </summary>
        public static decimal ComputeWeightedAverageCost(
            decimal oldStockQty,
            decimal oldStockCost,
            decimal newBatchQty,
            decimal newBatchUnitCost)
        {
            // Clamping happens before the total, so negative stock does not reduce the divisor.
            if (oldStockQty < 0m) oldStockQty = 0m;
            if (newBatchQty < 0m) newBatchQty = 0m;
            if (oldStockCost < 0m) oldStockCost = 0m;
            decimal totalQty = oldStockQty + newBatchQty;
            // With no quantity on either side the new unit cost is returned unclamped, even if
            // negative.
            if (totalQty <= 0m)
                return newBatchUnitCost;
            // Example: 10 at 4 plus 30 at 8 gives (40 + 240) / 40 = 7.
            return (oldStockQty * oldStockCost + newBatchQty * newBatchUnitCost) / totalQty;
        }
    }
}
