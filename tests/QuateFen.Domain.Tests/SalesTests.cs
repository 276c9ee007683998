/*
 * Exercises the sales, cart, unit-ladder, pricing, layout, connection-settings and e-commerce
 * listing policies of the domain library through xUnit facts. Each fact calls static policy
 * methods with fixed inputs and often packs several result fields into one tuple, so a single
 * assertion checks a whole result. Two helpers build unit ladders with UnitTierPolicy.Resolve, and
 * the cart, dialog and tier tests reuse them. No fact changes shared state, so the facts can run
 * in any order. The one async fact awaits a code generator that is given a stub lookup delegate.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuateFen.Domain.DTOs;
using QuateFen.Domain.Ecommerce;
using QuateFen.Domain.Items;
using QuateFen.Domain.Sales;
using QuateFen.Domain.Validators;
using Xunit;

public sealed class SalesTests
{
    /// <summary>
    /// Holds the invariant culture, so the price-text parsing and formatting checks do not depend
    /// on the machine's regional settings.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Builds a two-tier ladder: a big unit with no middle unit, 12 small units per big, and a
    /// middle count of 0. Half a big is therefore 6 small units in the cart tests.
    /// </summary>
    private static UnitTiers TwoTier() { return UnitTierPolicy.Resolve("كرتونة", null, "علبة", 12m, 0m); }
    /// <summary>
    /// Builds a three-tier ladder with 240 small units per big and 20 middle units per big, so each
    /// middle unit holds 240 / 20 = 12 small units.
    /// </summary>
    private static UnitTiers ThreeTier() { return UnitTierPolicy.Resolve("كرتونة", "علبة", "قطعة", 240m, 20m); }

    [Fact]
    public void ZeroLineSalePolicy_AsksBeforeSavingZeroLines()
    {
        // Three lines cover the cases: zero quantity with a price, a normal line, and an unnamed
        // line where both quantity and price are zero.
        var lines = new[]
        {
            new ZeroLineInput { Name = "Pen", Quantity = 0m, UnitPrice = 5m },
            new ZeroLineInput { Name = "Cup", Quantity = 2m, UnitPrice = 10m },
            new ZeroLineInput { Name = "", Quantity = 0m, UnitPrice = 0m },
        };
        var d = ZeroLineSalePolicy.Evaluate(lines, true);
        // Pen and the unnamed line both have zero quantity, which gives 2. Only the unnamed line
        // also has zero price, which gives 1. Cup is not flagged, and any flagged line forces
        // confirmation.
        Assert.Equal((true, 2, 1), (d.RequiresConfirmation, d.ZeroQtyCount, d.ZeroPriceCount));
        // The unnamed line is listed under a placeholder name. Its kind marks that both values are
        // zero, not only the quantity.
        Assert.Equal(new[] { (ZeroLineKind.ZeroQuantity, "Pen"), (ZeroLineKind.ZeroQtyAndPrice, "(صنف بلا اسم)") }, d.Lines.Select(l => (l.Kind, l.Name)));
        Assert.StartsWith("فيه 2 أصناف في الفاتورة", d.Message);
        // Passing the purchases document kind changes the wording of the message while the
        // detection stays the same.
        Assert.Contains("فاتورة الشراء", ZeroLineSalePolicy.Evaluate(lines, true, ZeroLineDocumentKind.Purchases).Message);
        // A null line list gives no confirmation and an empty message instead of throwing.
        Assert.Equal((false, ""), (ZeroLineSalePolicy.Evaluate(null, true).RequiresConfirmation, ZeroLineSalePolicy.Evaluate(null, true).Message));
        // With the second argument false the check is switched off, even though the same flagged
        // lines are present.
        Assert.False(ZeroLineSalePolicy.Evaluate(lines, false).RequiresConfirmation);
    }

    [Fact]
    public void SaleStampCalculator_ComputesTheInvoiceTotals()
    {
        // Trace: a 10 percent discount on 1000 is 100, so the net is 900. VAT is 14 percent of the
        // 1000 before the discount, which is 140. The final total is 900 + 140 + 50 shipping =
        // 1090.
        var r = SaleStampCalculator.Compute(1000m, 14m, 10m, false, 50m);
        Assert.Equal((140m, 10m, 100m, 900m, 1090m, 50m), (r.Vat, r.DiscountPercent, r.DiscountAmount, r.NetBeforeVat, r.FinalTotal, r.ShippingFee));
        // With the flag true the third argument is an amount, not a percent: 50 off 200 is
        // reported as 25 percent.
        Assert.Equal(25m, SaleStampCalculator.Compute(200m, 0m, 50m, true).DiscountPercent);
        // A negative shipping fee is clamped to 0, so the final total is 900 + 140 = 1040.
        var negative = SaleStampCalculator.Compute(1000m, 14m, 10m, false, -20m);
        Assert.Equal((0m, 1040m), (negative.ShippingFee, negative.FinalTotal));
    }

    [Fact]
    public void SplitPaymentPolicy_ChecksCashAndWalletParts()
    {
        // The two parts, 60 and 40, add up exactly to the total of 100.
        Assert.True(SplitPaymentPolicy.Evaluate(100m, 60m, 40m).IsValid);
        var shortBy = SplitPaymentPolicy.Evaluate(100m, 60m, 30m);
        // The difference is the sum minus the total: 90 - 100 = -10, so a shortfall is negative.
        Assert.Equal((false, -10m), (shortBy.IsValid, shortBy.Difference));
        Assert.Equal("⚠️ ناقص 10 ج  (المجموع 90 / الإجمالي 100)", SplitPaymentPolicy.StatusText(100m, 60m, 30m));
        // With a 300 deposit, 700 of the 1000 is left. The other two amounts, 400 and 300, cover
        // it exactly.
        Assert.True(SplitPaymentPolicy.EvaluateWithDeposit(1000m, 300m, 400m, 300m).IsValid);
        Assert.Equal("✅ المجموع 700 = الباقي بعد الدفعة المبدئية", SplitPaymentPolicy.StatusTextWithDeposit(1000m, 300m, 400m, 300m));
        // The cash payment amount is the sum of its two arguments, 400 + 300. The ledger paid
        // figure is 1000 less 300. Both come to 700.
        Assert.Equal(700m, SplitPaymentPolicy.CashPaymentAmount(400m, 300m));
        Assert.Equal(700m, SplitPaymentPolicy.SaleLedgerPaid(1000m, 300m));
        // Putting the whole 100 in one part and 0 in the other is refused. The message asks for a
        // positive amount in both fields.
        var oneSided = SplitPaymentPolicy.Evaluate(100m, 100m, 0m);
        Assert.False(oneSided.IsValid);
        Assert.Contains("موجب** في الخانتين", oneSided.Message);
        // A deposit above the total gives a remainder of 0 rather than -100.
        Assert.Equal(0m, SplitPaymentPolicy.RemainderAfterDeposit(500m, 600m));
    }

    [Fact]
    public void InvoiceDiscountAmount_ReadsPercentOrPounds()
    {
        // A value of 20 is read as a percent, so 20 percent of 500 is 100.00. A value of 150 is
        // read as a fixed amount and kept as it is.
        Assert.Equal(100.00m, InvoiceDiscountAmount.ForPrint(500m, 20m));
        Assert.Equal(150m, InvoiceDiscountAmount.ForPrint(500m, 150m));
        // 15 percent of 333.33 is 49.9995, which rounds to 50.00 at two decimals.
        Assert.Equal(50.00m, InvoiceDiscountAmount.FromPercent(333.33m, 15m));
        // A negative discount value gives no discount at all.
        Assert.Equal(0m, InvoiceDiscountAmount.ForPrint(500m, -5m));
    }

    [Fact]
    public void CartLineEditPolicy_StepsAndTypesCounts()
    {
        var t = TwoTier();
        // The line holds half a big unit priced 30 per big and is sold as 6 of the small unit, at
        // 2.5 each.
        var line = new CartLineSnapshot { AmountBig = 0.5m, Price = 30m, SoldUnit = "علبة", SoldQty = 6m, RetailPrice = 2.5m };
        Assert.Equal(UnitTier.Small, CartLineEditPolicy.TierOf(t, "علبة"));
        // The shown quantity is counted in the sold unit (6), not in big units (0.5).
        Assert.Equal(6m, CartLineEditPolicy.ShownQty(t, line));
        Assert.Equal(12m, CartLineEditPolicy.UnitsPerBig(t, UnitTier.Small));
        Assert.Equal((30m, 0m, 2.5m), CartLineEditPolicy.PricesFor(CartPriceMode.Priced, 30m, 0m, 2.5m));
        // Quantity-only mode zeroes all three prices, while priced mode passes them through
        // unchanged.
        Assert.Equal((0m, 0m, 0m), CartLineEditPolicy.PricesFor(CartPriceMode.QuantityOnly, 30m, 0m, 2.5m));
        // Stepping +1 in the small unit moves 6 to 7 small units. The amount becomes 7/12 of a
        // big, and the price per big stays at 30.
        var step = CartLineEditPolicy.Step(t, CartPriceMode.Priced, line, 1);
        Assert.True(step.SmallerUnit);
        // 7/12 is a repeating decimal, so the check compares to 10 decimal places.
        Assert.Equal(7m / 12m, step.Result.AmountBig, 10);
        Assert.Equal((7m, 30m), (step.Result.SoldQty, step.Result.LinePricePerBig));
        // A typed count replaces the quantity directly; it is not added to the current one.
        Assert.Equal(8m, CartLineEditPolicy.Typed(t, CartPriceMode.Priced, line, 8m).Result.SoldQty);

        // Text that is not a number is refused with a hint to type digits, before any quantity is
        // touched.
        Assert.Equal("اكتب العدد بالأرقام (مثال: 7 أو 2.5).", CartLineEditPolicy.TypedText(t, CartPriceMode.Priced, line, "abc").Refusal);
        Assert.Equal(CartUnitPolicy.CountRefusal, CartLineEditPolicy.Typed(t, CartPriceMode.Priced, line, 0m).Refusal);
        // One small unit is 1/12 of a big. Stepping down from it is reported as a no-op rather
        // than reaching zero.
        var one = new CartLineSnapshot { AmountBig = 1m / 12m, Price = 30m, SoldUnit = "علبة", SoldQty = 1m, RetailPrice = 2.5m };
        Assert.True(CartLineEditPolicy.Step(t, CartPriceMode.Priced, one, -1).NoOp);
    }

    [Fact]
    public void CartUnitPolicy_SellsInAUnitOrFromATotal()
    {
        // Five middle units at 12 small each is 60 small units, and 60 / 240 = 0.25 of a big. The
        // price per big stays 1200, and the sold unit takes the middle unit's name.
        var sale = CartUnitPolicy.SellInUnit(ThreeTier(), UnitTier.Mid, 5m, 1200m, 0m, 6m, 1200m);
        Assert.Equal((0.25m, 60m, 1200m, "علبة"), (sale.AmountBig, sale.TotalSmall, sale.LinePricePerBig, sale.SoldUnit));
        // A total of 15 at 2.5 per small unit buys 6 small units, and 6 / 12 = 0.5 big. The price
        // per big comes out as 2.5 × 12 = 30, not the 36 that was passed in.
        var fromTotal = CartUnitPolicy.QtyFromTotal(15m, true, TwoTier(), 2.5m, 36m);
        Assert.Equal((0.5m, 6m, 30m), (fromTotal.AmountBig, fromTotal.SoldQty, fromTotal.LinePricePerBig));
        Assert.True(CartUnitPolicy.IsRetailSale(true, 12m, 2.5m));
        // The result is 2.5 × 12 = 30, and the 36 argument does not change it in this case.
        Assert.Equal(30m, CartUnitPolicy.SmallPricePerBig(2.5m, 12m, 36m));
        Assert.Equal(CartUnitPolicy.CountRefusal, CartUnitPolicy.ValidateCount(0m));
        // A zero total yields null instead of a zero-quantity sale.
        Assert.Null(CartUnitPolicy.QtyFromTotal(0m, true, TwoTier(), 2.5m, 36m));
        // A null ladder is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => CartUnitPolicy.SellInUnit(null, UnitTier.Mid, 5m, 1200m, 0m, 6m, 1200m));
    }

    [Fact]
    public void UnitCountDialog_WordsAndReadsTheCount()
    {
        var t = TwoTier();
        Assert.Equal("بيع بالعلبة", UnitCountDialogText.Title("علبة"));
        // Spaces around the unit name are trimmed before it is put into the label.
        Assert.Equal("العدد (علبة) :", UnitCountDialogText.CountLabel(" علبة "));
        // Available stock of 3.8 is shown as 3, so partial units are dropped rather than rounded
        // up to 4.
        Assert.Equal("سعر العلبة 2.5 ج  ·  كرتونة = 12 علبة  ·  المتاح حوالي 3 علبة", UnitCountDialogText.Info("علبة", 2.5m, t, 3.8m));
        // The product is shown with two decimals: 2.5 × 40 = 100.00.
        Assert.Equal("الإجمالي = 2.5 × 40 = 100.00 ج", UnitCountDialogText.Total(2.5m, 40m));
        // Arabic-Indic digits and the Arabic decimal separator are converted to ASCII before
        // parsing.
        Assert.Equal("2.5", UnitCountDialogText.Normalize("٢٫٥"));
        Assert.True(UnitCountDialogText.TryReadCount("٢٫٥", out decimal count, out _));
        Assert.Equal(2.5m, count);
        var line = new CartLineSnapshot { AmountBig = 1m, Price = 30m, RetailPrice = 2.5m };
        // In priced mode the small tier's unit price is the retail price, 2.5.
        Assert.Equal(2.5m, CartLineEditPolicy.UnitPriceFor(CartPriceMode.Priced, t, UnitTier.Small, line));
        // Stock of 2.5 big units equals 2.5 × 12 = 30 small units.
        Assert.Equal(30m, CartLineEditPolicy.AvailableIn(t, UnitTier.Small, 2.5m));

        // A zero count and unreadable text fail with different messages: the shared count refusal
        // and the parse error.
        Assert.False(UnitCountDialogText.TryReadCount("0", out _, out string zero));
        Assert.Equal(CartUnitPolicy.CountRefusal, zero);
        Assert.False(UnitCountDialogText.TryReadCount("abc", out _, out string parse));
        Assert.Equal(UnitCountDialogText.ParseError, parse);
        // With no stock, no availability figure is returned, so the dialog gets null.
        Assert.Null(CartLineEditPolicy.AvailableIn(t, UnitTier.Small, 0m));
    }

    [Fact]
    public void PriceEditText_KeepsTheUnroundedOriginal()
    {
        // 2.345 is shown as 2.35, so a midpoint at the second decimal rounds away from zero.
        Assert.Equal("2.35", PriceEditText.Display(2.345m, 2, Inv));
        // When the field text still matches the text that was displayed, the unrounded original
        // 3.33333 is kept. This way, simply opening and closing the editor does not lose
        // precision.
        Assert.True(PriceEditText.TryResolve("3.33", "3.33", 3.33333m, Inv, out decimal kept));
        Assert.Equal(3.33333m, kept);
        Assert.True(PriceEditText.TryResolve("4", "3.33", 3.33333m, Inv, out decimal typed));
        Assert.Equal(4m, typed);
        // Blank text fails to parse and leaves the out value at 0.
        Assert.False(PriceEditText.TryParse("  ", Inv, out decimal blank));
        Assert.Equal(0m, blank);
    }

    [Fact]
    public void CartLineView_ShowsTheSoldUnit()
    {
        // Half a big priced 30, sold as 6 of a small unit with 12 per big, gives a unit price of
        // 30 / 12 = 2.5.
        var v = CartLineView.Of(0.5m, 30m, 12m, "علبة", 6m, "كرتونة", "علبة", false);
        Assert.Equal((CartLineKind.SoldUnit, 6m, "علبة", 2.5m, 12m), (v.Kind, v.Qty, v.Unit, v.UnitPrice, v.UnitsPerBig));
        Assert.Equal(("= 0.5 كرتونة", "الكرتونة 30.00"), (v.QtyDetail, v.PriceDetail));
        // Converting a small-unit price of 3 back to a per-big price gives 3 × 12 = 36.
        Assert.Equal(36m, CartLineView.ToBigPrice(v, 3m));
        // An amount of 0 with no unit names falls back to a normal row with empty detail lines.
        var plain = CartLineView.Of(0m, 30m, 12m, "علبة", 6m, null, null, false);
        Assert.Equal((CartLineKind.Normal, "", ""), (plain.Kind, plain.QtyDetail, plain.PriceDetail));
    }

    [Fact]
    public void BelowCostSalePolicy_WarnsTheManager()
    {
        var lines = new[]
        {
            new BelowCostSaleLine { UnitCost = 50m, UnitPrice = 40m, Quantity = 3m, Name = "A" },
            new BelowCostSaleLine { UnitCost = 20m, UnitPrice = 18m, Quantity = 5m, Name = "B" },
            new BelowCostSaleLine { UnitCost = 0m, UnitPrice = 10m, Quantity = 1m, Name = "C" },
        };
        // A loses (50 - 40) × 3 = 30 and B loses (20 - 18) × 5 = 10, so the total shortfall is 40.
        // C has a cost of 0 and is not listed, which leaves 2 lines.
        var d = BelowCostSalePolicy.Evaluate(lines, true);
        Assert.Equal((true, 2, 40m), (d.RequiresConfirmation, d.Lines.Count, d.TotalShortfall));
        // A single price edit of 12.5 against 15 falls short by 2.5. The blank name is replaced
        // with the placeholder.
        var edit = BelowCostSalePolicy.EvaluatePriceEdit("", 12.5m, 15m);
        Assert.Equal((2.5m, "(صنف بلا اسم)"), (edit.TotalShortfall, edit.Lines.Single().Name));
        Assert.False(BelowCostSalePolicy.Evaluate(lines, false).RequiresConfirmation);
    }

    [Fact]
    public void PriceTypePolicy_PicksThePriceAndGuardsPermissions()
    {
        // The radio in the second position maps to the cost mode.
        Assert.Equal(SalePriceMode.Cost, PriceTypePolicy.FromRadios(false, true, false, false));
        // Cash mode picks the second of the four prices, 8.
        Assert.Equal(8m, PriceTypePolicy.PriceFor(SalePriceMode.Cash, 10m, 8m, 6m, 9m));
        Assert.Equal("Perm_SellWholesale", PriceTypePolicy.RequiredPermission(SalePriceMode.WholesaleCredit));
        Assert.False(PriceTypePolicy.IsAllowed(SalePriceMode.Cost, true, false));
        // Cost is not allowed with these flags, so the effective mode falls back to retail, and
        // the out flag reports the downgrade.
        Assert.Equal(SalePriceMode.Retail, PriceTypePolicy.Effective(SalePriceMode.Cost, true, false, out bool downgraded));
        Assert.True(downgraded);
    }

    [Fact]
    public void InstallmentAmountCalculator_SpreadsTheRemainder()
    {
        // 1000 less 100 is 900, and 900 / 7 is about 128.571, so six installments are 128.57. The
        // last one takes the rest: 900 - 771.42 = 128.58.
        var s = InstallmentAmountCalculator.Schedule(1000m, 100m, 7);
        Assert.Equal(Enumerable.Repeat(128.57m, 6).Concat(new[] { 128.58m }), s);
        // The index is zero-based, so 6 is the last installment, which carries the extra cent.
        Assert.Equal(128.58m, InstallmentAmountCalculator.AmountAt(1000m, 100m, 7, 6));
        // A count of 0 gives an empty schedule and an amount of 0 instead of dividing by zero.
        Assert.Empty(InstallmentAmountCalculator.Schedule(1000m, 100m, 0));
        Assert.Equal(0m, InstallmentAmountCalculator.AmountAt(1000m, 100m, 0, 0));
    }

    [Fact]
    public void ProductCostRefreshPolicy_RefreshesOnlyUneditedCosts()
    {
        // The first two flags are true, the current and original costs are both 10, and the fresh
        // cost is 12. The cost is unedited but stale, so it is refreshed.
        Assert.Equal(CostRefreshAction.Refresh, ProductCostRefreshPolicy.Decide(true, true, 10m, 10m, 12m));
        // A current value of 11 differs from the original 10, which counts as a pending edit, so
        // it is left alone.
        Assert.Equal(CostRefreshAction.SkipPendingEdit, ProductCostRefreshPolicy.Decide(true, true, 11m, 10m, 12m));
        // When all three values are 12 there is nothing to change.
        Assert.Equal(CostRefreshAction.AlreadyFresh, ProductCostRefreshPolicy.Decide(true, true, 12m, 12m, 12m));
        // Either flag being false skips the refresh, each with its own reason: the second flag
        // gives an entity-state skip, and the first gives a not-tracked skip.
        Assert.Equal(CostRefreshAction.SkipEntityState, ProductCostRefreshPolicy.Decide(true, false, 10m, 10m, 12m));
        Assert.Equal(CostRefreshAction.SkipNotTracked, ProductCostRefreshPolicy.Decide(false, true, 10m, 10m, 12m));
    }

    [Fact]
    public void UnitTierPolicy_ResolvesTheUnitLadder()
    {
        var t = ThreeTier();
        // 240 small units in 20 middle units gives 12 small units per middle unit.
        Assert.Equal((3, 12m), (t.TierCount, t.SmallInMid));
        // The summary reads from big to small: the middle count, then the total of small units in
        // the big unit.
        Assert.Equal("كرتونة = 20 باكت = 240 علبة", UnitTierPolicy.TierSummary(UnitTierPolicy.Resolve("كرتونة", "باكت", "علبة", 240m, 20m)));
        // Menu entries run from the smallest tier to the biggest.
        Assert.Equal(new[] { UnitTier.Small, UnitTier.Mid, UnitTier.Big }, UnitTierPolicy.MenuEntries(t).Select(e => e.Tier));
        var packs = UnitTierPolicy.Resolve("كرتونة", "باكت", "علبة", 240m, 20m);
        // Two middle units at 12 small units each equals 24 small units.
        Assert.Equal(24m, UnitTierPolicy.SmallCountOf(packs, "باكت", 2m, 0m));
        // Here the big and small names are the same, with 10 per big. The result, 20, equals 2 ×
        // 10.
        Assert.Equal(20m, UnitTierPolicy.SmallCountOf(UnitTierPolicy.Resolve("علبة", null, "علبة", 10m, 0m), "علبة", 2m, 2m));
        Assert.Equal("باكت", packs.NameOf(UnitTier.Mid));
        // The middle price is the big price divided by the middle count: 1200 / 20 = 60.
        Assert.Equal(60m, UnitTierPolicy.DeriveMidPrice(1200m, 20m));
        Assert.Equal(240m, UnitTierPolicy.TotalSmallInBig(20m, 12m));
        Assert.Equal("العلبة", UnitTierPolicy.Definite("علبة"));
        Assert.Contains("علبة", UnitTierPolicy.SellLabel("علبة"));

        // A blank big name falls back to a default name. Since 240 is not a multiple of 7, the
        // middle tier is dropped and a warning names the total.
        var odd = UnitTierPolicy.Resolve(" ", "باكت", "علبة", 240m, 7m);
        Assert.Equal(("قطعة", false), (odd.BigName, odd.HasMid));
        Assert.Contains("مابيقسمش إجمالي علبة (240)", odd.Warning);
    }

    [Fact]
    public void UnitTierPolicy_ValidatesThreeTiers()
    {
        // Three tiers with counts of 20 and 12 pass. A zero middle count is refused with a message
        // asking for the count.
        Assert.Null(UnitTierPolicy.ValidateTiers(true, 20m, 12m, "كرتونة", "علبة", "قطعة"));
        Assert.Equal("رجاء تحديد العدد داخل الكرتونة (كام علبة؟) !!", UnitTierPolicy.ValidateTiers(true, 0m, 12m, "كرتونة", "علبة", "قطعة"));
        // Without a middle tier, zero counts are not checked.
        Assert.Null(UnitTierPolicy.ValidateTiers(false, 0m, 0m, "كرتونة", "علبة", "قطعة"));
    }

    [Fact]
    public void ItemUnitPolicy_AppliesTheSalesMode()
    {
        // Retail mode keeps the 12 per unit, while unit mode forces 1.
        Assert.Equal(12m, ItemUnitPolicy.EffectiveQtyInQty("التجزئة", 12m));
        Assert.Equal(1m, ItemUnitPolicy.EffectiveQtyInQty("الوحدة", 12m));
        // A blank small-unit name falls back to the big unit's name.
        Assert.Equal("كرتونة", ItemUnitPolicy.ResolveSmallUnit("كرتونة", " "));
        Assert.True(UnitSalesModes.IsRetail("التجزئة"));
        Assert.Equal("رجاء تحديد العدد  !!", ItemUnitPolicy.ValidateQtyInQty("التجزئة", 0m));
        // A null sales mode normalizes to unit mode.
        Assert.Equal("الوحدة", UnitSalesModes.Normalize(null));
    }

    [Fact]
    public void ScreenAppearancePolicy_ResolvesStoredSettings()
    {
        // A size of 1000 allows up to 120 percent. A size of 0 falls back to 100.
        Assert.Equal(120, ScreenAppearancePolicy.MaxScaleFor(1000, 1300));
        // 115 comes back as 120, so the value is moved to a step as well as capped by the 140
        // limit.
        Assert.Equal(120, ScreenAppearancePolicy.ClampScale(115, 140));
        // The steps run from 90 in tens up to the maximum.
        Assert.Equal(new[] { 90, 100, 110, 120 }, ScreenAppearancePolicy.Steps(120));
        Assert.Equal("SkyBlue", ScreenAppearancePolicy.ToStored(ScreenAccent.SkyBlue));
        Assert.Equal(ScreenAccent.SkyBlue, ScreenAppearancePolicy.ResolveAccent(ScreenAppearancePolicy.ToStored(ScreenAccent.SkyBlue)));
        Assert.Equal(ScreenTheme.Dark, ScreenAppearancePolicy.ResolveTheme(ScreenAppearancePolicy.ToStored(ScreenTheme.Dark)));
        // Follow-app mode takes the app's own dark flag, which here is true.
        Assert.True(ScreenAppearancePolicy.IsDark(ScreenTheme.FollowApp, true));
        Assert.Equal(ScreenCorners.Rounded, ScreenAppearancePolicy.ResolveCorners(ScreenAppearancePolicy.ToStored(ScreenCorners.Rounded)));
        Assert.Equal("#C2410C", ScreenAppearancePolicy.PaletteFor(ScreenAccent.Orange, false).Fill);
        // The pill radius is half of the 40 height, which is 20.
        Assert.Equal(20d, ScreenAppearancePolicy.PillRadius(40, 100));
        // Black on white reaches the maximum WCAG contrast ratio: (1 + 0.05) / (0 + 0.05) = 21.
        Assert.Equal(21d, ScreenAppearancePolicy.Contrast("#000000", "#FFFFFF"), 6);

        // A null stored value gives the defaults: follow-app theme and 100 percent scale. The
        // default accent has no palette, so it gives null.
        Assert.Equal(ScreenTheme.FollowApp, ScreenAppearancePolicy.ResolveTheme(null));
        Assert.Equal(100, ScreenAppearancePolicy.MaxScaleFor(0, 1300));
        Assert.Equal(100, ScreenAppearancePolicy.ClampScale(null, 140));
        Assert.Null(ScreenAppearancePolicy.PaletteFor(ScreenAccent.Default, false));
    }

    [Fact]
    public void TabRowLayout_FitsTabsInTheRow()
    {
        // Only two of the three 100-wide tabs fit in 200. The flagged third tab stays visible and
        // the second is dropped.
        Assert.Equal(new[] { true, false, true }, TabRowLayout.Fit(new[] { 100d, 100d, 100d }, new[] { false, false, true }, 200));
        // Null inputs give an empty result rather than throwing.
        Assert.Empty(TabRowLayout.Fit(null, null, 200));
    }

    [Fact]
    public void ItemFormLayoutPolicy_RoundTripsTheStoredNumber()
    {
        Assert.Equal(ItemFormLayout.Cards, ItemFormLayoutPolicy.Resolve(2));
        Assert.Equal(2, ItemFormLayoutPolicy.ToStored(ItemFormLayout.Cards));
        Assert.Equal(ItemFormLayout.Ordered, ItemFormLayoutPolicy.Resolve(ItemFormLayoutPolicy.ToStored(ItemFormLayout.Ordered)));
        Assert.Equal("شكل الكروت", ItemFormLayoutPolicy.DisplayName(ItemFormLayout.Cards));
        // Null and unknown stored numbers such as 7 both fall back to the classic layout.
        Assert.Equal(ItemFormLayout.Classic, ItemFormLayoutPolicy.Resolve(null));
        Assert.Equal(ItemFormLayout.Classic, ItemFormLayoutPolicy.Resolve(7));
    }

    [Fact]
    public void QuickAddSmartPolicy_FollowsTheMode()
    {
        // With 8 as the second argument, 2 is not smart, while 0 and 42 are.
        Assert.False(QuickAddSmartPolicy.IsSmart(2, 8));
        Assert.True(QuickAddSmartPolicy.IsSmart(0, 8));
        Assert.True(QuickAddSmartPolicy.IsSmart(42, 8));
    }

    [Fact]
    public void NewProductBarcodeGuard_RefusesATakenBarcode()
    {
        Assert.True(NewProductBarcodeGuard.ShouldCheck("123"));
        // The answer depends on the pair values. A single pair (3, false) counts as taken, but the
        // list (7, false), (3, true) does not.
        Assert.True(NewProductBarcodeGuard.IsTaken(new[] { new KeyValuePair<int, bool>(3, false) }));
        Assert.False(NewProductBarcodeGuard.IsTaken(new[] { new KeyValuePair<int, bool>(7, false), new KeyValuePair<int, bool>(3, true) }));
        Assert.Contains("123", NewProductBarcodeGuard.RejectMessage("123"));
        // A blank barcode skips the check, and a null list counts as not taken.
        Assert.False(NewProductBarcodeGuard.ShouldCheck("  "));
        Assert.False(NewProductBarcodeGuard.IsTaken(null));
    }

    [Fact]
    public void ItemEditPolicy_ValidatesAMobileEdit()
    {
        var ok = ItemEditPolicy.Validate(new EditItemRequestMessage { ProductId = 5, Price = 12m });
        Assert.True(ok.IsValid);
        // Only the field that was actually set is reported as changed.
        Assert.Equal(new[] { "Price" }, ok.ChangedFields);
        Assert.Equal("رقم الصنف مطلوب.", ItemEditPolicy.Validate(new EditItemRequestMessage { Price = 12m }).Reason);
        Assert.Equal("الخصم لازم يكون بين 0 و100.", ItemEditPolicy.Validate(new EditItemRequestMessage { ProductId = 5, Discount = 150m }).Reason);
        // A request with an id but no changed field is refused.
        Assert.Equal("مفيش أي تعديل — غيّر حاجة الأول.", ItemEditPolicy.Validate(new EditItemRequestMessage { ProductId = 5 }).Reason);
        Assert.False(ItemEditPolicy.Validate(new EditItemRequestMessage { ProductId = 5, Price = -1m }).IsValid);
        // An expected barcode that differs from the current one ("222") is refused as a concurrent
        // change.
        Assert.StartsWith("بيانات الصنف اتغيّرت", ItemEditPolicy.Validate(new EditItemRequestMessage { ProductId = 5, Price = 12m, ExpectedBarcode = "111" }, "222").Reason);
    }

    [Fact]
    public void Layouts_SwitchOnTheAvailableSize()
    {
        Assert.True(MobilePanelLayout.UseThreeColumns(800));
        Assert.Equal(380d, MobilePanelLayout.FrameWidth(true));
        // A width of 0 gives the two-column frame at 340. A width of 800 gives three columns at
        // 380.
        Assert.False(MobilePanelLayout.UseThreeColumns(0));
        Assert.Equal(340d, MobilePanelLayout.FrameWidth(false));
        Assert.True(PartyGridLayout.IsCompact(1000));
        Assert.False(PartyGridLayout.IsCompact(0));
    }

    [Fact]
    public async Task AutoCodePolicy_SkipsReservedAndTakenCodes()
    {
        // Values are trimmed. The pair whose trimmed key is FAILED is dropped, so only 1250 stays
        // reserved.
        var reserved = AutoCodePolicy.ReservedBarcodes(new[] { new KeyValuePair<string, string>("ok", " 1250 "), new KeyValuePair<string, string>(" FAILED ", "1251") });
        Assert.Equal(new HashSet<string> { "1250" }, reserved);
        // 1250 is reserved and the lookup reports 1251 as taken, so 1252 is the first code
        // returned.
        Assert.Equal("1252", await AutoCodePolicy.NextAutoCodeAsync(250, reserved, c => Task.FromResult(c == "1251")));
        Assert.False(AutoCodePolicy.BlocksManualCode(false, true, true));
        // A null lookup delegate throws as soon as the task is awaited.
        await Assert.ThrowsAsync<ArgumentNullException>(() => AutoCodePolicy.NextAutoCodeAsync(250, reserved, null));
    }

    [Fact]
    public void QuickAddCartPolicy_SeedsAndMergesPurchaseLines()
    {
        // A positive first value is used as the seed. A first value of 0 falls back to the second,
        // 40.
        Assert.Equal(35m, QuickAddCartPolicy.PurchaseSeed(35m, 40m));
        Assert.Equal(40m, QuickAddCartPolicy.PurchaseSeed(0m, 40m));
        Assert.Equal(7m, QuickAddCartPolicy.LinePrice(7m, 9m));
        Assert.Equal(5m, QuickAddCartPolicy.MergedQty(3m, 2m));
        // Negative parts are ignored when merging: 3 + (-1) stays 3, and (-2) + 2 gives 2.
        Assert.Equal(3m, QuickAddCartPolicy.MergedQty(3m, -1m));
        Assert.Equal(2m, QuickAddCartPolicy.MergedQty(-2m, 2m));
        Assert.False(QuickAddCartPolicy.HasUnsavedInput("", " "));
        Assert.False(QuickAddCartPolicy.IsRestockQtyValid(0m));
    }

    [Fact]
    public void CatalogAddWaitPolicy_BacksOffAndWords()
    {
        // Polling slows from 3 seconds at 10 seconds elapsed to 8 at 50. A negative elapsed time
        // is treated like the start.
        Assert.Equal(3, CatalogAddWaitPolicy.PollIntervalSeconds(10));
        Assert.Equal(8, CatalogAddWaitPolicy.PollIntervalSeconds(50));
        Assert.Equal(3, CatalogAddWaitPolicy.PollIntervalSeconds(-5));
        Assert.StartsWith("⏳ بنضيف صنف «قلم»…", CatalogAddWaitPolicy.ProgressText("صنف", "قلم", 10));
        Assert.Contains("قلم", CatalogAddWaitPolicy.ReadyText("صنف", "قلم"));
        Assert.Contains("قلم", CatalogAddWaitPolicy.GiveUpText("صنف", "قلم"));
    }

    [Fact]
    public void ClientConfigValidator_ChecksTheConnectionSettings()
    {
        ClientConfig Api(string url) { return new ClientConfig { IsApiBackend = true, ApiBaseUrl = url, ApiToken = new string('t', 20), CustomerCode = "C01", CustomerName = "Shop" }; }
        // A local http address is accepted, but a public http address is refused, because https is
        // required there.
        Assert.True(ClientConfigValidator.ValidateStructure(Api("https://api.example.com/")).IsValid);
        Assert.True(ClientConfigValidator.ValidateStructure(Api("http://localhost:5000/")).IsValid);
        Assert.Equal("Config is null.", ClientConfigValidator.ValidateStructure(null).ErrorMessage);
        Assert.Equal("API Base URL must start with https://", ClientConfigValidator.ValidateStructure(Api("http://example.com/")).ErrorMessage);
        var spaced = Api("https://api.example.com/");
        spaced.CustomerCode = "a b";
        // The customer code must not contain whitespace anywhere.
        Assert.Equal("Customer Code must not contain whitespace.", ClientConfigValidator.ValidateStructure(spaced).ErrorMessage);
        Assert.False(ClientConfigValidator.IsAllowedApiUrl("http://example.com/"));
        // Firebase settings with a base URL that is not a Realtime Database host are refused.
        var firebase = new ClientConfig { FirebaseBaseUrl = "https://example.com/", FirebaseAuthSecret = new string('s', 20), CustomerCode = "C01", CustomerName = "Shop" };
        Assert.EndsWith("does not look like a Firebase Realtime Database URL.", ClientConfigValidator.ValidateStructure(firebase).ErrorMessage);
    }

    [Fact]
    public void ConnectionDiagnostics_ExplainsAFailedPing()
    {
        // The URL is trimmed and gets a trailing slash. A blank URL becomes empty instead.
        Assert.Equal("https://x.example/", ConnectionDiagnostics.NormalizeBaseUrl(" https://x.example "));
        Assert.StartsWith("❌ HTTP 404: ", ConnectionDiagnostics.DescribePingFailure(404, "", null));
        Assert.Equal("abc", ConnectionDiagnostics.NormalizeSecret(" abc "));
        // With no status and no detail the message falls back to a generic failure text.
        Assert.Equal("❌ فشل الاتصال (سبب غير محدّد).", ConnectionDiagnostics.DescribePingFailure(0, "", ""));
        Assert.Equal("", ConnectionDiagnostics.NormalizeBaseUrl("  "));
    }

    [Fact]
    public void EntryMath_NeverThrows()
    {
        Assert.Equal(2.5m, EntryMath.Divide(10m, 4m));
        Assert.Equal(6m, EntryMath.Multiply(2m, 3m));
        // Division by zero and overflow both return 0 instead of throwing. TryMultiply reports the
        // overflow as false.
        Assert.Equal(0m, EntryMath.Divide(10m, 0m));
        Assert.Equal(0m, EntryMath.Multiply(decimal.MaxValue, 2m));
        Assert.False(EntryMath.TryMultiply(decimal.MaxValue, 2m, out _));
    }

    [Fact]
    public void FirstLoginHintPolicy_ShowsOnceForTheDefaultUser()
    {
        // The hint shows only while it has not been shown, which is the third flag, and only when
        // the user list holds a match for the padded name. A null list never shows it.
        Assert.True(FirstLoginHintPolicy.ShouldShow(true, true, false, new[] { "Admin " }));
        Assert.False(FirstLoginHintPolicy.ShouldShow(true, true, true, new[] { "Admin " }));
        Assert.False(FirstLoginHintPolicy.ShouldShow(true, true, false, null));
    }

    [Fact]
    public void LoginCatalogDiagnostics_ExplainsAnEmptyUserList()
    {
        // A fixed UTC instant keeps the heartbeat ages exact: 1 minute counts as alive and 10
        // minutes as offline.
        var now = new DateTime(2025, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        var alive = LoginCatalogDiagnostics.Decide(0, true, true, false, now.AddMinutes(-1), now, false);
        Assert.Equal(LoginCatalogDiagnostics.CatalogState.DesktopAliveNeedsPush, alive);
        Assert.Equal("", LoginCatalogDiagnostics.Describe(alive));
        var offline = LoginCatalogDiagnostics.Decide(0, true, true, false, now.AddMinutes(-10), now, false);
        Assert.Equal(LoginCatalogDiagnostics.CatalogState.DesktopOffline, offline);
        // The offline description ends with the last-seen time that was passed in.
        Assert.EndsWith("(آخر ظهور: 14:05)", LoginCatalogDiagnostics.Describe(offline, "14:05"));
        Assert.True(LoginCatalogDiagnostics.IsRetryable(LoginCatalogDiagnostics.CatalogState.ServerUnreachable));
        Assert.Equal(LoginCatalogDiagnostics.CatalogState.Loaded, LoginCatalogDiagnostics.Decide(2, false, false, false, null, now, false));
        // An undefined state value such as 99 falls back to a generic fetch-failure message.
        Assert.Equal("❌ تعذّر جلب المستخدمين.", LoginCatalogDiagnostics.Describe((LoginCatalogDiagnostics.CatalogState)99));
    }

    [Fact]
    public void LoginProvisioningPolicy_ReportsProgress()
    {
        // 3725 seconds is 62 minutes and 5 seconds. The minutes are not rolled over into hours.
        Assert.Equal("62:05", LoginProvisioningPolicy.ElapsedText(3725));
        // At 30 seconds there are three step lines: the first two are done and the third is still
        // waiting.
        var lines = LoginProvisioningPolicy.StepLines(30);
        Assert.Equal(3, lines.Length);
        Assert.StartsWith("✅", lines[0]);
        Assert.StartsWith("✅", lines[1]);
        Assert.StartsWith("⏳", lines[2]);
        Assert.Equal(15, LoginProvisioningPolicy.PollIntervalSeconds(200));
        Assert.Equal("بنجهّز حسابك ✨", LoginProvisioningPolicy.Headline(30));
        Assert.Equal("عادةً بتخلص في أقل من دقيقتين — سيب الشاشة مفتوحة وهتكمّل لوحدها.", LoginProvisioningPolicy.EtaText(30));
        // 200 seconds is stage 3 and 30 seconds is stage 2. At 200 seconds polling slows to every
        // 15 seconds.
        Assert.Equal((3, 2), (LoginProvisioningPolicy.Stage(200), LoginProvisioningPolicy.Stage(30)));
        Assert.True(LoginProvisioningPolicy.ShowUsersFromDesktopNote(true, false));
        // A negative elapsed time shows as 00:00.
        Assert.Equal("00:00", LoginProvisioningPolicy.ElapsedText(-5));
    }

    [Fact]
    public void NumericEntryDisplay_FormatsEntryFields()
    {
        // Values are shown with up to two decimals and trailing zeros trimmed, so 12.345 gives
        // 12.35 and 5.0 gives 5.
        Assert.Equal("12.35", NumericEntryDisplay.Format(12.345m, false));
        Assert.Equal("5", NumericEntryDisplay.Format(5.0, false));
        Assert.Equal("", NumericEntryDisplay.Format(null, false));
        // The style name is trimmed before matching. In blank-zero style, 0 shows as an empty
        // field.
        Assert.Equal("", NumericEntryDisplay.Format(0m, NumericEntryDisplay.IsBlankZero(" BlankZero ")));
    }

    [Fact]
    public void PriceInputResolver_ReadsTypedPrices()
    {
        Assert.True(PriceInputResolver.TryParse("1.5", out decimal v));
        Assert.Equal(1.5m, v);
        // A typed value that differs from the display is used. Text equal to the display keeps the
        // unrounded 12.499.
        Assert.Equal(7m, PriceInputResolver.Resolve("7", "12.50", 12.5m));
        Assert.Equal(12.499m, PriceInputResolver.Resolve("12.50", "12.50", 12.499m));
        // Unreadable or negative text falls back to the original price.
        Assert.Equal(12.5m, PriceInputResolver.Resolve("abc", "12.50", 12.5m));
        Assert.Equal(12.5m, PriceInputResolver.Resolve("-3", "12.50", 12.5m));
        Assert.False(PriceInputResolver.IsValid("-1"));
        // Under the invariant culture a comma is not a decimal separator, so "1,5" is invalid.
        Assert.False(PriceInputResolver.IsValid("1,5", Inv));
    }

    [Fact]
    public void SupplierFormPolicy_ValidatesTheSupplier()
    {
        // A lookup that always returns false, so no name, phone or code counts as taken.
        Func<string, bool> none = s => false;
        var full = new SupplierFormInput { Name = "Nile", Phone = "0100", Code = "1005", Address = "Cairo", OpeningText = "500" };
        Assert.Null(SupplierFormPolicy.Validate(full, none, none, none));
        // The side label is trimmed, and it flips the opening balance to -500.
        Assert.Equal(-500m, SupplierFormPolicy.SignedOpening(500m, " له "));
        // The next code is the highest numeric code plus one: 1005 + 1 = 1006. The non-numeric
        // "abc" is ignored.
        Assert.Equal("1006", SupplierFormPolicy.NextAutoCode(new[] { "1005" }, new[] { "abc" }));
        Assert.Equal("رجاء إدخال رقم الهاتف  !!", SupplierFormPolicy.Validate(new SupplierFormInput { Name = "Nile", Code = "1005", Address = "Cairo", OpeningText = "500" }, none, none, none));
        full.OpeningText = "-5";
        Assert.StartsWith("الرصيد الإفتتاحي غير صالح", SupplierFormPolicy.Validate(full, none, none, none));
        full.OpeningText = "500";
        // Only the fourth lookup reports 1005 as taken, which produces the customer-code message.
        Assert.Equal(SupplierFormPolicy.CustomerCodeTakenMessage, SupplierFormPolicy.Validate(full, none, none, c => c == "1005"));
        // Unreadable opening text parses as 0.
        Assert.Equal(0m, SupplierFormPolicy.ParseOpening("abc"));
    }

    [Fact]
    public void UnitFormPolicy_ValidatesAndNormalizesUnits()
    {
        var tiers = UnitFormPolicy.NormalizeTiers("Box", "Pack", "Piece", "التجزئة", true);
        Assert.Equal(("Box", "Pack", "Piece", true), (tiers.Big, tiers.Mid, tiers.Small, tiers.HasMid));
        // The big name is trimmed, a blank small name falls back to the big name, and a null sales
        // mode becomes unit mode.
        var two = UnitFormPolicy.Normalize(" كرتونة ", "", null);
        Assert.Equal(("كرتونة", "كرتونة", "الوحدة"), (two.Big, two.Small, two.Sales));
        Assert.Null(UnitFormPolicy.ValidateTiers("Box", "Pack", "Piece", "التجزئة", true, new string[0]));
        Assert.Equal("رجاء تحديد البيع باستخدام الوحدة - التجزئة!!", UnitFormPolicy.Validate("Box", "Piece", "", null));
        Assert.Equal("رجاء إدخال اسم الوحدة الصغرى !!", UnitFormPolicy.Validate("Box", "", "التجزئة", null));
        // Duplicate checks trim the name and ignore case, so " Box " matches "box".
        Assert.StartsWith("الوحدة موجودة بالفعل", UnitFormPolicy.Validate(" Box ", "Piece", "التجزئة", new[] { "box" }));
        // Tier names must differ without regard to case.
        Assert.Equal("أسماء الوحدات لازم تكون مختلفة !!", UnitFormPolicy.ValidateTiers("Box", "box", "Piece", "التجزئة", true, new string[0]));
    }

    [Fact]
    public void EcomListingDraft_BuildsTheServerListing()
    {
        // Name and color are trimmed, the color becomes the finish attribute, and negative stock
        // is sent as 0.
        var draft = EcomListingDraft.FromProduct(new EcomProductSource { ProductId = 7, Name = " Lamp ", Price = 250m, Barcode = "123", Color = " Gold ", GroupName = "Lights", StockTotal = -3m });
        Assert.Empty(draft.Validate());
        // The keys and their order in the server JSON are fixed. The missing compare price is sent
        // as null.
        Assert.Equal("{\"name_ar\":\"Lamp\",\"name_en\":\"\",\"desc_ar\":\"\",\"desc_en\":\"\",\"category\":\"Lights\",\"barcode\":\"123\",\"price\":250.0,\"compare_price\":null,\"stock_qty\":0.0,\"published\":true,\"featured\":false,\"attrs\":{\"finish\":\"Gold\"}}", draft.ToServerJson());

        // An empty draft fails two checks.
        Assert.Equal(2, new EcomListingDraft().Validate().Count);
        draft.ComparePrice = 200m;
        // A compare price below the price is refused.
        Assert.Contains("سعر «قبل الخصم» لازم يبقى أكبر من السعر.", draft.Validate());
        // Unknown attribute keys and blank values are left out of the attrs object.
        draft.Attrs["bogus"] = "x";
        draft.Attrs["finish"] = " ";
        Assert.Equal("{}", JObject.Parse(draft.ToServerJson())["attrs"].ToString(Newtonsoft.Json.Formatting.None));
    }
}
