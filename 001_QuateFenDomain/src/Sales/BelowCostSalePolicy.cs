using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// One line of a sale payload, normalised for the below-cost check. Kept as
    /// plain decimals so the policy stays unit-testable in isolation; the caller
    /// extracts these values.
    /// </summary>
    public sealed class BelowCostSaleLine
    {
        /// <summary>Selling price per unit as entered on this invoice.</summary>
        public decimal UnitPrice { get; set; }

        /// <summary>Stored weighted-average unit cost at the moment of the sale.</summary>
        public decimal UnitCost { get; set; }

        /// <summary>Sold quantity on this line.</summary>
        public decimal Quantity { get; set; }

        /// <summary>Arabic item display name, for the warning.</summary>
        public string Name { get; set; } = "";
    }

    /// <summary>One offending line inside a <see cref="BelowCostSaleDecision"/>.</summary>
    public sealed class BelowCostLine
    {
        /// <summary>
        /// These are copied from the input line. UnitShortfall is positive only because Evaluate
        /// adds a line only when price is below cost.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public decimal UnitCost { get; set; }
        public decimal Quantity { get; set; }

        /// <summary>Per-unit shortfall below cost (positive number).</summary>
        public decimal UnitShortfall => UnitCost - UnitPrice;

        /// <summary>Total shortfall for this line (unit shortfall × quantity).</summary>
        public decimal LineShortfall => UnitShortfall * Quantity;

        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Outcome of <see cref="BelowCostSalePolicy.Evaluate"/>: whether the manager
    /// must be asked before saving, and if so exactly which lines are below cost.
    /// </summary>
    public sealed class BelowCostSaleDecision
    {
        /// <summary>True when the sale must be held until the manager confirms.</summary>
        public bool RequiresConfirmation { get; set; }

        /// <summary>The offending lines; empty when no confirmation is required.</summary>
        public IReadOnlyList<BelowCostLine> Lines { get; set; } = new List<BelowCostLine>();

        /// <summary>Sum of all offending lines' total shortfall.</summary>
        public decimal TotalShortfall { get; set; }

        /// <summary>ready-to-show message: lists the items + losses and asks to continue.</summary>
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// البيع بسعر أقل من سعر التكلفة: المدير لما يبيع صنف بسعر تحت التكلفة
    /// بتظهر له رسالة فيها الأصناف والخسارة ويختار يكمّل ولا لأ.
    ///
    /// Pure - no DB - so it is fully unit testable. The check is strict
    /// (price must be >= cost, no equality slack).
    /// </summary>
    public static class BelowCostSalePolicy
    {
        /// <summary>
        /// Decides whether a sale payload crosses the manager's below-cost line.
        /// Only managers can be shown the prompt; a non-manager payload always
        /// returns the unchanged (no-confirmation) decision. A null line set
        /// likewise returns the unchanged decision.
        /// </summary>
        /// <param name="lines">Normalised payload lines to check.</param>
        /// <param name="isManager">True when the caller is a manager.</param>
        public static BelowCostSaleDecision Evaluate(IEnumerable<BelowCostSaleLine> lines, bool isManager)
        {
            var decision = new BelowCostSaleDecision();
            // Returns a fresh decision with RequiresConfirmation false, empty Lines and zero
            // TotalShortfall.
            if (!isManager || lines == null) return decision;

            var offenders = new List<BelowCostLine>();
            foreach (var line in lines)
            {
                // Null entries in the sequence are skipped rather than throwing.
                if (line == null) continue;
                // No cost basis is not "below cost" - there is nothing to compare.
                // Quantity 0 likewise can't lose money.
                if (line.UnitCost <= 0m || line.Quantity <= 0m) continue;

                // A price equal to cost passes. A zero or negative price against a positive cost
                // counts as an offender.
                if (line.UnitPrice < line.UnitCost) // strictly below cost
                {
                    offenders.Add(new BelowCostLine
                    {
                        Name = string.IsNullOrWhiteSpace(line.Name) ? "(صنف بلا اسم)" : line.Name,
                        UnitPrice = line.UnitPrice,
                        UnitCost = line.UnitCost,
                        Quantity = line.Quantity
                    });
                }
            }

            if (offenders.Count == 0) return decision;

            decision.RequiresConfirmation = true;
            decision.Lines = offenders;
            // Example: cost 50, price 40, qty 3 gives 30. Cost 20, price 18, qty 5 gives 10. The
            // total is 40.
            decision.TotalShortfall = offenders.Sum(o => o.LineShortfall);
            decision.Message = BuildMessage(offenders, decision.TotalShortfall);
            return decision;
        }

        /// <summary>
        /// Decides whether a single unit price edit is below cost. An unknown
        /// cost basis or a price at or above cost returns a no-confirmation
        /// decision.
        /// </summary>
        /// <param name="name">Arabic item name, for the warning.</param>
        /// <param name="unitPrice">The edited unit price as entered.</param>
        /// <param name="unitCost">Stored weighted-average unit cost (cost basis).</param>
        public static BelowCostSaleDecision EvaluatePriceEdit(string name, decimal unitPrice, decimal unitCost)
        {
            var decision = new BelowCostSaleDecision();
            // Same cost guard as Evaluate, but there is no manager check. Quantity is fixed at 1,
            // so TotalShortfall equals the unit shortfall.
            if (unitCost <= 0m) return decision; // no cost basis => not below cost
            if (unitPrice >= unitCost) return decision; // strict, price >= cost does not trigger

            var line = new BelowCostLine
            {
                Name = string.IsNullOrWhiteSpace(name) ? "(صنف بلا اسم)" : name,
                UnitPrice = unitPrice,
                UnitCost = unitCost,
                Quantity = 1m
            };

            // InvariantCulture with "0.##" always prints '.' and drops trailing zeros. Example:
            // 12.50 prints "12.5" and 3.456 prints "3.46".
            var inv = CultureInfo.InvariantCulture;
            decision.RequiresConfirmation = true;
            decision.Lines = new List<BelowCostLine> { line };
            decision.TotalShortfall = line.UnitShortfall;
            decision.Message =
                "تنبيه: سعر البيع المحدد (" + unitPrice.ToString("0.##", inv) + " ج) "
                + "أقل من متوسط تكلفة الصنف (" + unitCost.ToString("0.##", inv) + " ج).\n\n"
                + "الصنف: " + line.Name + "\n"
                + "الفرق: " + line.UnitShortfall.ToString("0.##", inv) + " ج على الوحدة.\n\n"
                + "هل تريد المتابعة؟";
            return decision;
        }

        // Cap the listed items so a giant basket doesn't explode the dialog; the
        // total shortfall still covers everything.
        private static string BuildMessage(IReadOnlyList<BelowCostLine> offenders, decimal total)
        {
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            // The wording switches between singular and plural on the offender count.
            sb.Append(offenders.Count == 1
                ? "فيه صنف في الفاتورة بسعر بيع **أقل من تكلفة شرائه**:"
                : $"فيه {offenders.Count} أصناف في الفاتورة بسعر بيع **أقل من تكلفة شرائها**:");
            sb.Append("\n\n");

            // Example: 13 offenders lists 10 items plus a line counting 3 more. The total passed
            // in still sums all 13.
            const int showLimit = 10;
            foreach (var o in offenders.Take(showLimit))
            {
                sb.Append("  • ").Append(o.Name)
                  .Append("  —  بيع ").Append(o.UnitPrice.ToString("0.##", inv))
                  .Append(" / تكلفة ").Append(o.UnitCost.ToString("0.##", inv))
                  .Append("  (فرق ").Append(o.UnitShortfall.ToString("0.##", inv))
                  .Append(" × ").Append(o.Quantity.ToString("0.##", inv))
                  .Append(" = ").Append(o.LineShortfall.ToString("0.##", inv))
                  .Append(")\n");
            }
            if (offenders.Count > showLimit)
                sb.Append("  … و").Append(offenders.Count - showLimit).Append(" صنف آخر\n");

            sb.Append("\nإجمالي الخسارة على الفاتورة: ").Append(total.ToString("0.##", inv)).Append("\n\n");
            sb.Append("تحب تكمّل الحفظ؟");
            return sb.ToString();
        }
    }
}
