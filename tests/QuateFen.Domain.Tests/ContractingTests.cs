/*
 * Unit tests that pin the contracting domain's pure rules to worked numbers. These rules are unit
 * status moves, code labels, project cost gating, unit code ranges, sale and rent schedules,
 * installment allocation, cheque settlement, cancellation plans, ledger effects, rent accrual, due
 * alerts, consistency scans and project profitability. The file also covers investor and
 * fixed-asset ledgers, manufacturing cost math and the monthly close chart. Each test calls static
 * helpers directly with literal inputs, so no database or shared state is involved and the tests
 * run in any order. Most cases check both the value path and the refusal path, which may be a
 * returned message, a null for success, or a thrown argument exception with a specific ParamName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Contracting;
using QuateFen.Domain.FixedAssets;
using QuateFen.Domain.Investors;
using QuateFen.Domain.Manufacturing;
using QuateFen.Domain.Reports;
using Xunit;

/// <summary>
/// Holds only stateless facts. Every expected value is computed by hand from the literal inputs, so
/// a change to rounding or ordering in a helper shows up here as a concrete number mismatch.
/// </summary>
public sealed class ContractingTests
{
    /// <summary>
    /// Builds midnight dates so due-date comparisons in the schedule and accrual tests are not
    /// disturbed by a time of day, unless a test adds one on purpose.
    /// </summary>
    private static DateTime D(int y, int m, int d) { return new DateTime(y, m, d); }

    [Fact]
    public void UnitStatus_AllowsAndRefusesTransitions()
    {
        // Validate returns null when a move is allowed and a message when it is refused.
        // CanTransition is checked next to it so the two stay in agreement.
        Assert.Null(UnitStatus.Validate(UnitStatus.Available, UnitStatus.Reserved));
        Assert.True(UnitStatus.CanTransition(UnitStatus.Available, UnitStatus.Reserved));
        Assert.Equal("الوحدة «مسلَّمة» - مينفعش تتحوّل لـ«متاحة».", UnitStatus.Validate(UnitStatus.Delivered, UnitStatus.Available));
        Assert.False(UnitStatus.CanTransition(UnitStatus.Delivered, UnitStatus.Available));
        Assert.True(UnitStatus.IsFree(UnitStatus.Available));
        // Status code 7 is outside the known set, so Validate reports an unknown status instead of
        // judging the transition.
        Assert.Contains("غير معروفة", UnitStatus.Validate(7, 0));
        Assert.False(UnitStatus.IsKnown(5));
    }

    [Fact]
    public void CodeTables_LabelAndAcceptPaymentMethods()
    {
        Assert.Equal("مبلغ الحجز", ContractLineKind.Label(ContractLineKind.ConvertedReservation));
        // A rent deposit is excluded from the sale price, which is why the schedule validator
        // below ignores the 50 deposit line when it sums a sale schedule.
        Assert.False(ContractLineKind.IsPartOfSalePrice(ContractLineKind.RentDeposit));
        Assert.True(ContractLineKind.IsPartOfSalePrice(ContractLineKind.Installment));
        // Surrounding spaces around the method are tolerated. An unlisted method and null are both
        // refused instead of throwing.
        Assert.True(ContractPaymentMethods.IsSupported(" Cheque "));
        Assert.NotEqual("غير معروف", UnitContractKind.Label(UnitContractKind.Sale));
        Assert.NotEqual("غير معروف", UnitPayMode.Label(UnitPayMode.Installment));
        Assert.NotEqual("غير معروف", ContractCollectionStatus.Label(ContractCollectionStatus.ChequePending));
        // An unrecognised code falls back to the same generic label that the other label calls are
        // asserted not to return.
        Assert.Equal("غير معروف", UnitContractStatus.Label(99));
        Assert.False(ContractPaymentMethods.IsSupported("bank"));
        Assert.False(ContractPaymentMethods.IsSupported(null));
    }

    [Fact]
    public void ProjectStatus_OnlyAnActiveProjectAcceptsCosts()
    {
        // Only status 0 accepts new costs here. Status 1 is refused, and 5 is both unknown and
        // given the fallback label.
        Assert.True(ContractingProjectStatus.AcceptsNewCosts(0));
        Assert.False(ContractingProjectStatus.AcceptsNewCosts(1));
        Assert.Equal("غير معروف", ContractingProjectStatus.Label(5));
        Assert.False(ContractingProjectStatus.IsKnown(5));
    }

    [Fact]
    public void ProjectCostPolicy_LinksOnlyAKnownProjectWithTheGateOn()
    {
        // Resolve takes a project id, a gate flag and an existence lookup. A known id with the
        // gate on is applied and echoes the id back.
        var applied = ProjectCostPolicy.Resolve(5, true, id => id == 5);
        Assert.Equal(ProjectCostOutcome.Applied, applied.Outcome);
        Assert.Equal(5, applied.ProjectId);
        // Id 0 means no project and yields None, even though the lookup would answer true.
        var none = ProjectCostPolicy.Resolve(0, true, id => true);
        Assert.Equal(ProjectCostOutcome.None, none.Outcome);
        Assert.Null(none.ProjectId);
        // An exception from the lookup is absorbed and turned into IgnoredLookupFailed with no
        // project id, so a failing lookup does not abort the cost being recorded.
        var failed = ProjectCostPolicy.Resolve(5, true, id => throw new InvalidOperationException());
        Assert.Equal(ProjectCostOutcome.IgnoredLookupFailed, failed.Outcome);
        Assert.Null(failed.ProjectId);
        // With the gate off the cost is ignored before the lookup matters. Id 6 fails the lookup,
        // which only knows 5.
        Assert.Equal(ProjectCostOutcome.IgnoredGateOff, ProjectCostPolicy.Resolve(5, false, id => true).Outcome);
        Assert.Equal(ProjectCostOutcome.IgnoredUnknownProject, ProjectCostPolicy.Resolve(6, true, id => id == 5).Outcome);
    }

    [Fact]
    public void ContractingCloudPolicy_BindsTheActivityType()
    {
        // With the flag on, an unset activity type 0 is set, type 10 is already contracting, and
        // any other type such as 7 is kept as a conflict. With the flag off nothing changes.
        Assert.Equal(CloudContractingAction.SetContracting, ContractingCloudPolicy.Decide(true, 0));
        Assert.Equal(CloudContractingAction.AlreadyContracting, ContractingCloudPolicy.Decide(true, 10));
        Assert.Equal(CloudContractingAction.ConflictKeep, ContractingCloudPolicy.Decide(true, 7));
        Assert.True(ActivityTypes.IsContracting(10));
        Assert.Equal(CloudContractingAction.NoChange, ContractingCloudPolicy.Decide(false, 0));
    }

    [Fact]
    public void UnitRangeBuilder_BuildsTheRangeAndSkipsExistingCodes()
    {
        // The building name is padded and the floors run 1 to 2 with 2 units each, so 4 codes are
        // requested in building-floor-unit form.
        var r = new UnitRangeRequest { Building = " A ", FloorFrom = 1, FloorTo = 2, UnitsPerFloor = 2 };
        // Existing codes are given in lower case on purpose. A-1-2 still matches, which shows the
        // comparison ignores case and trims input, as SameCode confirms below.
        UnitRangeResult result = UnitRangeBuilder.Build(r, new[] { "a-1-2" });
        // Requested counts all 4 candidates, including the one skipped, while Units holds only the
        // 3 new codes in floor-then-unit order.
        Assert.Equal(4, result.Requested);
        Assert.Equal(new[] { "A-1-1", "A-2-1", "A-2-2" }, result.Units.Select(u => u.Code));
        Assert.Equal(new[] { "A-1-2" }, result.SkippedExisting);
        Assert.True(UnitRangeBuilder.SameCode(" a-1-2", "A-1-2"));

        var bad = new UnitRangeRequest { Building = "A", FloorFrom = 3, FloorTo = 1, UnitsPerFloor = 2 };
        const string order = "«من دور» لازم يكون أصغر من أو يساوي «إلى دور».";
        Assert.Equal(order, UnitRangeBuilder.Validate(bad));
        // Build throws ArgumentException for a reversed floor range. StartsWith is used because
        // ArgumentException may append the parameter name to the message.
        Assert.StartsWith(order, Assert.Throws<ArgumentException>(() => UnitRangeBuilder.Build(bad, null)).Message);
        Assert.Equal("اكتب كود الوحدة.", UnitRangeBuilder.ValidateCode("  "));
    }

    [Fact]
    public void SaleSchedule_SplitsTheTotalIntoMonthlyInstallments()
    {
        // Three monthly installments of a 1000 total, with the first due on January 31.
        var r = new SaleScheduleRequest { Total = 1000m, Periods = 3, ContractDate = D(2025, 1, 1), FirstDue = D(2025, 1, 31) };
        Assert.Null(ContractScheduleBuilder.ValidateSaleRequest(r));
        var lines = ContractScheduleBuilder.Sale(r);
        Assert.All(lines, l => Assert.Equal(ContractLineKind.Installment, l.Kind));
        // The March date is the 31st, not the 28th, so each due date is offset from the first due
        // date rather than stepped from the clamped February date.
        Assert.Equal(new[] { D(2025, 1, 31), D(2025, 2, 28), D(2025, 3, 31) }, lines.Select(l => l.DueDate));
        // 1000 / 3 rounds to 333.33 twice, and the last line takes the remaining 1000 - 666.66 =
        // 333.34 so the schedule sums exactly to the price.
        Assert.Equal(new[] { 333.33m, 333.33m, 333.34m }, lines.Select(l => l.Amount));
        Assert.Equal(1000m, ContractScheduleBuilder.SalePriceTotal(lines));
        Assert.Null(ContractScheduleBuilder.ValidateSaleLines(1000m, lines));

        // A 400 down payment with zero periods leaves 600 unscheduled, and the request is refused
        // with a message that states that 600.
        var open = new SaleScheduleRequest { Total = 1000m, DownPayment = 400m, Periods = 0, ContractDate = D(2025, 1, 1), FirstDue = D(2025, 1, 31) };
        Assert.StartsWith("فيه متبقٍّ 600 من غير أقساط - ", ContractScheduleBuilder.ValidateSaleRequest(open));
        var short_ = new List<ContractScheduleLine>
        {
            new ContractScheduleLine { Kind = ContractLineKind.DownPayment, Amount = 400m },
            new ContractScheduleLine { Kind = ContractLineKind.Installment, Amount = 500m },
            new ContractScheduleLine { Kind = ContractLineKind.RentDeposit, Amount = 50m },
        };
        // Down payment 400 plus installment 500 gives 900. The 50 rent deposit is not part of the
        // sale price, so the shortfall reported is 100.
        Assert.Equal("مجموع الجدول (900) لازم يساوي ثمن الوحدة (1000) - الفرق 100.", ContractScheduleBuilder.ValidateSaleLines(1000m, short_));
    }

    [Fact]
    public void RentSchedule_TakesTheDepositThenProratesTheLastCycle()
    {
        // A lease from January 1 to March 10 at 3000 per cycle with a 6000 deposit.
        var r = new RentScheduleRequest { From = D(2025, 1, 1), To = D(2025, 3, 10), RentPerCycle = 3000m, Deposit = 6000m };
        Assert.Null(ContractScheduleBuilder.ValidateRentRequest(r));
        var lines = ContractScheduleBuilder.Rent(r);
        // Four lines: the deposit, two full months, and a partial March.
        Assert.Equal(4, lines.Count);
        Assert.Equal((1, ContractLineKind.RentDeposit, 6000m, D(2025, 1, 1)), (lines[0].SeqNo, lines[0].Kind, lines[0].Amount, lines[0].DueDate));
        Assert.Equal((3000m, D(2025, 1, 1), D(2025, 1, 31)), (lines[1].Amount, lines[1].PeriodStart.Value, lines[1].PeriodEnd.Value));
        Assert.Equal((3000m, D(2025, 2, 1), D(2025, 2, 28)), (lines[2].Amount, lines[2].PeriodStart.Value, lines[2].PeriodEnd.Value));
        // March covers 10 of its 31 days, so 3000 × 10 / 31 = 967.74 after rounding to cents.
        Assert.Equal((967.74m, D(2025, 3, 1), D(2025, 3, 10)), (lines[3].Amount, lines[3].PeriodStart.Value, lines[3].PeriodEnd.Value));

        // A two-month cycle is refused. This mutates the same request, so it must stay after the
        // schedule assertions.
        r.EveryMonths = 2;
        Assert.Equal("دورية الإيجار لازم تكون شهري أو ربع سنوي أو سنوي.", ContractScheduleBuilder.ValidateRentRequest(r));
    }

    [Fact]
    public void InstallmentAllocator_ServesTheOldestOrThePreferredFirst()
    {
        // Listed out of order on purpose so the test proves the allocator sorts by due date
        // instead of trusting input order.
        var open = new[]
        {
            new OpenInstallment { Id = 12, SeqNo = 2, DueDate = D(2025, 2, 1), Remaining = 500m },
            new OpenInstallment { Id = 11, SeqNo = 1, DueDate = D(2025, 1, 1), Remaining = 300m },
        };
        // 900 pays the January installment 11 fully (300), then installment 12 (500), and leaves
        // 100 unallocated.
        var all = InstallmentAllocator.AllocateOldestFirst(open, 900m);
        Assert.Equal(new[] { (11, 300m), (12, 500m) }, all.Lines.Select(l => (l.InstallmentId, l.Applied)));
        Assert.Equal(100m, all.Unallocated);
        // Preferring installment 12 serves it first: 600 gives 500 to 12 and the remaining 100 to
        // 11, leaving nothing over.
        var preferred = InstallmentAllocator.AllocateOldestFirst(open, 600m, 12);
        Assert.Equal(new[] { (12, 500m), (11, 100m) }, preferred.Lines.Select(l => (l.InstallmentId, l.Applied)));
        Assert.Equal(0m, preferred.Unallocated);
        // A zero amount is rejected with ParamName amount rather than returning an empty
        // allocation.
        Assert.Equal("amount", Assert.Throws<ArgumentOutOfRangeException>(() => InstallmentAllocator.AllocateOldestFirst(open, 0m)).ParamName);
    }

    [Fact]
    public void ChequeSettlement_CapsAtTheLineAndMarksItPaid()
    {
        // 800 + 500 = 1300 exceeds the 1000 line, so the paid amount is capped at 1000 and the
        // line is marked paid with status 1.
        var full = ContractChequeSettlement.Settle(1000m, 800m, 500m);
        Assert.Equal((1000m, true, 1), (full.Paid, full.IsPaid, full.Status));
        // 200 + 300 = 500 stays below 1000, so the line stays open with status 0.
        var part = ContractChequeSettlement.Settle(1000m, 200m, 300m);
        Assert.Equal((500m, false, 0), (part.Paid, part.IsPaid, part.Status));
        // Settling with nothing collected throws with ParamName collected.
        Assert.Equal("collected", Assert.Throws<ArgumentOutOfRangeException>(() => ContractChequeSettlement.Settle(1000m, 0m, 0m)).ParamName);
    }

    [Fact]
    public void CancellationMath_PlansReversalForfeitAndRefund()
    {
        // The contract price is 1000, 600 has been paid and 100 is forfeited. The refund is 600 -
        // 100 = 500, and the whole 1000 is reversed.
        var p = CancellationMath.Plan(1000m, 600m, 100m);
        Assert.Equal((1000m, 100m, 500m), (p.ReversalAmount, p.ForfeitAmount, p.RefundAmount));
        // Profit falls by the 1000 reversal less the 100 kept, giving -900. The drawer pays out
        // the 500 refund.
        Assert.Equal((400m, -900m, -500m), (p.NetWalletDelta, p.NetProfitDelta, p.NetDrawerDelta));
        // A forfeit of 200 above the 100 paid is refused with ParamName forfeit.
        Assert.Equal("forfeit", Assert.Throws<ArgumentOutOfRangeException>(() => CancellationMath.Plan(1000m, 100m, 200m)).ParamName);
    }

    [Fact]
    public void ContractingLedger_GivesEachEntryItsEffect()
    {
        var refund = ContractingLedger.Effect(ContractingTxKinds.ReservationRefund, 500m);
        // A reservation refund takes 500 from both the customer wallet and the drawer, leaves
        // profit alone, and journals 500 as paid.
        Assert.Equal((-500m, -500m, 0m, 500m), (refund.WalletDelta, refund.DrawerDelta, refund.ProfitDelta, refund.JournalPaid));
        var deposit = ContractingLedger.Effect(ContractingTxKinds.RentDepositReceived, 2000m);
        // A rent deposit adds cash to the drawer without touching the customer wallet and is
        // flagged as a liability.
        Assert.Equal((0m, 2000m, true), (deposit.WalletDelta, deposit.DrawerDelta, deposit.IsLiability));
        // The entry kind is matched after trimming, so a padded kind string still gets the drawer
        // effect.
        Assert.Equal(1500m, ContractingLedger.DrawerDeltaOf(" تحصيل إيجار وحدة ", 1500m));
        Assert.Equal(-500m, ContractingLedger.WalletDeltaOf(ContractingTxKinds.ReservationRefund, 500m));
        Assert.False(ContractingLedger.AffectsCustomerWallet(ContractingTxKinds.RentDepositReceived));
        Assert.True(ContractingLedger.IsContractingEntry(ContractingTxKinds.RentDue));

        Assert.Equal("المبلغ لازم يكون أكبر من صفر.", ContractingLedger.Validate(ContractingTxKinds.UnitPayment, 0m));
        Assert.ThrowsAny<ArgumentException>(() => ContractingLedger.Effect(ContractingTxKinds.UnitPayment, 0m));
        // The Of helpers return 0 for a non-positive amount where Effect would throw. Callers that
        // need the refusal must use Validate or Effect.
        Assert.Equal(0m, ContractingLedger.DrawerDeltaOf(ContractingTxKinds.UnitPayment, -5m));
        // An empty kind is reported as unknown rather than matching any entry.
        Assert.Equal("نوع قيد مقاولات غير معروف.", ContractingLedger.Validate("", 100m));
    }

    [Fact]
    public void PeriodSummary_AddsOnlyContractingRows()
    {
        // A mix of contracting rows, an unrelated sales invoice row and a null row.
        var rows = new[]
        {
            new ContractingJournalRow { TypeSand = ContractingTxKinds.SaleContract, Amount = 100000m, Profit = 100000m },
            new ContractingJournalRow { TypeSand = ContractingTxKinds.UnitPayment, Amount = 20000m },
            new ContractingJournalRow { TypeSand = ContractingTxKinds.ReservationRefund, Amount = 5000m },
            new ContractingJournalRow { TypeSand = "فاتورة مبيعات", Amount = 700m, Profit = 70m },
            null,
        };
        var t = ContractingPeriodSummary.Summarize(rows);
        // Only the sale contract feeds sales and profit, the unit payment feeds collected, and the
        // refund feeds refunded. The invoice's 700 and 70 are excluded and the null row is
        // skipped.
        Assert.Equal((100000m, 20000m, 5000m, 100000m, true), (t.SalesAmount, t.CollectedAmount, t.RefundedAmount, t.Profit, t.HasContractingRows));
        // A null list yields all zeros and HasContractingRows false instead of throwing.
        var none = ContractingPeriodSummary.Summarize(null);
        Assert.Equal((0m, 0m, 0m, 0m, false), (none.SalesAmount, none.CollectedAmount, none.RefundedAmount, none.Profit, none.HasContractingRows));
    }

    [Fact]
    public void RentAccrual_ListsDueCyclesInDateOrder()
    {
        var lines = new[]
        {
            new RentLine { SeqNo = 2, Kind = ContractLineKind.RentCycle, DueDate = D(2025, 2, 1), Amount = 3000m },
            new RentLine { SeqNo = 1, Kind = ContractLineKind.RentDeposit, DueDate = D(2025, 1, 1), Amount = 6000m },
            new RentLine { SeqNo = 3, Kind = ContractLineKind.RentCycle, DueDate = D(2025, 1, 1), Amount = 3000m, Posted = true },
            new RentLine { SeqNo = 4, Kind = ContractLineKind.RentCycle, DueDate = D(2025, 3, 1), Amount = 3000m },
            new RentLine { SeqNo = 5, Kind = ContractLineKind.RentCycle, DueDate = D(2025, 1, 15), Amount = 3000m },
        };
        // As of February 1 at 09:00, the due unposted rent cycles are seq 5 (Jan 15) and seq 2
        // (Feb 1). Seq 3 is already posted, seq 1 is the deposit and seq 4 is not yet due. The
        // result is ordered by due date, so it is 5 then 2.
        Assert.Equal(new[] { 5, 2 }, RentAccrual.DueToPost(lines, new DateTime(2025, 2, 1, 9, 0, 0)));
        Assert.Empty(RentAccrual.DueToPost(null, D(2025, 2, 1)));
        // A null line is never collectible.
        Assert.False(RentAccrual.IsCollectible(null, D(2025, 2, 1)));
    }

    [Fact]
    public void RentAccrual_EndsALeaseOnlyAtItsEnd()
    {
        // A time later on the end day still counts as reaching the lease end. The day before is
        // refused in the assertion below.
        Assert.Null(RentAccrual.ValidateEnd(new DateTime(2025, 12, 31, 18, 0, 0), D(2025, 12, 31), 0, 0, 6000m, 0m));
        // The deposit refund is the deposit less the deduction, 6000 - 1000 = 5000. A deduction
        // larger than the deposit floors the refund at 0 instead of going negative.
        Assert.Equal(5000m, RentAccrual.DepositToRefund(6000m, 1000m));
        Assert.StartsWith("الإيجار لسه ماخلصش - نهاية المدة 2025-12-31.", RentAccrual.ValidateEnd(D(2025, 12, 30), D(2025, 12, 31), 0, 0, 6000m, 0m));
        Assert.Equal(0m, RentAccrual.DepositToRefund(1000m, 1200m));
    }

    [Fact]
    public void RentAccrual_TakesTheWholeDepositInCash()
    {
        // The full deposit must be received on the contract day and only in cash. A padded cheque
        // method is still refused, and a partial receipt or a negative deposit gives its own
        // message.
        Assert.Null(RentAccrual.ValidateOpeningDeposit(6000m, 6000m, "cash"));
        Assert.StartsWith("تأمين الإيجار بيتسلّم نقداً بس - ", RentAccrual.ValidateOpeningDeposit(6000m, 6000m, " CHEQUE "));
        Assert.Equal("التأمين (1000) لازم يتسلّم كله يوم العقد - المستلم (500).", RentAccrual.ValidateOpeningDeposit(1000m, 500m, "cash"));
        Assert.Equal("التأمين مينفعش يكون بالسالب.", RentAccrual.ValidateOpeningDeposit(-1m, 0m, "cash"));
    }

    [Fact]
    public void ContractDueAlert_FlagsInstallmentsInsideTheHorizon()
    {
        var now = new DateTime(2025, 5, 10, 14, 0, 0);
        // The horizon is the date after now plus the days: May 10 + 3 = May 13, so the horizon is
        // May 14 at midnight.
        DateTime h = ContractDueAlert.HorizonFor(now, 3);
        Assert.Equal(D(2025, 5, 14), h);
        // The comparison is strict: a May 13 due date falls inside the horizon, while one on the
        // horizon date itself does not.
        Assert.True(ContractDueAlert.IsDue(0, D(2025, 5, 13), 1000m, 200m, h));
        Assert.False(ContractDueAlert.IsDue(0, D(2025, 5, 14), 1000m, 200m, h));
        // A negative day count acts like zero, giving the next day, May 11.
        Assert.Equal(D(2025, 5, 11), ContractDueAlert.HorizonFor(now, -2));
    }

    [Fact]
    public void ContractingConsistency_FindsPaidFlagAndReceiptMismatches()
    {
        // Builds one sale contract on one unit with a paid 400 down payment backed by a 400
        // receipt. The only variable is the paid amount on installment 101, which carries no paid
        // flag and no receipt.
        ContractingConsistencyInput Input(decimal line101Paid)
        {
            var input = new ContractingConsistencyInput();
            input.Units.Add(new CcUnit { Id = 1, Code = "A-1-1", Status = UnitStatus.Contracted, ActiveContractId = 10 });
            input.Contracts.Add(new CcContract { Id = 10, UnitId = 1, Kind = UnitContractKind.Sale, Status = UnitContractStatus.Active, TotalPrice = 1000m, RecognizedProfit = 1000m });
            input.Lines.Add(new CcLine { Id = 100, ContractId = 10, Kind = ContractLineKind.DownPayment, Amount = 400m, PaidAmount = 400m, IsPaid = true, Status = 1 });
            input.Lines.Add(new CcLine { Id = 101, ContractId = 10, Kind = ContractLineKind.Installment, Amount = 600m, PaidAmount = line101Paid });
            input.Collections.Add(new CcCollection { Id = 1, ContractId = 10, InstallmentId = 100, Amount = 400m });
            return input;
        }
        // With nothing paid on 101 the data is consistent and the scan finds no issues.
        Assert.Empty(ContractingConsistency.Scan(Input(0m)));

        // Marking 600 paid on 101 without setting IsPaid, and without any receipt, triggers two
        // errors: the paid-flag mismatch, and a line paid without a receipt (expected 0 from
        // receipts, actual 600).
        var issues = ContractingConsistency.Scan(Input(600m));
        Assert.Contains(issues, i => i.Severity == ContractingIssueSeverity.Error && i.Code == "LinePaidFlagMismatch" && i.LineId == 101);
        var noReceipt = Assert.Single(issues, i => i.Code == "LinePaidWithoutReceipt");
        Assert.Equal((ContractingIssueSeverity.Error, 101, 0m, 600m), (noReceipt.Severity, noReceipt.LineId, noReceipt.Expected, noReceipt.Actual));

        // A null input yields an empty issue list instead of throwing.
        Assert.Empty(ContractingConsistency.Scan(null));
        var orphan = Input(0m);
        // A line pointing at contract 99, which does not exist, is reported as an orphan error.
        orphan.Lines.Add(new CcLine { Id = 102, ContractId = 99, Amount = 1m });
        Assert.Contains(ContractingConsistency.Scan(orphan), i => i.Severity == ContractingIssueSeverity.Error && i.Code == "Orphan");
    }

    [Fact]
    public void ProjectProfitability_SumsUnitsContractsAndCash()
    {
        var input = new ProjectProfitInput { Expenses = 50000m, Purchases = 30000m };
        // Seven units, two of them status 0, one status 1, and four spread across the other codes.
        foreach (int s in new[] { 0, 1, 2, 3, 4, 9, 0 }) input.Units.Add(new ProfitUnitRow { Status = s });
        input.Contracts.Add(new ProfitContractRow { Kind = UnitContractKind.Sale, Status = UnitContractStatus.Active, TotalPrice = 200000m });
        input.Contracts.Add(new ProfitContractRow { Kind = UnitContractKind.Sale, Status = UnitContractStatus.Cancelled, TotalPrice = 90000m });
        input.Lines.Add(new ProfitLineRow { ContractKind = UnitContractKind.Rent, LineKind = ContractLineKind.RentCycle, Amount = 3000m, PaidAmount = 1000m, Posted = true });
        input.Lines.Add(new ProfitLineRow { ContractKind = UnitContractKind.Rent, LineKind = ContractLineKind.RentCycle, Amount = 3000m, PaidAmount = 3000m, Posted = true, LineStatus = 1 });
        input.Lines.Add(new ProfitLineRow { ContractKind = UnitContractKind.Sale, LineKind = ContractLineKind.Installment, Amount = 50000m, PaidAmount = 10000m });
        input.Collections.Add(new ProfitCollectionRow { Amount = 60000m });
        input.Collections.Add(new ProfitCollectionRow { Amount = 6000m, Kind = ContractingTxKinds.RentDepositReceived });
        input.Collections.Add(new ProfitCollectionRow { Amount = 5000m, Direction = 1 });
        input.Collections.Add(new ProfitCollectionRow { Amount = 7000m, Status = ContractCollectionStatus.ChequePending });

        var r = ProjectProfitability.Compute(input);
        // The four non-free, non-reserved units split into 3 sold and 1 rented, and occupancy is 4
        // / 7 = 57.14 percent.
        Assert.Equal((7, 2, 1, 3, 1), (r.UnitsTotal, r.Available, r.Reserved, r.Sold, r.Rented));
        Assert.Equal(57.14m, r.OccupancyPercent);
        // The cancelled 90000 sale is excluded. Rent revenue is the two posted cycles at their
        // full 3000 each, whatever was paid on them.
        Assert.Equal((1, 200000m, 6000m), (r.SalesContractsCount, r.SalesContractsValue, r.RentRevenue));
        // Only the plain receipt counts as collected. The deposit and the pending cheque are
        // excluded, and Direction 1 counts as the 5000 refunded. Outstanding is 50000 - 10000 plus
        // 3000 - 1000, which gives 42000, and the fully paid rent line adds nothing.
        Assert.Equal((60000m, 5000m, 42000m), (r.Collected, r.Refunded, r.Outstanding));
        // Profit is 200000 + 6000 - 50000 - 30000 = 126000. Net cash is 60000 - 5000 - 50000 -
        // 30000 = -25000.
        Assert.Equal((126000m, -25000m), (r.Profit, r.NetCash));

        // A null input gives an all-zero result.
        var zero = ProjectProfitability.Compute(null);
        Assert.Equal((0, 0m, 0m, 0m), (zero.UnitsTotal, zero.SalesContractsValue, zero.Profit, zero.NetCash));
    }

    [Fact]
    public void InvestorLedger_GivesEachEntryItsEffect()
    {
        var payout = InvestorLedger.Effect(InvestorTxKinds.ProfitPayout, 1500m);
        // A profit payout moves 1500 from accrued to paid profits and out of the drawer, and does
        // not count as an expense.
        Assert.Equal((0m, 1500m, -1500m, -1500m, false), (payout.CapitalDelta, payout.PaidProfitsDelta, payout.AccruedProfitsDelta, payout.DrawerDelta, payout.CountsAsExpense));
        // An adjustment accepts a signed amount and changes capital only, with no drawer cash. A
        // zero deposit is refused.
        var adjust = InvestorLedger.Effect(InvestorTxKinds.Adjustment, -250m);
        Assert.Equal((-250m, 0m), (adjust.CapitalDelta, adjust.DrawerDelta));
        Assert.Contains(InvestorTxKinds.Deposit, InvestorLedger.ProfitNeutralTypes);
        Assert.True(InvestorLedger.IsInvestorEntry(InvestorTxKinds.Deposit));
        Assert.Throws<ArgumentOutOfRangeException>(() => InvestorLedger.Effect(InvestorTxKinds.Deposit, 0m));
        Assert.False(InvestorLedger.IsInvestorEntry(""));
    }

    [Fact]
    public void InvestorLedger_ValidatesWithdrawalsAndSuggestsProfit()
    {
        // A withdrawal above the current capital of 10000 is refused. Withdrawing exactly the full
        // capital is allowed.
        Assert.Equal("مينفعش تسحب أكتر من رأس المال الحالي (10000).", InvestorLedger.Validate(InvestorTxKinds.CapitalWithdraw, 12000m, 10000m));
        Assert.Null(InvestorLedger.Validate(InvestorTxKinds.CapitalWithdraw, 10000m, 10000m));
        Assert.Equal("المبلغ لازم يكون أكبر من صفر.", InvestorLedger.Validate(InvestorTxKinds.Deposit, 0m, 0m));

        // 10000 × 2.5 / 100 = 250.00. A missing or zero rate, or zero capital, gives null rather
        // than a zero suggestion.
        Assert.Equal(250.00m, InvestorLedger.SuggestProfit(10000m, 2.5m));
        Assert.Null(InvestorLedger.SuggestProfit(10000m, null));
        Assert.Null(InvestorLedger.SuggestProfit(10000m, 0m));
        Assert.Null(InvestorLedger.SuggestProfit(0m, 2.5m));
    }

    [Fact]
    public void FixedAssetLedger_GivesEachKindItsEffect()
    {
        Assert.Contains(FixedAssetTxKinds.PurchaseBank, FixedAssetTxKinds.All);
        var bank = FixedAssetLedger.Effect(FixedAssetTxKinds.PurchaseBank, 25000m);
        // A bank purchase of 25000 reduces the bank balance and is journaled as fully paid,
        // without touching the drawer or profit.
        Assert.Equal((0m, -25000m, 0m, 0m, 25000m), (bank.DrawerDelta, bank.BankDelta, bank.SupplierWalletDelta, bank.ProfitDelta, bank.JournalPaid));
        var credit = FixedAssetLedger.Effect(FixedAssetTxKinds.PurchaseCredit, 25000m);
        // A credit purchase moves the 25000 onto the supplier wallet and journals nothing as paid.
        Assert.Equal((0m, 0m, -25000m, 0m, 0m), (credit.DrawerDelta, credit.BankDelta, credit.SupplierWalletDelta, credit.ProfitDelta, credit.JournalPaid));
        Assert.Equal(-500m, FixedAssetLedger.DrawerDeltaOf(FixedAssetTxKinds.PurchaseCash, 500m));
        // Depreciation lowers profit by its amount without moving cash.
        Assert.Equal(-150m, FixedAssetLedger.ProfitDeltaOf(FixedAssetTxKinds.Depreciation, 150m));

        Assert.Equal("amount", Assert.ThrowsAny<ArgumentException>(() => FixedAssetLedger.Effect(FixedAssetTxKinds.PurchaseCash, 0m)).ParamName);
        // An unknown kind throws from Effect with ParamName kind, while DrawerDeltaOf quietly
        // returns 0.
        Assert.Equal("kind", Assert.ThrowsAny<ArgumentException>(() => FixedAssetLedger.Effect("x", 10m)).ParamName);
        Assert.Equal(0m, FixedAssetLedger.DrawerDeltaOf("x", -5m));
    }

    [Fact]
    public void FixedAssetLedger_DepreciatesTheBookValue()
    {
        // 15 percent of a 1000 book value is 150, leaving 850.
        var d = FixedAssetLedger.Depreciate(1000m, 15m);
        Assert.Equal((150m, 1000m, 850m), (d.Amount, d.BookValueBefore, d.BookValueAfter));
        // Ten percent of 0.01 would round to nothing, yet the expected amount is the whole 0.01.
        // The final cent is written off and the book value reaches exactly 0.00.
        var last = FixedAssetLedger.Depreciate(0.01m, 10m);
        Assert.Equal((0.01m, 0.00m), (last.Amount, last.BookValueAfter));
        // With no book value recorded, the fallback value passed in is returned.
        Assert.Equal(5000m, FixedAssetLedger.BookValueOf(null, 5000m));
        // A zero rate or zero book value is refused, with the ParamName naming the offending
        // argument.
        Assert.Equal("ratePercent", Assert.ThrowsAny<ArgumentException>(() => FixedAssetLedger.Depreciate(1000m, 0m)).ParamName);
        Assert.Equal("bookValue", Assert.ThrowsAny<ArgumentException>(() => FixedAssetLedger.Depreciate(0m, 10m)).ParamName);
    }

    [Fact]
    public void FixedAssetLedger_PicksThePurchaseKindFromThePaymentMethod()
    {
        // A padded payment method is trimmed and mapped to its purchase kind. An unsupported
        // method throws with ParamName method.
        Assert.Equal("شراء أصل ثابت آجل", FixedAssetLedger.PurchaseKindFor(" آجل "));
        Assert.True(FixedAssetLedger.IsLedgerManaged("نقدي", 0m, false));
        // An empty payment method is not ledger-managed.
        Assert.False(FixedAssetLedger.IsLedgerManaged("", 0m, false));
        Assert.Equal("method", Assert.ThrowsAny<ArgumentException>(() => FixedAssetLedger.PurchaseKindFor("card")).ParamName);
    }

    [Fact]
    public void ManufacturingMath_ClassifiesTheVariance()
    {
        // Four cases over the same first input of 1000 reach each variance state: a lower second
        // value, an extra third value, a higher second value, and an exact match.
        Assert.Equal(ManufacturingMath.VarianceStateFavorable, ManufacturingMath.ClassifyVariance(1000m, 900m, 0m));
        Assert.Equal(ManufacturingMath.VarianceStateUnfavorable, ManufacturingMath.ClassifyVariance(1000m, 1000m, 5m));
        Assert.Equal(ManufacturingMath.VarianceStateOverLoaded, ManufacturingMath.ClassifyVariance(1000m, 1100m, 0m));
        Assert.Equal(ManufacturingMath.VarianceStateMatched, ManufacturingMath.ClassifyVariance(1000m, 1000m, 0m));
    }

    [Fact]
    public void ManufacturingMath_CostsABatch()
    {
        var items = new[] { new ManufacturingMath.ConsumedItemSnapshot(10m, 2m, 5m), new ManufacturingMath.ConsumedItemSnapshot(10m, 12m, 5m) };
        // The two item snapshots plus 20 give a batch total of 60.
        Assert.Equal(60m, ManufacturingMath.CalculateBatchTotalCost(items, 20m));
        // The unit cost is 60 / 12 = 5. A zero quantity returns 0 instead of dividing by zero.
        Assert.Equal(5m, ManufacturingMath.ComputeBatchUnitCost(60m, 12m));
        Assert.Throws<ArgumentNullException>(() => ManufacturingMath.CalculateBatchTotalCost(null, 20m));
        Assert.Equal(0m, ManufacturingMath.ComputeBatchUnitCost(60m, 0m));
    }

    [Fact]
    public void ManufacturingMath_EstimatesBatchQuantityAndAverageCost()
    {
        // 10.5 / 2 gives 5 whole batches with 0.5 left over. A zero batch size yields no batches
        // and leaves all 10.5 as the remainder.
        Assert.Equal((5m, 0.5m), ManufacturingMath.EstimateBatchQty(10.5m, 2m));
        Assert.Equal((0m, 10.5m), ManufacturingMath.EstimateBatchQty(10.5m, 0m));
        // (10 × 4 + 30 × 8) / (10 + 30) = 280 / 40 = 7.
        Assert.Equal(7m, ManufacturingMath.ComputeWeightedAverageCost(10m, 4m, 30m, 8m));
        // With a negative first quantity the result here is the last cost, 8.
        Assert.Equal(8m, ManufacturingMath.ComputeWeightedAverageCost(-5m, 4m, 0m, 8m));
    }

    [Fact]
    public void MonthlyChart_GroupsClosesByMonth()
    {
        // Two March closes, one May close, a December 2024 close outside the year, and a null row.
        var rows = new[]
        {
            new MonthlyCloseRow { Id = 1, StartDate = D(2025, 3, 1), EndDate = D(2025, 3, 15), Sales = 1000m, Profit = 200m, EndRased = 5000m },
            new MonthlyCloseRow { Id = 2, StartDate = D(2025, 3, 16), EndDate = D(2025, 3, 31), Sales = 1000m, Profit = 100m, EndRased = 6000m },
            new MonthlyCloseRow { Id = 3, StartDate = D(2025, 5, 1), EndDate = D(2025, 5, 31), Sales = 500m, Profit = 50m, EndRased = 7000m },
            new MonthlyCloseRow { Id = 4, StartDate = D(2024, 12, 1), EndDate = D(2024, 12, 31), Sales = 900m },
            null,
        };
        var points = MonthlyChart.Build(rows, 2025);
        // The chart always has 12 points, one per month of the requested year, even when months
        // are empty.
        Assert.Equal(12, points.Count);
        var mar = points[2];
        // March sums to sales 2000 and profit 300 over two closings, and takes the 6000 ending
        // balance from the later close. As the largest month its bar ratio is 1.
        Assert.Equal((3, 2000m, 300m, 6000m, 2, 1d), (mar.Month, mar.Sales, mar.Profit, mar.EndRased, mar.Closings, mar.BarRatio));
        var may = points[4];
        // May's 500 against March's 2000 gives a bar ratio of 0.25.
        Assert.Equal((500m, 50m, 7000m, 1, 0.25d), (may.Sales, may.Profit, may.EndRased, may.Closings, may.BarRatio));
        Assert.All(points.Where(p => p.Month != 3 && p.Month != 5), p => Assert.Equal((0m, 0), (p.Sales, p.Closings)));
        Assert.True(MonthlyChart.HasAny(points));
        // Years run newest first and include the given current year even though no close falls in
        // 2026.
        Assert.Equal(new[] { 2026, 2025, 2024 }, MonthlyChart.Years(rows, 2026));

        // A null list still gives 12 empty points, and the year list holds only the given year.
        var empty = MonthlyChart.Build(null, 2025);
        Assert.Equal(12, empty.Count);
        Assert.False(MonthlyChart.HasAny(empty));
        Assert.Equal(new[] { 2025 }, MonthlyChart.Years(null, 2025));
    }

    [Fact]
    public void MonthStripLayout_SizesBarsWithAFloor()
    {
        // The height is the ratio times the available height, 0.5 × 200 = 100.
        Assert.Equal(100d, MonthStripLayout.BarHeight(0.5, 200));
        // A tiny ratio is raised to MinBar so a nonzero month stays visible.
        Assert.Equal(MonthStripLayout.MinBar, MonthStripLayout.BarHeight(0.01, 200));
        // Labels show from a width of 34 upward, and 33.9 hides them.
        Assert.True(MonthStripLayout.ShowLabels(34));
        Assert.False(MonthStripLayout.ShowLabels(33.9));
        // A NaN ratio falls back to ZeroBar instead of producing a NaN height.
        Assert.Equal(MonthStripLayout.ZeroBar, MonthStripLayout.BarHeight(double.NaN, 200));
        // With only 8 available, a tiny ratio gives the full 8, so the minimum never pushes a bar
        // past the strip height.
        Assert.Equal(8d, MonthStripLayout.BarHeight(0.01, 8));
    }
}
