/*
 * Unit tests that feed small hand-built inputs to the static account, void, permission and
 * delegate helpers and pin exact results. Shared fixtures supply the data: Chain is a two-row
 * customer ledger whose second row's balances each test picks, Maps and SharedCode give a customer
 * and a supplier sharing code 1001, SaleSnapshot is a 1000 sale with 600 paid, and History is a
 * three-row void log. Some tests chain helpers, passing Find's result to the repair planner or
 * Build's plan to VerifyNetsToZero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Accounts;
using QuateFen.Domain.Documents;
using QuateFen.Domain.Permissions;
using Xunit;
using Entry = QuateFen.Domain.Accounts.AccountLedgerConsistency.LedgerEntry;

public sealed class AccountsTests
{
    /// <summary>
    /// Exact TypeSand labels the helpers key on; the supplier-payment label counting 0 on a
    /// customer ledger shows the text matters.
    /// </summary>
    private const string Sale = "فاتورة مبيعات";
    private const string Collect = "تحصيل دفعة من عميل";
    private const string PaySupplier = "تسديد دفعة للمورد";

    [Fact]
    public void PartyCodeAllocator_TakesTheNextFreeCode()
    {
        // 1006 is one above 1005, the highest code MaxCode finds in the first list; "abc" and 1002
        // do not raise it.
        Assert.Equal(1006, PartyCodeAllocator.NextCode(new[] { "1000", "1005", "abc" }, new[] { "1002" }));
        Assert.Equal(1005, PartyCodeAllocator.MaxCode(new[] { "1000", "1005", "abc" }));
        Assert.Equal(PartyCodeAllocator.CodeFloor, PartyCodeAllocator.ParseCodeOrFloor("abc"));
        // A leading space on the candidate still matches the stored 1005, while a blank candidate
        // is not counted as taken.
        Assert.True(PartyCodeAllocator.IsCodeTaken(" 1005", new[] { "1000", "1005" }, null));
        // With no codes at all, the first code is 1000.
        Assert.Equal(1000, PartyCodeAllocator.NextCode(null, null));
        Assert.False(PartyCodeAllocator.IsCodeTaken("  ", new[] { "1000" }, null));
    }

    [Fact]
    public void SupplierStatementCards_ComputeWhatIsStillOwed()
    {
        var rows = new[]
        {
            new SupplierStatementRow("فاتورة مشتريات", 1000m, 200m),
            new SupplierStatementRow(PaySupplier, 300m, 0m),
            new SupplierStatementRow("مرتجع مشتريات", 100m, 0m),
            new SupplierStatementRow("صرف مرتجع مشتريات", 50m, 0m),
        };
        // 450 matches 1000 - 200 - 300 - 100 + 50: the paid part, the payment and the return lower
        // the debt, and the return disbursement raises it.
        Assert.Equal(450m, SupplierStatementCards.RemainingOwed(rows, null));
        // 5000 with 1000 paid leaves 4000 owed; null rows give 0.
        Assert.Equal(4000m, SupplierStatementCards.FixedAssetCreditOwed(new[] { new SupplierStatementRow("شراء أصل ثابت آجل", 5000m, 1000m) }));
        Assert.Equal(0m, SupplierStatementCards.RemainingOwed(null, null));
    }

    [Fact]
    public void AccountLedger_GivesEachRowItsEffect()
    {
        // 1000 sold or bought with 600 paid moves either ledger by -400.
        Assert.Equal(-400m, AccountLedgerConsistency.ComputeEntryEffect(false, Sale, 1000m, 600m, null));
        Assert.Equal(-400m, AccountLedgerConsistency.ComputeEntryEffect(true, "فاتورة مشتريات", 1000m, 600m, null));
        // A supplier payment of 300 counts +300; a 500 opening balance with side "له" counts -500.
        Assert.Equal(300m, AccountLedgerConsistency.ComputeEntryEffect(true, PaySupplier, 300m, 0m, null));
        Assert.Equal(-500m, AccountLedgerConsistency.ComputeEntryEffect(true, "رصيد افتتاحي", 500m, 0m, "له"));
        var rows = new[] { new Entry { TypeSand = Sale, Amount = 1000m, Paid = 600m }, null, new Entry { TypeSand = Collect, Amount = 150m } };
        // 100 - 400 + 150 = -150; the null row adds nothing.
        Assert.Equal(-150m, AccountLedgerConsistency.ComputeExpectedBalance(false, 100m, rows));
        Assert.True(AccountLedgerConsistency.IsInScope(false, Sale));
        Assert.True(AccountLedgerConsistency.IsRowMathVerifiable(false, Sale, null));
        Assert.True(AccountLedgerConsistency.IsOpeningBalanceType("رصيد افتتاحي"));
        Assert.True(AccountLedgerConsistency.CarriesBalance(new Entry { OldRased = 0m, RasedNow = -400m }));
        // A null type, and a supplier-payment row on a customer ledger, both count 0.
        Assert.Equal(0m, AccountLedgerConsistency.ComputeEntryEffect(false, null, 1000m, 0m, null));
        Assert.Equal(0m, AccountLedgerConsistency.ComputeEntryEffect(false, PaySupplier, 300m, 0m, null));
    }

    /// <summary>
    /// The sale row runs 0 to -400; the collection of 150 takes the caller's OldRased and RasedNow,
    /// and (-400, -250) is the consistent pair.
    /// </summary>
    private static List<Entry> Chain(decimal collectOld, decimal collectNew)
    {
        return new List<Entry>
        {
            new Entry { Id = 1, TypeSand = Sale, Amount = 1000m, Paid = 600m, OldRased = 0m, RasedNow = -400m },
            new Entry { Id = 2, TypeSand = Collect, Amount = 150m, OldRased = collectOld, RasedNow = collectNew },
        };
    }

    [Fact]
    public void AccountLedger_ScanGradesTheLedger()
    {
        // Wallet -250 equals the chain's end: Healthy, zero drift.
        var healthy = AccountLedgerConsistency.Scan(3, "Ali", false, 0m, -250m, Chain(-400m, -250m));
        Assert.Equal((AccountIssueSeverity.Healthy, 0m), (healthy.Severity, healthy.WalletDrift));
        Assert.StartsWith("سليم — ", healthy.Diagnosis);

        // Wallet -300 against -250: WalletDrift -50 is wallet minus expected, and the repair delta
        // 50 is expected minus wallet.
        var drift = AccountLedgerConsistency.Scan(3, "Ali", false, 0m, -300m, Chain(-400m, -250m));
        Assert.Equal((AccountIssueSeverity.MoneyError, -50m, 50m, 50m), (drift.Severity, drift.WalletDrift, drift.RepairDelta, drift.Drift));
        Assert.Equal(50m, AccountLedgerConsistency.ComputeRepairDelta(-300m, -250m));

        // Row 2 opens at -390 though row 1 closed at -400, a gap of 10 on entry 2; its own math
        // holds (-390 + 150 = -240) and the wallet agrees, so only ForensicOnly is raised.
        var gap = AccountLedgerConsistency.Scan(3, "Ali", false, 0m, -240m, Chain(-390m, -240m));
        Assert.Equal(AccountIssueSeverity.ForensicOnly, gap.Severity);
        var g = Assert.Single(gap.ChainGaps);
        Assert.Equal((2, 10m), (g.EntryId, g.Gap));
        Assert.Empty(AccountLedgerConsistency.FindRowMathErrors(false, Chain(-390m, -240m)));

        // No rows and a null name: Healthy, none scanned, and the name becomes empty.
        var empty = AccountLedgerConsistency.Scan(0, null, false, 0m, 0m, null);
        Assert.Equal((AccountIssueSeverity.Healthy, 0, ""), (empty.Severity, empty.EntriesScanned, empty.PartyName));
    }

    [Fact]
    public void LedgerChainRepairPlan_RelinksTheChain()
    {
        // Row 2 is re-based on row 1's -400 and closes at -400 + 150 = -250, the final balance
        // even though -240 was passed in; TotalAbsDelta is 10.
        var plan = LedgerChainRepairPlan.Build(false, 0m, Chain(-390m, -240m), -240m);
        var fix = Assert.Single(plan.Fixes);
        Assert.Equal((2, -390m, -400m, -240m, -250m), (fix.EntryId, fix.OldRasedBefore, fix.OldRasedAfter, fix.RasedNowBefore, fix.RasedNowAfter));
        Assert.Equal((-250m, true, 10m), (plan.FinalBalance, plan.HasChanges, plan.TotalAbsDelta));
        // No rows: the final balance stays the opening 50 with no changes.
        var none = LedgerChainRepairPlan.Build(false, 50m, null, 50m);
        Assert.Equal((50m, false), (none.FinalBalance, none.HasChanges));
    }

    /// <summary>
    /// Bill 10 maps to customer 3; code 1001 lists two names, Ali and Omar.
    /// </summary>
    private static PartyIdentityMaps Maps()
    {
        var maps = new PartyIdentityMaps();
        maps.SalesBillToCustomer[10] = 3;
        maps.CustomerIdToCode[3] = "1001";
        maps.CustomerIdToName[3] = "Ali";
        maps.NamesByCode["1001"] = new List<string> { "Ali", "Omar" };
        return maps;
    }

    [Fact]
    public void PartyIdentityResolver_FindsTheRowsOwner()
    {
        // The sale row names bill 10, which the maps tie to customer 3, so the owner comes from
        // the bill and the basis text quotes it.
        var id = PartyIdentityResolver.Resolve(Sale, 10, "", "1001", "Ali", Maps());
        Assert.Equal((PartySide.Customer, 3, true, true, "من الفاتورة رقم 10"), (id.Side, id.PartyId, id.FromBill, id.OwnerSeesRow, id.Basis));
        // True only for customer 3; customer 4, and id 8 with the third argument true, give false.
        Assert.True(PartyIdentityResolver.Decide(id, 3, false));
        Assert.False(PartyIdentityResolver.Decide(id, 4, false));
        Assert.False(PartyIdentityResolver.Decide(id, 8, true));
        Assert.Equal("عميل", PartyIdentityResolver.SideLabel(PartySide.Customer));

        // Without maps: Unknown side, Decide returns null, yet BelongsTo still answers true.
        var unknown = PartyIdentityResolver.Resolve(Sale, 10, "", "1001", "Ali", null);
        Assert.Equal((PartySide.Unknown, "مفيش خرائط"), (unknown.Side, unknown.Basis));
        Assert.Null(PartyIdentityResolver.Decide(unknown, 3, false));
        Assert.True(PartyIdentityResolver.BelongsTo(unknown, 3, false));
        // An expense row is NotParty.
        Assert.Equal(PartySide.NotParty, PartyIdentityResolver.Resolve("سند مصروفات", null, "", "", "", Maps()).Side);
    }

    [Fact]
    public void LedgerOwnershipScope_SplitsRowsByName()
    {
        // Ali and the empty entry drop out; "Omar" and " Omar " both stay, in the order shown.
        Assert.Equal(new[] { "Omar", " Omar ", "Sara" }, LedgerOwnershipScope.OtherPartyNames("Ali", new[] { "Ali", " Omar ", "Omar", "", "Sara" }));
        var others = LedgerOwnershipScope.OtherPartyNameSet("Ali", new[] { "Ali", "Omar" });
        // Membership trims: " Omar" matches another party, while Ali and a blank name stay with
        // Ali.
        Assert.False(LedgerOwnershipScope.BelongsToParty(" Omar", others));
        Assert.True(LedgerOwnershipScope.BelongsToParty("Ali", others));
        Assert.True(LedgerOwnershipScope.BelongsToParty("  ", others));
        Assert.Empty(LedgerOwnershipScope.OtherPartyNames("Ali", null));
    }

    /// <summary>
    /// The supplier's code " 1001" has a leading space; rows 101 and 102 are supplier payments, row
    /// 100 reaches customer 3 through bill 10, and row 103 is an expense on the same code.
    /// </summary>
    private static (PartyRef[] Customers, PartyRef[] Suppliers, LedgerRowRef[] Rows, PartyIdentityMaps Maps) SharedCode()
    {
        var maps = Maps();
        maps.SupplierCodeToId["1001"] = 8;
        var customers = new[] { new PartyRef { Id = 3, Code = "1001", Name = "Ali" }, new PartyRef { Id = 4, Code = "1002", Name = "Sara" } };
        var suppliers = new[] { new PartyRef { Id = 8, Code = " 1001", Name = "Omar" } };
        var rows = new[]
        {
            new LedgerRowRef { Id = 100, TypeSand = Sale, BillId = 10, XCode = "1001", NameX = "Ali" },
            new LedgerRowRef { Id = 101, TypeSand = PaySupplier, XCode = "1001", NameX = "Omar" },
            new LedgerRowRef { Id = 102, TypeSand = PaySupplier, XCode = "1001", NameX = "Omar" },
            new LedgerRowRef { Id = 103, TypeSand = "سند مصروفات", XCode = "1001" },
        };
        return (customers, suppliers, rows, maps);
    }

    [Fact]
    public void PartyCodeConsistency_FindsSharedCodes()
    {
        var s = SharedCode();
        // One clash on 1001 despite the space: 1 customer row, 2 supplier rows, none ambiguous, 4
        // in all counting the expense row.
        var c = Assert.Single(PartyCodeConsistency.Find(s.Customers, s.Suppliers, s.Rows, s.Maps));
        Assert.Equal(("1001", 1, 2, 0, 4), (c.Code, c.CustomerRows, c.SupplierRows, c.AmbiguousRows, c.TotalRows));
        // The customer side, with the single row, is proposed to move.
        Assert.Equal((PartySide.Customer, 3, "Ali", true), (c.MoveCandidateSide, c.MoveCandidateId, c.MoveCandidateName, c.CanRepair));
        Assert.Contains("✅", c.Diagnosis);
        Assert.EndsWith("العميل «Ali» (1 قيد)", c.Diagnosis);
        Assert.Empty(PartyCodeConsistency.Find(s.Customers, null, s.Rows, s.Maps));
    }

    [Fact]
    public void PartyCodeRepairPlanner_PlansAndVerifiesTheMove()
    {
        var s = SharedCode();
        var c = PartyCodeConsistency.Find(s.Customers, s.Suppliers, s.Rows, s.Maps).Single();
        // 1001 and 1002 are in the code lists and 1003 is proposed; only row 100 moves and 3 rows
        // stay.
        var plan = PartyCodeRepairPlanner.Build(c, s.Rows, s.Maps, new[] { "1001", "1002" }, new[] { "1001" });
        Assert.Equal(("1003", 3, true), (plan.NewCode, plan.StayingRows, plan.CanExecute));
        Assert.Equal(new[] { 100 }, plan.DaftarRowIds);
        // Verify is clean once row 100 reads 1003 with counts 1 and 0, and reports problems while
        // it still reads 1001.
        Assert.Empty(PartyCodeRepairPlanner.Verify(plan, "1003", new Dictionary<int, string> { { 100, "1003" } }, 1, 0));
        Assert.NotEmpty(PartyCodeRepairPlanner.Verify(plan, "1003", new Dictionary<int, string> { { 100, "1001" } }, 0, 0));

        // Forcing 1002, customer 4's code, blocks the plan: no rows listed, not executable.
        var taken = PartyCodeRepairPlanner.Build(c, s.Rows, s.Maps, new[] { "1001", "1002" }, new[] { "1001" }, "1002");
        Assert.Contains("الكود الجديد «1002» مستخدَم فعلاً عند طرف تانٍ", taken.Blockers);
        Assert.Empty(taken.DaftarRowIds);
        Assert.False(taken.CanExecute);
        // A null conflict or a null plan gives one fixed message instead of throwing.
        Assert.Equal(new[] { "مفيش تصادم" }, PartyCodeRepairPlanner.Build(null, s.Rows, s.Maps, null, null).Blockers);
        Assert.Equal(new[] { "مفيش خطة" }, PartyCodeRepairPlanner.Verify(null, "1003", null, 0, 0));
    }

    [Fact]
    public void DocumentVoidPolicy_DecidesWhetherToVoid()
    {
        // Passing baseline: a sale with permission, an open shift and located journal rows; each
        // case below changes one field and expects its own code.
        VoidCandidate Ok() { return new VoidCandidate { Kind = VoidDocumentKind.Sale, ActorHasPermission = true, ShiftOpen = true, JournalRowsLocated = true }; }
        var ok = DocumentVoidPolicy.EvaluateVoid(Ok());
        Assert.Equal((true, ""), (ok.Allowed, ok.Code));
        var returns = Ok();
        returns.LinkedReturnsCount = 1;
        Assert.Equal((false, "has_returns"), (DocumentVoidPolicy.EvaluateVoid(returns).Allowed, DocumentVoidPolicy.EvaluateVoid(returns).Code));
        var inst = Ok();
        inst.IsInstallment = true;
        inst.CollectedInstallments = 2;
        var instDecision = DocumentVoidPolicy.EvaluateVoid(inst);
        Assert.Equal("installment_collected", instDecision.Code);
        // The message quotes the collected count.
        Assert.Contains("(2)", instDecision.Message);
        var mobile = Ok();
        mobile.IsMobileOrigin = true;
        Assert.Equal((false, "mobile_origin"), (DocumentVoidPolicy.EvaluateVoid(mobile).Allowed, DocumentVoidPolicy.EvaluateVoid(mobile).Code));
        // The baseline minus ActorHasPermission is refused; null is refused as invalid.
        Assert.False(DocumentVoidPolicy.EvaluateVoid(new VoidCandidate { Kind = VoidDocumentKind.Sale, ShiftOpen = true, JournalRowsLocated = true }).Allowed);
        Assert.Equal((false, "invalid"), (DocumentVoidPolicy.EvaluateVoid(null).Allowed, DocumentVoidPolicy.EvaluateVoid(null).Code));
    }

    [Fact]
    public void DocumentVoidPolicy_DecidesWhetherToRestore()
    {
        RestoreCandidate Ok() { return new RestoreCandidate { Kind = VoidDocumentKind.Sale, ActorHasPermission = true, ShiftOpen = true }; }
        Assert.True(DocumentVoidPolicy.EvaluateRestore(Ok()).Allowed);
        var restored = Ok();
        restored.State = VoidRecordState.Restored;
        Assert.Equal("already_restored", DocumentVoidPolicy.EvaluateRestore(restored).Code);
        var shortStock = Ok();
        shortStock.ShortStockItemName = "  Tea ";
        // The item name is trimmed before it is quoted.
        var d = DocumentVoidPolicy.EvaluateRestore(shortStock);
        Assert.Equal("stock_short", d.Code);
        Assert.Contains("«Tea»", d.Message);
        Assert.Equal("invalid", DocumentVoidPolicy.EvaluateRestore(null).Code);
    }

    [Fact]
    public void DocumentVoidPolicy_ChecksTheNote()
    {
        // An empty result means the note passes; "  a!  " fails for lacking a clear word, and 301
        // characters fail against the 300 limit.
        Assert.Equal("", DocumentVoidPolicy.CheckNote("wrong price"));
        Assert.StartsWith("اكتب سبب الإلغاء (كلمة واضحة على الأقل) — ", DocumentVoidPolicy.CheckNote("  a!  "));
        Assert.Equal("السبب طويل — اختصره في 300 حرف بالكتير.", DocumentVoidPolicy.CheckNote(new string('a', 301)));
    }

    [Fact]
    public void VoidLabels_NameKindsAndStockMoves()
    {
        Assert.Equal("سند مصروفات", DocumentVoidPolicy.KindLabel(VoidDocumentKind.Expense));
        Assert.Equal("استرجاع كمية - إلغاء فاتورة مبيعات", VoidStockLabels.For(VoidDocumentKind.Sale));
        // Expense and the undefined value 42 both get an empty stock label.
        Assert.Equal("", VoidStockLabels.For(VoidDocumentKind.Expense));
        Assert.Equal("", VoidStockLabels.For((VoidDocumentKind)42));
        // Codes follow enum order; Expense gets "expense" through the default branch.
        Assert.Equal(new[] { "sale", "purchase", "sales_return", "purchase_return", "expense" },
            Enum.GetValues<VoidDocumentKind>().Select(DocumentVoidSchema.KindCode));
    }

    /// <summary>
    /// Sale 55: item 9 on two lines (2 and 1), item 4 (5); a journal row of 1000, 600 paid, 100
    /// profit, balance 0 to -400; a drawer row taking in 600.
    /// </summary>
    private static VoidDocSnapshot SaleSnapshot()
    {
        return new VoidDocSnapshot
        {
            Kind = VoidDocumentKind.Sale,
            DocId = 55,
            PartyWalletNow = -400m,
            Lines = new List<VoidDocLine> { new VoidDocLine { ConnectorId = 9, Quantity = 2 }, new VoidDocLine { ConnectorId = 9, Quantity = 1 }, new VoidDocLine { ConnectorId = 4, Quantity = 5 } },
            Journal = new List<VoidJournalRow> { new VoidJournalRow { Id = 700, TypeSand = Sale, Amount = 1000m, Paid = 600m, Profit = 100m, BillId = 55, OldRased = 0m, RasedNow = -400m } },
            Drawer = new List<VoidDrawerRow> { new VoidDrawerRow { Id = 800, TypeSand = Sale, Incoming = 600m, BillId = 55 } },
        };
    }

    [Fact]
    public void DocumentVoidPlan_BuildsTheContraPlan()
    {
        ContraPlan plan = DocumentVoidPlan.Build(SaleSnapshot());
        // Item 9 merges to 3, first-seen order is kept, and every delta is positive, against
        // OriginalStockSign -1 for a sale.
        Assert.Equal(new[] { (9, 3m), (4, 5m) }, plan.Stock.Select(m => (m.ConnectorId, m.Delta)));
        Assert.All(plan.Stock, m => Assert.Equal("استرجاع كمية - إلغاء فاتورة مبيعات", m.Label));
        var j = Assert.Single(plan.Journal);
        // The contra row negates amount, paid and profit and runs the balance back from -400 to 0;
        // the wallet likewise goes -400 + 400 = 0.
        Assert.Equal((-1000m, -600m, -100m, true, true, -400m, 0m), (j.Amount, j.Paid, j.Profit, j.LinkToContraDocument, j.Stamped, j.OldRased, j.RasedNow));
        Assert.Equal((-400m, 400m, 0m), (plan.WalletBefore, plan.WalletDelta, plan.WalletAfter));
        var d = Assert.Single(plan.Drawer);
        // The 600 taken in is issued back, so the drawer log moves by -600.
        Assert.Equal((0m, 600m, true), (d.Incoming, d.Issued, d.LinkToContraDocument));
        Assert.Equal(-600m, plan.DrawerLogDelta);
        Assert.Empty(plan.Problems);
        Assert.Equal(-1, DocumentVoidPlan.OriginalStockSign(VoidDocumentKind.Sale));

        // A null snapshot gives one problem; a missing party balance names the row whose effect
        // has no owner.
        Assert.Equal(new[] { "مفيش بيانات للمستند." }, DocumentVoidPlan.Build(null).Problems);
        var noParty = SaleSnapshot();
        noParty.PartyWalletNow = null;
        Assert.Contains("صف «فاتورة مبيعات» له أثر على رصيد طرف، والطرف مش محدد.", DocumentVoidPlan.Build(noParty).Problems);
    }

    [Fact]
    public void DocumentVoidPlan_OfASaleNetsToZero()
    {
        var sale = SaleSnapshot();
        ContraPlan plan = DocumentVoidPlan.Build(sale);
        Assert.Empty(DocumentVoidPlan.VerifyNetsToZero(sale, plan));
        // Adding 1 to the wallet delta breaks the zero sum, and three messages come back.
        plan.WalletDelta += 1m;
        Assert.Equal(3, DocumentVoidPlan.VerifyNetsToZero(sale, plan).Count);
        Assert.Equal(new[] { "مفيش لقطة أو خطة للفحص." }, DocumentVoidPlan.VerifyNetsToZero(null, null));
    }

    private static List<DeletedDocumentRow> History()
    {
        // Row 1: voided sale 55, check ok. Row 2: restored purchase, unchecked. Row 3: voided sale
        // 70 replaced by 72, approver "admin", check "diff 5".
        return new List<DeletedDocumentRow>
        {
            new DeletedDocumentRow { Id = 1, DocKind = "sale", DocId = 55, ContraDocId = 56, State = "voided", ApprovedBy = "Admin", Time = new DateTime(2025, 5, 5, 23, 0, 0), CheckResult = "ok" },
            new DeletedDocumentRow { Id = 2, DocKind = "purchase", DocId = 60, ContraDocId = 61, State = "restored", ApprovedBy = "Admin", Time = new DateTime(2025, 5, 6, 1, 0, 0), CheckResult = "" },
            new DeletedDocumentRow { Id = 3, DocKind = "sale", DocId = 70, ContraDocId = 71, ReplacementDocId = 72, State = "voided", ApprovedBy = "admin", Time = new DateTime(2025, 5, 4), CheckResult = "diff 5" },
        };
    }

    [Fact]
    public void DeletedDocumentsView_FiltersAndSummarises()
    {
        var rows = History();
        // " SALE " matches regardless of case and spaces, and row 1 at 23:00 passes a To of 08:00
        // that day, so To covers the whole date; both results run newest first.
        Assert.Equal(new[] { 1, 3 }, DeletedDocumentsView.Apply(rows, new DeletedDocumentsFilter { Kind = " SALE ", To = new DateTime(2025, 5, 5, 8, 0, 0) }).Select(r => r.Id));
        // Approver matching keeps row 3's lowercase "admin" out.
        Assert.Equal(new[] { 2, 1 }, DeletedDocumentsView.Apply(rows, new DeletedDocumentsFilter { Approver = "Admin" }).Select(r => r.Id));
        Assert.Equal(DeletedDocumentCheck.Ok, DeletedDocumentsView.CheckOf("ok"));
        Assert.Equal(DeletedDocumentCheck.Mismatch, DeletedDocumentsView.CheckOf("diff 5"));
        // First value with thousands separators, an arrow, then the second; a null second value
        // gives a dash.
        Assert.Equal("1,234.5 ← -200", DeletedDocumentsView.BalanceText(1234.5m, -200m));
        Assert.Empty(DeletedDocumentsView.Apply(null, new DeletedDocumentsFilter()));
        Assert.Equal("—", DeletedDocumentsView.BalanceText(5m, null));
        Assert.Equal(DeletedDocumentCheck.NotChecked, DeletedDocumentsView.CheckOf("  "));
    }

    [Fact]
    public void DeletedDocumentsView_CountsAndGatesRestore()
    {
        var rows = History();
        var sum = DeletedDocumentsView.Summarize(rows);
        // Row 3 is the mismatch and row 2's empty check the not-checked one.
        Assert.Equal((3, 2, 1, 1, 1), (sum.Total, sum.Voided, sum.Restored, sum.Mismatch, sum.NotChecked));
        Assert.True(DeletedDocumentsView.CanRestore(rows[0]));
        Assert.False(DeletedDocumentsView.CanRestore(rows[1]));
        // Row 3 is voided like row 1 but has replacement 72, and restore is refused.
        Assert.False(DeletedDocumentsView.CanRestore(rows[2]));
        Assert.False(DeletedDocumentsView.CanRestore(null));
    }

    [Fact]
    public void DocumentVoidMarks_MarksSalesBills()
    {
        var marks = DocumentVoidMarks.Build(History());
        // Five marks, all from the two sale rows (55, 56, 70, 71, 72); purchase 60 gets none.
        Assert.Equal(5, marks.Count);
        Assert.Equal(VoidMarkKind.Voided, marks.Of(55).Kind);
        Assert.Equal((VoidMarkKind.Contra, 55), (marks.Of(56).Kind, marks.Of(56).OtherDocId));
        Assert.Equal((VoidMarkKind.Edited, 72), (marks.Of(70).Kind, marks.Of(70).OtherDocId));
        Assert.Equal((VoidMarkKind.Replacement, 70), (marks.Of(72).Kind, marks.Of(72).OtherDocId));
        Assert.Equal(VoidMarkKind.Contra, marks.Of(71).Kind);
        Assert.Equal(VoidMarkKind.None, marks.Of(60).Kind);
        // An unknown bill reads as None with other id 0.
        Assert.Equal((VoidMarkKind.None, 0), (marks.Of(999).Kind, marks.Of(999).OtherDocId));
        var restored = DocumentVoidMarks.Build(new[] { new DeletedDocumentRow { Id = 9, DocKind = "sale", DocId = 80, State = "restored", RestoredDocId = 81 } });
        Assert.Equal((VoidMarkKind.VoidedThenRestored, VoidMarkKind.RestoredCopy), (restored.Of(80).Kind, restored.Of(81).Kind));
    }

    [Fact]
    public void DocumentEditFlow_PicksTheReplacementBill()
    {
        var ctx = new EditFlowContext { ContraDocId = 56, ShiftId = 3, VoidedAt = new DateTime(2025, 5, 5, 10, 0, 0) };
        var bills = new[]
        {
            new EditFlowBill { Id = 58, Total = 300m, ShiftId = 3, Time = new DateTime(2025, 5, 5, 10, 5, 0) },
            new EditFlowBill { Id = 57, Total = 0m, ShiftId = 3, Time = new DateTime(2025, 5, 5, 10, 1, 0) },
            new EditFlowBill { Id = 59, Total = 10m, ShiftId = 3, Time = new DateTime(2025, 5, 5, 10, 6, 0) },
        };
        // 57 is earlier but totals 0 and 59 comes later, leaving 58.
        Assert.Equal(58, DocumentEditFlow.PickReplacement(ctx, bills));
        Assert.Equal(("edit", "delete"), (DocumentEditFlow.ReasonCode(true), DocumentEditFlow.ReasonCode(false)));
        Assert.Null(DocumentEditFlow.PickReplacement(null, bills));
    }

    [Fact]
    public void PermissionCatalog_ListsGroupsAndFields()
    {
        Assert.Equal(20, PermissionCatalog.Groups.Count);
        Assert.Equal(90, PermissionCatalog.AllFields.Distinct().Count());
        Assert.Equal("documents", PermissionCatalog.GroupOf("Perm_VoidDocument").Key);
        Assert.Null(PermissionCatalog.GroupOf(null));
        // Lookup is case-sensitive: the lowercase name finds no group.
        Assert.Null(PermissionCatalog.GroupOf("perm_voiddocument"));
    }

    [Fact]
    public void RoleTemplates_FillFieldsFromARole()
    {
        var all = PermissionCatalog.AllFields.ToList();
        Assert.Equal(10, RoleTemplates.FieldsFor(RoleTemplates.Cashier, all).Count);
        Assert.Equal(7, RoleTemplates.FieldsFor(RoleTemplates.SalesRep, all).Count);
        Assert.Equal(19, RoleTemplates.FieldsFor(RoleTemplates.StoreKeeper, all).Count);
        // Removing Perm_Scrap from the supplied list cuts the store keeper from 19 to 18: only
        // fields in that list count.
        Assert.Equal(18, RoleTemplates.FieldsFor(RoleTemplates.StoreKeeper, all.Where(f => f != "Perm_Scrap")).Count);
        Assert.Equal(32, RoleTemplates.FieldsFor(RoleTemplates.Accountant, all).Count);
        Assert.Equal(90, RoleTemplates.FieldsFor(RoleTemplates.Manager, all).Count);
        // Custom, unknown and null roles give null; a null field list gives an empty result.
        Assert.Null(RoleTemplates.FieldsFor(RoleTemplates.Custom, all));
        Assert.Null(RoleTemplates.FieldsFor("boss", all));
        Assert.Null(RoleTemplates.FieldsFor(null, all));
        Assert.Empty(RoleTemplates.FieldsFor(RoleTemplates.Cashier, null));
    }

    [Fact]
    public void RoleTemplates_MapUserTypesAndLegacyRoles()
    {
        Assert.Equal("مستخدم", RoleTemplates.TypeUFor(RoleTemplates.Cashier));
        Assert.Equal("مدير", RoleTemplates.TypeUFor(RoleTemplates.Manager));
        // The Cashier's TypeU cannot manage the Manager's; Manager can, and a null target is
        // allowed.
        Assert.False(RoleTemplates.CanManageUser("مستخدم", "مدير"));
        Assert.True(RoleTemplates.CanManageUser("مدير", "مدير"));
        Assert.True(RoleTemplates.CanManageUser("مستخدم", null));
        // "محاسب" is kept, an empty role under "مدير" yields "مدير", and "boss" yields "مخصّص".
        Assert.Equal("محاسب", RoleTemplates.RoleForLegacy("مستخدم", "محاسب"));
        Assert.Equal("مدير", RoleTemplates.RoleForLegacy("مدير", ""));
        Assert.Equal("مخصّص", RoleTemplates.RoleForLegacy("مستخدم", "boss"));
    }

    [Fact]
    public void DelegatePolicy_RecognisesDelegatesAndStamps()
    {
        Assert.True(DelegatePolicy.IsDelegate("مندوب مبيعات", null, false));
        Assert.True(DelegatePolicy.IsDelegate("كاشير", " Samy ", false));
        // The third argument set to true makes even a named delegate role false.
        Assert.False(DelegatePolicy.IsDelegate("مندوب مبيعات", "Samy", true));
        Assert.Equal("Samy", DelegatePolicy.StampFor("  Samy "));
        // Stamps are trimmed; a blank one becomes the default "بدون مندوب".
        Assert.Equal("بدون مندوب", DelegatePolicy.StampFor("  "));
        Assert.False(DelegatePolicy.IsDelegate(null, "  ", false));
    }

    [Fact]
    public void DelegatePolicy_LimitsCustomersToTheDelegates()
    {
        // A delegate may use a customer stamped with its own name after trimming, not another's;
        // the last flag true lets customer 1 through, and a non-delegate may use anyone.
        Assert.True(DelegatePolicy.CanUseCustomer(true, "Samy", 5, " Samy", false, false));
        Assert.False(DelegatePolicy.CanUseCustomer(true, "Samy", 5, "Ali", false, false));
        Assert.True(DelegatePolicy.CanUseCustomer(true, "Samy", 1, "Ali", false, true));
        Assert.True(DelegatePolicy.CanUseCustomer(false, "Samy", 5, "Ali", false, false));
        Assert.True(DelegatePolicy.CustomerBelongsTo("Ali", "Samy", true));
        var scope = new CustomerScope(true, " Samy ");
        Assert.Equal("Samy", scope.MandoubName);
        Assert.True(scope.Allows(5, "Samy", false, false));
        // The default stamp belongs to no delegate.
        Assert.False(DelegatePolicy.CanUseCustomer(true, "Samy", 5, "بدون مندوب", false, false));
    }

    [Fact]
    public void DelegatePolicy_PicksTheStore()
    {
        // A delegate with store 4 gets 4; otherwise the third argument (9) wins, then the second
        // (4), then the last (2).
        Assert.Equal(4, DelegatePolicy.EffectiveStoreId(true, 4, 9, 2));
        Assert.Equal(9, DelegatePolicy.EffectiveStoreId(false, 4, 9, 2));
        Assert.Equal(4, DelegatePolicy.EffectiveStoreId(false, 4, 0, 2));
        Assert.Equal(2, DelegatePolicy.EffectiveStoreId(false, 0, 0, 2));
        // A delegate on store 4 may not change store; on store 0 it may, and gets 9.
        Assert.False(DelegatePolicy.CanChangeStore(true, 4));
        Assert.Equal(9, DelegatePolicy.EffectiveStoreId(true, 0, 9, 2));
        Assert.True(DelegatePolicy.CanChangeStore(true, 0));
    }

    [Fact]
    public void DelegatePolicy_ChecksServerSideOperations()
    {
        // Delegate Samy (trimmed) on store 4; StampName prefers that name over the fallback.
        var issuer = DelegatePolicy.ResolveIssuer(true, "مندوب مبيعات", " Samy ", false, 4, "Other");
        Assert.Equal((true, "Samy", 4), (issuer.IsDelegate, issuer.MandoubName, issuer.StoreId));
        Assert.Equal("Samy", DelegatePolicy.StampName(issuer, "Other"));
        // Stores 4 and 0 pass and 7 is refused; Ali's customer and a missing customer are refused
        // with their own messages.
        Assert.Null(DelegatePolicy.CheckOperation(issuer, 5, "Samy", false, new[] { 4, 0 }));
        Assert.StartsWith("المندوب بيبيع ويرجّع من عربيته بس — ", DelegatePolicy.CheckOperation(issuer, 5, "Samy", false, new[] { 4, 7 }));
        Assert.Equal("العميل ده مش من عملاء المندوب «Samy» — العملية اترفضت.", DelegatePolicy.CheckOperation(issuer, 5, "Ali", false));
        Assert.Equal("العملية دي محتاجة عميل من عملاء المندوب.", DelegatePolicy.CheckOperation(issuer, null, null, false));
        // A null issuer is not checked; without an account the stamp is the fallback.
        Assert.Null(DelegatePolicy.CheckOperation(null, 5, "Ali", false));
        var noAccount = DelegatePolicy.ResolveIssuer(false, null, null, false, 0, "بدون مندوب");
        Assert.False(noAccount.IsDelegate);
        Assert.Equal("بدون مندوب", DelegatePolicy.StampName(noAccount, "بدون مندوب"));
    }

    [Fact]
    public void DelegatePolicy_MatchesListedRecordsToTheRequester()
    {
        // Stamps are trimmed, the default stamp matches nobody, and a null requester owns nothing.
        Assert.True(DelegatePolicy.EntryBelongsTo(" Samy", "Samy"));
        Assert.False(DelegatePolicy.EntryBelongsTo("بدون مندوب", "Samy"));
        Assert.False(DelegatePolicy.EntryBelongsTo("Samy", null));
    }
}
