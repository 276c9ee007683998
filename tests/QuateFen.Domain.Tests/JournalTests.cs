/*
 * xUnit facts that pin the journal, returns, shipping and inventory helpers by calling their
 * static methods with hand-built rows and comparing the results with fixed figures. Each fact
 * builds its own inputs, so the facts share nothing beyond the Sale label and the D date helper.
 * Many facts also feed null or empty input and expect zeros, empty collections or a fallback value
 * back. The last fact runs the stock decrement SQL against an in-memory SQLite database to check
 * real row updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Inventory;
using QuateFen.Domain.Journal;
using QuateFen.Domain.Returns;
using QuateFen.Domain.Shipping;
using SQLitePCL;
using Xunit;

public sealed class JournalTests
{
    /// <summary>
    /// Sale journal label reused as TypeSand across many facts, so every helper here is checked
    /// against the same exact string.
    /// </summary>
    private const string Sale = "فاتورة مبيعات";
    /// <summary>
    /// Builds a midnight date with an unspecified Kind, so expected window bounds and statement
    /// dates compare exactly.
    /// </summary>
    private static DateTime D(int y, int m, int d) { return new DateTime(y, m, d); }

    [Fact]
    public void DayBookConsistency_FlagsASaleRowThatMissesItsBill()
    {
        // Local builder for one sale row linked to bill 10, whose items total 1000 with a 10
        // percent ExtraPct; only the row amount varies between calls.
        DbcInput Input(decimal amount)
        {
            var input = new DbcInput();
            input.Journal.Add(new DbcJournalRow { Id = 1, TypeSand = Sale, BillId = 10, Amount = amount, Profit = 300m });
            input.Bills[10] = new DbcBill { BillId = 10, ItemsTotal = 1000m, ItemsCost = 700m, ExtraPct = 10m };
            return input;
        }
        // With Amount 1000 the scan reports one SALES_AMOUNT error expecting 1100, which is the
        // items total of 1000 raised by its 10 percent extra.
        var issues = DayBookConsistency.Scan(Input(1000m));
        var issue = Assert.Single(issues);
        Assert.Equal(("SALES_AMOUNT", DbcSeverity.Error, 1100.0m, 1000m), (issue.Code, issue.Severity, issue.Expected, issue.Actual));
        var sum = DayBookConsistency.Summarize(issues);
        Assert.Equal((1, 0, false), (sum.Errors, sum.Warnings, sum.IsClean));
        // The same input with Amount 1100 yields no issues, so the summary is clean.
        Assert.True(DayBookConsistency.Summarize(DayBookConsistency.Scan(Input(1100m))).IsClean);

        // A label absent from the known types is reported as UNKNOWN_TYPE even without a linked
        // bill.
        var unknown = new DbcInput();
        unknown.Journal.Add(new DbcJournalRow { Id = 2, TypeSand = "قيد مجهول", Amount = 5m });
        Assert.Equal("UNKNOWN_TYPE", Assert.Single(DayBookConsistency.Scan(unknown)).Code);
        // Null input gives no issues, and summarizing null gives zero errors and zero warnings.
        Assert.Empty(DayBookConsistency.Scan(null));
        Assert.Equal((0, 0), (DayBookConsistency.Summarize(null).Errors, DayBookConsistency.Summarize(null).Warnings));
    }

    [Fact]
    public void DayBookFigures_ComputesCostsAndNetProfit()
    {
        // Sale, sale return, expense and scrap rows plus a null row, which Compute must skip.
        var rows = new[]
        {
            new DayBookRow { TypeSand = DayBookFigures.SalesType, Amount = 1150m, Profit = 200m, ShippingFee = 30m, TotalVat = 20m, InstallmentMarkup = 50m },
            new DayBookRow { TypeSand = DayBookFigures.SalesReturnType, Amount = 100m, Profit = 30m },
            new DayBookRow { TypeSand = DayBookFigures.ExpenseType, Amount = 40m },
            new DayBookRow { TypeSand = DayBookFigures.ScrapType, Amount = 10m },
            null,
        };
        // Cost of sales 850 is 1150 less profit 200, shipping 30, VAT 20 and markup 50; cost of
        // returns 70 is 100 less 30; net COGS 780 is 850 less 70; items profit 170 is 200 less 30.
        var r = DayBookFigures.Compute(rows, 25m, 15m);
        Assert.Equal((850m, 70m, 780m, 170m, 130m), (r.CostOfSales, r.CostOfReturns, r.NetCogs, r.ItemsProfit, r.NetProfit));
        // The arguments arrive later date first: the window still runs from midnight of 3 March to
        // the last tick of 5 March, dropping the times of day.
        var w = DayBookFigures.Window(new DateTime(2025, 3, 5, 14, 0, 0), new DateTime(2025, 3, 3, 9, 0, 0));
        Assert.Equal(D(2025, 3, 3), w.From);
        Assert.Equal(D(2025, 3, 6).AddTicks(-1), w.To);

        // Null rows give zero figures, and a null single row has zero cost of sales.
        var none = DayBookFigures.Compute(null, 0m, 0m);
        Assert.Equal((0m, 0m), (none.CostOfSales, none.NetProfit));
        Assert.Equal(0m, DayBookFigures.CostOfSalesRow(null));
    }

    [Fact]
    public void JournalEntryClassifier_ClassifiesExactLabelsOnly()
    {
        // Classification matches whole labels exactly; null, empty and a label with a leading
        // space all fall to Other.
        Assert.Equal(JournalCategory.ChequeCollection, JournalEntryClassifier.Classify("تحصيل دفعة من العميل بشيك"));
        Assert.True(JournalEntryClassifier.IsSale("فاتورة تقسيط"));
        // Fixes the size of the label table, so adding or removing a label must update this count.
        Assert.Equal(80, JournalEntryClassifier.KnownLabelCount);
        Assert.Equal(JournalCategory.Other, JournalEntryClassifier.Classify(null));
        Assert.Equal(JournalCategory.Other, JournalEntryClassifier.Classify(""));
        Assert.Equal(JournalCategory.Other, JournalEntryClassifier.Classify(" فاتورة مبيعات"));
    }

    [Fact]
    public void JournalTypeRegistry_KnowsEveryRegisteredType()
    {
        // The registry holds 83 types, more than the classifier's 80 labels, and rejects null and
        // empty names.
        Assert.True(JournalTypeRegistry.IsKnown("ترحيل الي الخزنة"));
        Assert.True(JournalTypeRegistry.IsKnown("إيداع رأس مال مستثمر"));
        Assert.Equal(83, JournalTypeRegistry.All.Count);
        Assert.False(JournalTypeRegistry.IsKnown(null));
        Assert.False(JournalTypeRegistry.IsKnown(""));
    }

    [Fact]
    public void ShiftDrawer_SnapshotCountsTheShiftSinceTheLastClose()
    {
        // Entry 3 is a close transfer, so per the fact name only the later rows form the current
        // shift; ids order the entries.
        var entries = new[]
        {
            new ShiftJournalEntry { Id = 1, TypeSand = ShiftDrawerCalculator.DRAWER_OPENING, Amount = 200m },
            new ShiftJournalEntry { Id = 2, TypeSand = Sale, Paid = 500m },
            new ShiftJournalEntry { Id = 3, TypeSand = ShiftDrawerCalculator.CLOSE_TRANSFER, Amount = 700m },
            new ShiftJournalEntry { Id = 4, TypeSand = Sale, Paid = 300m },
            new ShiftJournalEntry { Id = 5, TypeSand = "سند مصروفات", Amount = 50m },
            new ShiftJournalEntry { Id = 6, TypeSand = "تحصيل دفعة من عميل", Amount = 100m, Description = "دفعات" },
            new ShiftJournalEntry { Id = 7, TypeSand = "تحصيل دفعة من عميل", Amount = 80m, Description = "x" },
        };
        // With 40 as the second argument both the expected drawer and the shift movement are 390
        // and the boundary is entry 3.
        var snap = ShiftDrawerCalculator.ComputeSnapshot(entries, 40m);
        Assert.Equal((390m, 390m, 3, true), (snap.ExpectedDrawer, snap.ShiftMovement, snap.LastCloseBoundaryId, snap.HasAnyEntries));
        // A second argument of -10 gives an expected drawer of 350 for the same entries.
        Assert.Equal(350m, ShiftDrawerCalculator.ComputeSnapshot(entries, -10m).ExpectedDrawer);
        // Null entries give a zero drawer and report that there is nothing to count.
        var empty = ShiftDrawerCalculator.ComputeSnapshot(null);
        Assert.Equal((0m, false), (empty.ExpectedDrawer, empty.HasAnyEntries));
    }

    [Fact]
    public void ShiftDrawer_LeavesWalletRefundsOutAndCountsCashRefunds()
    {
        // Two customer refunds with the same label differ only in the description: the cash one
        // counts, the wallet one does not.
        var cash = new ShiftJournalEntry { Id = 1, TypeSand = "صرف مرتجع مبيعات", Amount = 60m, Description = "صرف نقدي" };
        var wallet = new ShiftJournalEntry { Id = 2, TypeSand = "صرف مرتجع مبيعات", Amount = 90m, Description = "صرف بواسطة محفظة الكترونية" };
        // Only the 60 cash refund leaves the drawer, so the movement is -60 rather than -150.
        Assert.Equal(-60m, ShiftDrawerCalculator.ComputeShiftMovement(new[] { cash, wallet }));
        // A supplier refund brings money back in: the 25 with no description counts as +25, while
        // the 70 described as a wallet is left out.
        var supplierCash = new ShiftJournalEntry { Id = 3, TypeSand = "صرف مرتجع مشتريات", Amount = 25m };
        var supplierWallet = new ShiftJournalEntry { Id = 4, TypeSand = "صرف مرتجع مشتريات", Amount = 70m, Description = "محفظة" };
        Assert.Equal(25m, ShiftDrawerCalculator.ComputeShiftMovement(new[] { supplierCash, supplierWallet }));
        // A sale row is not a wallet refund even when its description matches the wallet word, so
        // the label is checked as well.
        Assert.False(ReturnRefundPolicy.IsWalletRefund(Sale, "محفظة"));
    }

    [Fact]
    public void ShiftDrawer_EntryEffectSplitsInAndOut()
    {
        // An expense voucher of 40 takes 40 out of the drawer.
        decimal voucher = ShiftDrawerCalculator.EntryDrawerEffect("سند مصروفات", null, 40m, 0m);
        Assert.Equal(-40m, voucher);
        // A negative effect splits into 0 incoming and 40 issued, so both split figures stay
        // non-negative.
        Assert.Equal((0m, 40m), (ShiftDrawerCalculator.DrawerIncoming(voucher), ShiftDrawerCalculator.DrawerIssued(voucher)));
        // A cheque collected with the drawer location adds its full 300.
        Assert.Equal(300m, ShiftDrawerCalculator.EntryDrawerEffect("تحصيل شيك", "درج", 300m, 0m));
        Assert.True(ShiftDrawerCalculator.IsChequeCollection("تحصيل شيك"));
        Assert.True(ShiftDrawerCalculator.IsChequePayment("دفع شيك"));
        Assert.True(ShiftDrawerCalculator.IsCashInstallmentCollection("تحصيل دفعة من عميل", "دفعات تقسيط"));
        // A label that itself names the bank yields Bank even when the location argument names the
        // drawer.
        Assert.Equal(ShiftDrawerCalculator.ChequeLocation.Bank, ShiftDrawerCalculator.GetChequeLocation("دفع شيك من البنك", "درج"));
        // A null label has no drawer effect, and a cheque with no location resolves to Unknown.
        Assert.Equal(0m, ShiftDrawerCalculator.EntryDrawerEffect(null, null, 40m, 0m));
        Assert.Equal(ShiftDrawerCalculator.ChequeLocation.Unknown, ShiftDrawerCalculator.GetChequeLocation("تحصيل شيك", null));
    }

    [Fact]
    public void ShiftDrawer_ClosesWithADifferenceAndAnIdempotencyKey()
    {
        // The difference is the second value less the first: counting 950 against an expected 1000
        // gives -50.
        Assert.Equal(-50m, ShiftDrawerCalculator.ComputeDifference(1000m, 950m));
        var entries = new[] { new ShiftJournalEntry { Id = 3, TypeSand = ShiftDrawerCalculator.CLOSE_TRANSFER, Amount = 10m } };
        // The key joins the shift id with the id of the last close boundary among the entries.
        Assert.Equal("shiftclose-3-b3", ShiftDrawerCalculator.BuildCloseIdempotencyKey(3, entries));
        // With no entries the boundary part is b0, so a first close still gets a stable key.
        Assert.Equal("shiftclose-3-b0", ShiftDrawerCalculator.BuildCloseIdempotencyKey(3, null));
    }

    [Fact]
    public void UnechoedSaleProjection_CountsCashOfSalesNotYetSynced()
    {
        // UTC start; sales created before it are compared against this point.
        var start = new DateTime(2025, 1, 1, 9, 0, 0, DateTimeKind.Utc);
        // Mixes status, payment method, installment flag, creation time, sync state, empty TempId
        // and zero paid amount so each filter is exercised.
        var sales = new[]
        {
            new UnechoedSaleInput { TempId = "a", Status = "pending", CreatedAtUtc = start.AddHours(1), PaidAmount = 100m, PaymentMethod = "Cash" },
            new UnechoedSaleInput { TempId = "b", CreatedAtUtc = start.AddHours(1), PaidAmount = 50m, PaymentMethod = "card" },
            new UnechoedSaleInput { TempId = "c", Status = "FAILED", CreatedAtUtc = start.AddHours(1), PaidAmount = 70m },
            new UnechoedSaleInput { TempId = "d", CreatedAtUtc = start.AddHours(1), PaidAmount = 30m, PaymentMethod = "card", IsInstallment = true },
            new UnechoedSaleInput { TempId = "e", CreatedAtUtc = start.AddHours(-1), PaidAmount = 30m },
            new UnechoedSaleInput { TempId = "f", CreatedAtUtc = start.AddHours(1), PaidAmount = 20m },
            new UnechoedSaleInput { TempId = "", CreatedAtUtc = start.AddHours(1), PaidAmount = 20m },
            new UnechoedSaleInput { TempId = "g", CreatedAtUtc = start.AddHours(1), PaidAmount = 0m },
        };
        // Sale f is already synced and so must not be counted again.
        var synced = new HashSet<string> { "f" };
        // Only two sales make up the 130: no pair of amounts reaches it without a's 100 plus one
        // 30 payment.
        var r = UnechoedSaleProjection.Compute(sales, synced, true, start);
        Assert.Equal((130m, 2), (r.DrawerIn, r.Count));
        // Passing false for the third argument turns the projection off entirely, giving zero cash
        // and zero count.
        var off = UnechoedSaleProjection.Compute(sales, synced, false, start);
        Assert.Equal((0m, 0), (off.DrawerIn, off.Count));
    }

    [Fact]
    public void PartyLedgerScope_KeepsOnlyThePartysRows()
    {
        // Names of other known parties; rows carrying them are excluded from Ali's ledger.
        var others = new[] { "Omar" };
        var rows = new[] { (Type: Sale, Name: " omar "), (Type: "فاتورة مشتريات", Name: "Ali"), (Type: Sale, Name: "ali"), (Type: Sale, Name: " ") };
        // " omar " is dropped as another party despite case and spaces, the purchase is dropped as
        // the other side's type, "ali" is kept despite case, and a blank name is kept.
        var kept = PartyLedgerScope.Filter(rows, false, "Ali", others, r => r.Type, r => r.Name);
        Assert.Equal(new[] { "ali", " " }, kept.Select(r => r.Name));
        Assert.True(PartyLedgerScope.IsOtherSideType(false, "فاتورة مشتريات"));
        // An empty party name on a sale row still belongs to the party.
        Assert.True(PartyLedgerScope.Belongs(false, "Ali", others, Sale, ""));
        // Null rows give an empty result rather than throwing.
        Assert.Empty(PartyLedgerScope.Filter<string>(null, false, "Ali", others, r => r, r => r));
    }

    [Fact]
    public void DashboardKpis_SumRevenueRows()
    {
        var rows = new[]
        {
            new DashboardJournalRow { TypeSand = Sale, Amount = 500m, Profit = 100m },
            new DashboardJournalRow { TypeSand = "فاتورة تقسيط", Amount = 300m, Profit = 50m },
            new DashboardJournalRow { TypeSand = "مرتجع مبيعات", Amount = 100m, Profit = 20m },
            null,
        };
        // Revenue counts the sale and the installment bill, 500 plus 300, and profit 100 plus 50;
        // the return and the null row are ignored.
        var k = DashboardKpiPolicy.Summarize(rows);
        Assert.Equal((800m, 150m, 2), (k.Revenue, k.Profit, k.Orders));
        var z = DashboardKpiPolicy.Summarize(null);
        Assert.Equal((0m, 0m, 0), (z.Revenue, z.Profit, z.Orders));
        // An empty label is not a revenue row.
        Assert.False(DashboardKpiPolicy.IsRevenueRow(""));
    }

    [Fact]
    public void StatementBalanceBuilder_WalksBalancesAroundStoredRows()
    {
        // Row 2 carries stored before and after balances of 500 and 600, consistent with its 100
        // movement; rows 1 and 3 carry zeros.
        var rows = new[]
        {
            new StatementBalanceBuilder.Row(1, D(2024, 1, 5), -300m, 0m, 0m),
            new StatementBalanceBuilder.Row(2, D(2024, 2, 5), 100m, 500m, 600m),
            new StatementBalanceBuilder.Row(3, D(2024, 3, 5), 50m, 0m, 0m),
        };
        // Balances are walked from row 2's stored values: row 1 ends at 500, so it began at 500
        // minus -300, that is 800; row 3 runs 600 to 650.
        var r = StatementBalanceBuilder.Build(rows, 600m, D(2024, 1, 1), D(2024, 12, 31));
        Assert.Equal((800m, 500m), (r.Before[1], r.After[1]));
        Assert.Equal((600m, 650m), (r.Before[3], r.After[3]));
        Assert.True(r.UsedStoredBalances);
        // The current balance given is 600 while the ledger ends at 650, so the wallet is behind
        // and 50 is pending.
        Assert.True(r.WalletBehindLedger);
        Assert.Equal((650m, 50m), (r.EffectiveCurrentBalance, r.PendingShift));
        // A stamp is accepted when before plus movement equals after: 500 plus 100 is 600.
        Assert.True(StatementBalanceBuilder.IsStamped(500m, 600m, 100m));
        Assert.Equal(100m, r.MovementOf(2));
        // An id not among the rows has zero movement.
        Assert.Equal(0m, r.MovementOf(99));
        // With the period ending 29 February, row 3 on 5 March lies outside: the final balance is
        // 600 while the closing balance stays 650.
        var february = StatementBalanceBuilder.Build(rows, 600m, D(2024, 1, 1), D(2024, 2, 29));
        Assert.Equal((600m, 650m), (february.FinalBalance, february.ClosingBalance));

        // Without rows the opening, closing and final balances all equal the 600 passed in.
        var none = StatementBalanceBuilder.Build(null, 600m, D(2024, 1, 1), D(2024, 12, 31));
        Assert.Equal((600m, 600m, 600m), (none.OpeningBalance, none.ClosingBalance, none.FinalBalance));
    }

    [Fact]
    public void StatementPeriodHint_ExplainsAnEmptyPeriod()
    {
        // Five cached rows and a last movement on 20 January, before the February period, give a
        // hint naming that date and the count.
        string hint = StatementPeriodHint.Build(false, 5, D(2024, 1, 1), D(2024, 1, 20), D(2024, 2, 1), D(2024, 2, 29));
        Assert.StartsWith("آخر حركة للعميل ده على الموبايل بتاريخ 2024-01-20 (قبل الفترة دي) — عنده 5 حركة في الكاش.", hint);
        // Passing 3 as the extra last argument suppresses the hint.
        Assert.Equal("", StatementPeriodHint.Build(false, 5, D(2024, 1, 1), D(2024, 1, 20), D(2024, 2, 1), D(2024, 2, 29), 3));
        // Zero cached rows, or rows with no known dates, fall back to the no-movement text.
        Assert.StartsWith("مفيش ولا حركة للعميل ده في الكاش", StatementPeriodHint.Build(false, 0, null, null, D(2024, 2, 1), D(2024, 2, 29)));
        Assert.StartsWith("مفيش ولا حركة للعميل ده في الكاش", StatementPeriodHint.Build(false, 5, null, null, D(2024, 2, 1), D(2024, 2, 29)));
    }

    [Fact]
    public void InstallmentLocalProjection_AddsPendingLocalPayments()
    {
        // The status is trimmed and matched ignoring case; null and rejected do not count.
        Assert.True(InstallmentLocalProjection.CountsTowardProjection(" Sent "));
        // Projected paid adds pending to paid, 300 plus 100; remaining is 1000 less both, 600.
        Assert.Equal(400m, InstallmentLocalProjection.ProjectedPaid(300m, 100m));
        Assert.Equal(600m, InstallmentLocalProjection.ProjectedRemaining(1000m, 300m, 100m));
        // A negative pending amount is ignored, so remaining is 1000 less 300, 700.
        Assert.Equal(700m, InstallmentLocalProjection.ProjectedRemaining(1000m, 300m, -50m));
        Assert.False(InstallmentLocalProjection.CountsTowardProjection(null));
        Assert.False(InstallmentLocalProjection.CountsTowardProjection("rejected"));
    }

    [Fact]
    public void BillMath_TotalsProfitsAndLines()
    {
        // With the flag true, a 10 percent markup on 1000 with 200 as the fifth argument gives a
        // total of 1080.
        Assert.Equal(1080m, BillMath.Total(1000m, 10m, 0m, true, 200m, 0m, 0m));
        Assert.Equal(250m, BillMath.Profit(1000m, 700m, 5m));
        Assert.Equal(96m, BillMath.LineTotal(50m, 2m, 10m, 3m));
        // With the flag false the markup is 100, as the last line asserts, and 1000 plus 100 plus
        // 14 plus 30 gives 1144.
        Assert.Equal(1144m, BillMath.Total(1000m, 10m, 0m, false, 200m, 14m, 30m));
        Assert.Equal(100m, BillMath.Markup(1000m, 10m, false, 200m));
    }

    [Fact]
    public void PendingWalletProjection_ChainsBalancesPerParty()
    {
        // Two Ali rows chain into one balance; the empty party and the unknown type are skipped.
        var rows = new List<(string Party, string Type, string Bill, decimal Amount, decimal Paid)>
        {
            ("Ali", Sale, PendingWalletProjection.BILL_CREDIT_AR, 1000m, 400m),
            ("Ali", PendingWalletProjection.MOBILE_COLLECT, "", 200m, 0m),
            ("Supp", "فاتورة مشتريات", "Cash", 500m, 500m),
            ("", Sale, "", 50m, 0m),
            ("Ali", "نوع مجهول", "", 50m, 0m),
        };
        var applied = new List<(string, decimal, decimal)>();
        // Ali starts at -100: the credit sale of 1000 with 400 paid moves him by -600 to -700,
        // then the mobile collection of 200 brings him to -500.
        int n = PendingWalletProjection.Project(rows, p => p == "Ali" ? -100m : 0m, r => r.Party, r => r.Type, r => r.Bill,
            r => r.Amount, r => r.Paid, (r, before, after) => applied.Add((r.Party, before, after)));
        // Three rows were applied; the empty party and unknown type do not count.
        Assert.Equal(3, n);
        // The supplier's fully paid cash purchase leaves its balance at 0.
        Assert.Equal(new[] { ("Ali", -100m, -700m), ("Ali", -700m, -500m), ("Supp", 0m, 0m) }, applied);
        Assert.Equal(PendingPartyKind.Supplier, PendingWalletProjection.PartyKindOf("فاتورة مشتريات"));
        Assert.True(PendingWalletProjection.IsCashCode("Cash"));
        // Null rows, or a null starting-balance function, apply nothing and return 0.
        Assert.Equal(0, PendingWalletProjection.Project<string>(null, p => 0m, r => "", r => "", r => "", r => 0m, r => 0m, (r, a, b) => { }));
        Assert.Equal(0, PendingWalletProjection.Project(rows, null, r => r.Party, r => r.Type, r => r.Bill, r => r.Amount, r => r.Paid, (r, a, b) => { }));
    }

    [Fact]
    public void DaftarEffectCalculator_GivesTheUnifiedEffect()
    {
        // A sale of 1000 with 600 paid leaves -400, the unpaid part, against the party.
        Assert.Equal(-400m, DaftarEffectCalculator.ComputeUnifiedEffect(Sale, 1000m, 600m, null));
        // An opening balance takes its sign from the direction word, +500 for one and -500 for the
        // other.
        Assert.Equal(500m, DaftarEffectCalculator.ComputeUnifiedEffect("رصيد افتتاحي", 500m, 0m, "له"));
        Assert.Equal(-500m, DaftarEffectCalculator.ComputeUnifiedEffect("رصيد افتتاحي", 500m, 0m, "عليه"));
        // A unit sale contract of 800 with nothing paid gives -800; a null label gives 0.
        Assert.Equal(-800m, DaftarEffectCalculator.ComputeUnifiedEffect("عقد بيع وحدة", 800m, 0m, null));
        Assert.Equal(0m, DaftarEffectCalculator.ComputeUnifiedEffect(null, 800m, 0m, null));
    }

    [Fact]
    public void PairedReturnEffectResolver_PairsRefundsWithReturns()
    {
        // Entries 3 and 4 share the amount 150; entry 6 is a plain sale included for contrast.
        var entries = new List<PairedReturnEffectResolver.Entry>
        {
            new PairedReturnEffectResolver.Entry(1, "مرتجع مبيعات", 500m, 200m, null),
            new PairedReturnEffectResolver.Entry(2, "صرف مرتجع مبيعات", 300m, 0m, null),
            new PairedReturnEffectResolver.Entry(3, "صرف مرتجع مبيعات", 150m, 0m, null),
            new PairedReturnEffectResolver.Entry(4, "مرتجع مبيعات", 150m, 0m, null),
            new PairedReturnEffectResolver.Entry(5, "مرتجع مبيعات", 80m, 30m, null),
            new PairedReturnEffectResolver.Entry(6, Sale, 1000m, 600m, null),
        };
        // Entries 3 and 4 both resolve to 0; entry 1 gives 500 less 200, entry 2 gives -300, entry
        // 5 gives 80, and the sale keeps -400.
        var effects = PairedReturnEffectResolver.ResolveEffects(false, entries);
        var expected = new Dictionary<int, decimal> { { 1, 300m }, { 2, -300m }, { 3, 0m }, { 4, 0m }, { 5, 80m }, { 6, -400m } };
        Assert.Equal(expected, effects);
        Assert.Empty(PairedReturnEffectResolver.ResolveEffects(false, null));
    }

    [Fact]
    public void InvoiceDedupResolver_ExcludesPendingInvoicesAlreadySynced()
    {
        // Empty and null temp ids are dropped from the synced set.
        var set = InvoiceDedupResolver.BuildSyncedTempIdSet(new[] { "T1", "", null, "T2" });
        Assert.Equal(new HashSet<string> { "T1", "T2" }, set);
        Assert.True(InvoiceDedupResolver.ShouldExcludePending("T1", set));
        Assert.False(InvoiceDedupResolver.ShouldExcludePending("", set));
        Assert.False(InvoiceDedupResolver.ShouldExcludePending(null, set));
        // Matching is case-sensitive, and empty or null ids are never excluded.
        Assert.False(InvoiceDedupResolver.ShouldExcludePending("t1", set));
    }

    [Fact]
    public void DafterCashInPolicy_SumsCollectionsWithoutTheirOwnLine()
    {
        // Of these amounts only 40 plus 25 reaches 65, so the customer and supplier collections,
        // which have their own lines, are left out.
        var rows = new[] { ("تحصيل دفعة من عميل", 100m), ("تحصيل دفعة صيانة", 40m), ("تحصيل دفعة من المورد", 70m), ("تحصيل دفعة", 25m) };
        Assert.Equal(65m, DafterCashInPolicy.OtherBondsAmount(rows));
        Assert.True(DafterCashInPolicy.IsExplicitDetailType("تحصيل دفعة من عميل"));
        // Null rows sum to 0.
        Assert.Equal(0m, DafterCashInPolicy.OtherBondsAmount(null));
    }

    [Fact]
    public void ReturnBillLookup_FindsTheBillAndItsParty()
    {
        // The bill number and party name carry surrounding spaces to exercise trimming.
        var rows = new[] { new ReturnBillLookup.JournalRow { BillId = 55, TypeSand = Sale, PartyName = " عميل نقدي ", Total = 300m, DiscountLE = 10m } };
        var lines = new[] { new ReturnBillLookup.Line { ProductId = 1, Name = "Tea", Quantity = 3m, Price = 100m } };
        var parties = new[] { new ReturnBillLookup.Party { Id = 1, Name = "عميل نقدي", Code = "C1" } };
        // " 55 " is trimmed to bill 55 and the trimmed name matches party 1; the original total
        // stays 300, not reduced by the 10 discount.
        var r = ReturnBillLookup.Resolve(ReturnBillLookup.Kind.Sales, " 55 ", rows, lines, parties);
        Assert.Equal(ReturnBillLookup.Status.Found, r.Status);
        Assert.Equal((1, true, "", 300m), (r.ResolvedParty.Id, r.ForceCash, r.PartyAdvisory, r.OriginalTotal));
        // A sales return seeds the original quantity of 3; a purchase return seeds 1.
        Assert.Equal(3m, ReturnBillLookup.SeedQuantity(ReturnBillLookup.Kind.Sales, 3m));
        Assert.Equal(1m, ReturnBillLookup.SeedQuantity(ReturnBillLookup.Kind.Purchase, 3m));

        // A non-digit, zero and empty input all give the same bad-number status and message.
        foreach (string bad in new[] { "12a", "0", "" })
        {
            var b = ReturnBillLookup.Resolve(ReturnBillLookup.Kind.Sales, bad, rows, lines, parties);
            Assert.Equal((ReturnBillLookup.Status.BadNumber, "⚠ برجاء إدخال رقم الفاتورة بشكل صحيح"), (b.Status, b.Message));
        }
        // A found bill with no lines yet reports ItemsPending instead of Found.
        Assert.Equal(ReturnBillLookup.Status.ItemsPending, ReturnBillLookup.Resolve(ReturnBillLookup.Kind.Sales, "55", rows, new ReturnBillLookup.Line[0], parties).Status);
        // Looking up a sales bill from the purchase-return side gives WrongType with a pointer to
        // the other screen.
        var wrong = ReturnBillLookup.Resolve(ReturnBillLookup.Kind.Purchase, "55", rows, lines, parties);
        Assert.Equal((ReturnBillLookup.Status.WrongType, "⚠ الرقم ده فاتورة مبيعات — استخدم شاشة مرتجع المبيعات"), (wrong.Status, wrong.Message));
    }

    [Fact]
    public void ShipmentDraftValidator_ChecksTheDraft()
    {
        // The draft carries a negative cost of -5, so the second Validate argument decides whether
        // it is accepted.
        ShipmentDraft Draft() { return new ShipmentDraft { CompanyId = 2, Recipient = "Sara", Address = "Cairo", Fee = 50m, Cost = -5m }; }
        // With false the negative cost passes; with true it fails with the cost message.
        Assert.True(ShipmentDraftValidator.Validate(Draft(), false).IsValid);
        Assert.Equal("تكلفة الشركة لازم تكون رقماً موجباً أو صفر.", ShipmentDraftValidator.Validate(Draft(), true).Error);
        Assert.Equal("بيانات الشحن غير موجودة.", ShipmentDraftValidator.Validate(null, false).Error);
        // A zero company id is reported as no company chosen.
        var noCompany = Draft();
        noCompany.CompanyId = 0;
        Assert.Equal("رجاء اختيار شركة الشحن.", ShipmentDraftValidator.Validate(noCompany, false).Error);
    }

    [Fact]
    public void ShippingCompanyReport_AggregatesPerCompany()
    {
        // Company 1 has three rows, one with an empty name, one with Status 4 and one with a COD
        // amount; company 2 has no name; the null row must be skipped.
        var rows = new[]
        {
            new ShipmentReportRow { CompanyId = 1, CompanyName = "", Status = 1, Fee = 100m, Cost = 62.5m, CodAmount = 1000m },
            new ShipmentReportRow { CompanyId = 1, CompanyName = "Company A", Status = 2, Fee = 50m, Cost = 30m },
            new ShipmentReportRow { CompanyId = 1, CompanyName = "Company A", Status = 4, Fee = 70m, Cost = 30m },
            new ShipmentReportRow { CompanyId = 2, Status = 3, Fee = 20m, Cost = 10m },
            null,
        };
        // Company 1 comes first. Its count of 2, fee 150 (100 plus 50) and cost 92.5 (62.5 plus
        // 30) leave out the Status 4 row, profit is 150 less 92.5, and the name comes from a
        // non-empty row.
        var report = ShippingCompanyReport.Aggregate(rows);
        Assert.Equal(2, report.Count);
        var a = report[0];
        Assert.Equal((1, "Company A", 2, 1, 1, 0), (a.CompanyId, a.CompanyName, a.Count, a.ShippedCount, a.DeliveredCount, a.ReturnedCount));
        Assert.Equal((150m, 92.5m, 57.5m, 1000m), (a.TotalFee, a.TotalCost, a.Profit, a.TotalCod));
        var b = report[1];
        // A company with no name falls back to a fixed label; its fee 20 less cost 10 gives profit
        // 10.
        Assert.Equal((2, "بدون شركة", 1, 1, 20m, 10m, 10m), (b.CompanyId, b.CompanyName, b.Count, b.ReturnedCount, b.TotalFee, b.TotalCost, b.Profit));
        Assert.Empty(ShippingCompanyReport.Aggregate(null));
    }

    [Fact]
    public void ShippingStatus_FollowsItsWorkflow()
    {
        // Delivered can still move to Returned, so Delivered is not terminal, while Returned
        // cannot go back to Shipped.
        Assert.True(ShippingStatus.CanTransition(ShippingStatus.Delivered, ShippingStatus.Returned));
        Assert.Equal("تم التسليم", ShippingStatus.Label(ShippingStatus.Delivered));
        Assert.False(ShippingStatus.IsTerminal(ShippingStatus.Delivered));
        // An unknown status code gets a fallback label rather than an exception.
        Assert.Equal("غير معروفة", ShippingStatus.Label(9));
        Assert.False(ShippingStatus.CanTransition(ShippingStatus.Returned, ShippingStatus.Shipped));
    }

    [Fact]
    public void ShippingLedger_PostsCompanyTransactions()
    {
        // A cash collection of 500 lowers the company wallet by 500, adds 500 to the drawer,
        // leaves the bank alone and records 500 paid.
        var e = ShippingLedger.Effect(ShippingTxKinds.CollectionCash, 500m);
        Assert.Equal((-500m, 500m, 0m, 500m), (e.WalletDelta, e.DrawerDelta, e.BankDelta, e.JournalPaid));
        // The entry label is matched after trimming.
        Assert.True(ShippingLedger.IsShippingCompanyEntry(" تحصيل من شركة شحن "));
        Assert.True(ShippingLedger.IsCodSaleRow(Sale, ShippingTxKinds.CodSaleDescription));
        // A bank payment needs an account id; without one, or with a zero amount, Validate returns
        // a message, and null means valid.
        Assert.Null(ShippingLedger.Validate(ShippingTxKinds.PaymentBank, 100m, "bank", 4));
        Assert.Equal("برجاء اختيار الحساب البنكي/المحفظة.", ShippingLedger.Validate(ShippingTxKinds.PaymentBank, 100m, "bank", null));
        Assert.Equal("المبلغ لازم يكون أكبر من صفر.", ShippingLedger.Validate(ShippingTxKinds.PaymentCash, 0m, "cash", null));
        // An unknown kind throws an ArgumentException or a subclass.
        Assert.ThrowsAny<ArgumentException>(() => ShippingLedger.Effect("x", 5m));
    }

    [Fact]
    public void ShippingLedger_ReturnEffectDependsOnCod()
    {
        // A COD return of 200 records 200 paid and lowers the company wallet by 200, touching
        // neither the customer wallet nor the drawer.
        var cod = ShippingLedger.ReturnEffect(true, 200m);
        Assert.Equal((200m, 0m, -200m, 0m), (cod.JournalPaid, cod.CustomerWalletDelta, cod.CompanyWalletDelta, cod.DrawerDelta));
        // A prepaid return credits 200 to the customer wallet instead.
        var prepaid = ShippingLedger.ReturnEffect(false, 200m);
        Assert.Equal((200m, 0m, 0m), (prepaid.CustomerWalletDelta, prepaid.CompanyWalletDelta, prepaid.DrawerDelta));
        // A zero amount is out of range and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => ShippingLedger.ReturnEffect(true, 0m));
    }

    [Fact]
    public void ShippingLedger_EarnsFeesAndComputesCod()
    {
        // One delivered, one cancelled and two returned shipments, the returned ones differing
        // only in collection mode.
        var fees = new[]
        {
            new ShipmentFeeRow { Fee = 300m, Status = ShippingStatus.Delivered },
            new ShipmentFeeRow { Fee = 200m, Status = ShippingStatus.Cancelled },
            new ShipmentFeeRow { Fee = 80m, Status = ShippingStatus.Returned, CollectionMode = (int)ShipmentCollectionMode.Cod },
            new ShipmentFeeRow { Fee = 60m, Status = ShippingStatus.Returned, CollectionMode = (int)ShipmentCollectionMode.Prepaid },
        };
        // These four fees with 120 as the second argument give a period profit of 240.
        Assert.Equal(240m, ShippingLedger.PeriodShippingProfit(fees, 120m));
        // COD is 1000 less the 300 fee, 700, and is floored at 0 when the fee of 1200 exceeds the
        // total.
        Assert.Equal(700m, ShippingLedger.CodAmount(1000m, 300m));
        // Shipping profit is fee less cost, 50 less 30.
        Assert.Equal(20m, ShippingLedger.ShippingProfit(50m, 30m));
        Assert.Equal(0m, ShippingLedger.CodAmount(1000m, 1200m));
        // A zero fee earns nothing, and a zero cost is not posted.
        Assert.Equal(0m, ShippingLedger.EarnedFee(0m, ShippingStatus.Delivered, 0));
        Assert.False(ShippingLedger.ShouldPostCost(0m));
    }

    [Fact]
    public void HoldReconciliation_RestoresHeldStockUpToTheGap()
    {
        // The restore is the held amount capped at the gap: a gap of 8 (50 less 42) allows all 5
        // held, but only 8 of 10 held.
        Assert.Equal(5m, HoldReconciliation.ComputeMigrationRestore(50m, 42m, 5m));
        Assert.Equal(8m, HoldReconciliation.ComputeMigrationRestore(50m, 42m, 10m));
        // Nothing held or no gap means nothing is restored.
        Assert.Equal(0m, HoldReconciliation.ComputeMigrationRestore(50m, 42m, 0m));
        Assert.Equal(0m, HoldReconciliation.ComputeMigrationRestore(50m, 50m, 5m));
    }

    [Fact]
    public void StockSql_StrictDecrementNeverGoesNegative()
    {
        // The decrement accepts amounts within this tolerance of the requested quantity.
        Assert.Equal(0.000001m, StockSql.Tolerance);
        // The SQLitePCL provider must be initialized before any raw call.
        Batteries_V2.Init();
        sqlite3 db;
        // An in-memory database lives only for this connection, so each run starts empty.
        Assert.Equal(0, raw.sqlite3_open(":memory:", out db));
        try
        {
            // Row 2 holds 2.9999995, just under 3 but within the tolerance; row 3 holds 2, clearly
            // short.
            Assert.Equal(0, raw.sqlite3_exec(db, "CREATE TABLE Stores_Products(ID INTEGER PRIMARY KEY, Amount REAL); INSERT INTO Stores_Products VALUES (1, 5), (2, 2.9999995), (3, 2);"));
            (int Changes, double Amount) Take(int id, double qty)
            {
                sqlite3_stmt st;
                Assert.Equal(0, raw.sqlite3_prepare_v2(db, StockSql.StrictDecrement, out st));
                raw.sqlite3_bind_double(st, raw.sqlite3_bind_parameter_index(st, "@p0"), qty);
                raw.sqlite3_bind_int(st, raw.sqlite3_bind_parameter_index(st, "@p1"), id);
                Assert.Equal(raw.SQLITE_DONE, raw.sqlite3_step(st));
                raw.sqlite3_finalize(st);
                // Read after finalize, this count still belongs to the decrement, since no other
                // statement has run on the connection in between.
                int changes = raw.sqlite3_changes(db);
                // Reselects the amount so the assertion sees the stored value rather than the one
                // requested.
                Assert.Equal(0, raw.sqlite3_prepare_v2(db, "SELECT Amount FROM Stores_Products WHERE ID = " + id, out st));
                raw.sqlite3_step(st);
                double amount = raw.sqlite3_column_double(st, 0);
                raw.sqlite3_finalize(st);
                return (changes, amount);
            }
            // 5 less 3 leaves 2; 2.9999995 is within tolerance and ends at exactly 0 rather than
            // slightly negative; 2 is too little, so no row changes and it stays 2.
            Assert.Equal((1, 2d), Take(1, 3));
            Assert.Equal((1, 0d), Take(2, 3));
            Assert.Equal((0, 2d), Take(3, 3));
        }
        finally { raw.sqlite3_close(db); }
    }
}
