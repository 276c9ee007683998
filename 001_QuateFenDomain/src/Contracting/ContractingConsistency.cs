/*
 * Cross-checks unit, contract, schedule-line and receipt rows against each other and returns a
 * list of issues where their amounts, flags and links disagree. Scan indexes each input by id and
 * reports links to missing rows. It then folds receipts into per-line settled totals and
 * per-contract pending lists, and runs line, contract and unit checks over those indexes. The
 * private helpers build each issue record and its Arabic message, formatting every number under
 * the invariant culture. The result is sorted by severity, contract id, unit id and code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QuateFen.Domain.Contracting
{
    // Consistency scan shared by the unit contracts and the project contracts. Both
    // modules have the same shapes, so one scan serves both. It never reads a table
    // itself: each caller loads its own rows and hands them in.
    //
    // Read-only: it charges nothing, posts nothing, writes nothing and deletes nothing.
    // It only reports where the stored numbers and flags disagree.
    public static class ContractingConsistency
    {
        // Differences below this are treated as rounding; every comparison here is money.
        public const decimal Tolerance = 0.005m;

        /// <summary>
        /// Integer codes compared with the Status, Direction and Kind fields of lines and receipts;
        /// LineOpen is read only by LineStatus when it writes message text.
        /// </summary>
        private const int LineOpen = 0;
        private const int LineSettled = 1;
        private const int LineCancelled = 2;
        private const int CollectionSettled = 0;
        private const int CollectionPending = 1;
        private const int DirectionCollection = 0;
        private const int FineLineKind = 6;

        /// <summary>
        /// A null input yields an empty list, and null rows inside the lists are skipped. The
        /// checks run independently, so one row can raise several issues.
        /// </summary>
        public static List<ContractingIssue> Scan(ContractingConsistencyInput input)
        {
            var issues = new List<ContractingIssue>();
            if (input == null) return issues;

            // On a duplicate id the first row is kept, and later rows with that id take no part in
            // any check; contracts and lines below follow the same rule.
            var unitsById = new Dictionary<int, CcUnit>();
            foreach (var u in input.Units)
            {
                if (u != null && !unitsById.ContainsKey(u.Id)) unitsById[u.Id] = u;
            }

            var contracts = new Dictionary<int, CcContract>();
            foreach (var c in input.Contracts)
            {
                if (c != null && !contracts.ContainsKey(c.Id)) contracts[c.Id] = c;
            }

            var lines = new Dictionary<int, CcLine>();
            foreach (var l in input.Lines)
            {
                if (l != null && !lines.ContainsKey(l.Id)) lines[l.Id] = l;
            }

            // A contract whose UnitId has no unit row is reported; Make still fills UnitId from
            // the contract, so the issue carries the dangling unit id.
            foreach (var c in contracts.Values)
            {
                if (!unitsById.ContainsKey(c.UnitId))
                {
                    issues.Add(Make(ContractingIssueSeverity.Error, "Orphan", null, c, null, null, null, null,
                        "عقد " + Name(c) + " بيشاور على وحدة مش موجودة (رقم " + Num(c.UnitId) + ")"));
                }
            }
            foreach (var l in lines.Values)
            {
                if (!contracts.ContainsKey(l.ContractId))
                {
                    // Built directly rather than through Make because there is no contract row to
                    // supply ContractNo, so only the raw ids are set.
                    issues.Add(new ContractingIssue
                    {
                        Severity = ContractingIssueSeverity.Error,
                        Code = "Orphan",
                        ContractId = l.ContractId,
                        LineId = l.Id,
                        Message = "سطر استحقاق رقم " + Num(l.Id) + " بيشاور على عقد مش موجود (رقم " + Num(l.ContractId) + ")"
                    });
                }
            }

            // Settled collection (Status=0, Direction=0) per line, gathered in one pass.
            // Pending receipts (Status=1) per contract, for the cancelled-contract check.
            var settledPerLine = new Dictionary<int, decimal>();
            var pendingByContract = new Dictionary<int, List<CcCollection>>();
            foreach (var col in input.Collections)
            {
                if (col == null) continue;
                CcContract contract;
                // A receipt on a missing contract is reported and skipped entirely: it adds to no
                // line's settled total and is never counted as pending.
                if (!contracts.TryGetValue(col.ContractId, out contract))
                {
                    issues.Add(new ContractingIssue
                    {
                        Severity = ContractingIssueSeverity.Error,
                        Code = "Orphan",
                        ContractId = col.ContractId,
                        CollectionId = col.Id,
                        Message = "إيصال رقم " + Num(col.Id) + " بيشاور على عقد مش موجود (رقم " + Num(col.ContractId) + ")"
                    });
                    continue;
                }

                if (col.InstallmentId != null)
                {
                    CcLine line;
                    // The named line must exist and belong to the receipt's own contract;
                    // otherwise the receipt is reported, and the continue also keeps it out of the
                    // pending list.
                    if (!lines.TryGetValue(col.InstallmentId.Value, out line) || line.ContractId != col.ContractId)
                    {
                        issues.Add(Make(ContractingIssueSeverity.Error, "Orphan", null, contract, null, col.Id, null, null,
                            "إيصال رقم " + Num(col.Id) + " على عقد " + Name(contract) + " بيشاور على سطر مش من نفس العقد (رقم " + Num(col.InstallmentId.Value) + ")"));
                        continue;
                    }
                    if (col.Status == CollectionSettled && col.Direction == DirectionCollection)
                    {
                        settledPerLine.TryGetValue(line.Id, out var acc);
                        settledPerLine[line.Id] = acc + col.Amount;
                    }
                }

                // Pending receipts are grouped per contract whether or not they name a line; only
                // the cancelled-contract check reads these lists.
                if (col.Status == CollectionPending)
                {
                    List<CcCollection> list;
                    if (!pendingByContract.TryGetValue(col.ContractId, out list))
                        pendingByContract[col.ContractId] = list = new List<CcCollection>();
                    list.Add(col);
                }
            }

            // One pass over the lines rather than three queries apiece.
            var linesByContract = lines.Values
                .Where(l => contracts.ContainsKey(l.ContractId))
                .GroupBy(l => l.ContractId)
                .ToDictionary(g => g.Key, g => g.ToList());

            // (b) A line's own flags against its own numbers.
            foreach (var l in lines.Values)
            {
                CcContract contract;
                // Lines on a missing contract were reported above, so they skip every line check.
                if (!contracts.TryGetValue(l.ContractId, out contract)) continue;
                // The unit may be missing; Make then takes the unit id from the contract.
                CcUnit unit;
                unitsById.TryGetValue(contract.UnitId, out unit);

                // A zero-amount line with zero paid counts as paid, and a line marked paid may fall
                // short by up to Tolerance.
                var shouldBePaid = l.PaidAmount + (l.IsPaid ? Tolerance : 0m) >= l.Amount;
                // A cancelled line is consistent only while unpaid; any other line needs IsPaid to
                // equal shouldBePaid and to agree with Status Settled. E.g. Amount 1000,
                // PaidAmount 999.996, IsPaid true, Status Settled: 999.996 + 0.005 ≥ 1000, so
                // nothing is raised. Amount 1000, PaidAmount 400, IsPaid false, Status Settled is
                // flagged, because the status says settled while the flag says unpaid.
                var rightSide = l.Status == LineCancelled
                    ? !l.IsPaid
                    : l.IsPaid == shouldBePaid && (l.Status == LineSettled) == l.IsPaid;
                if (!rightSide)
                {
                    issues.Add(Make(ContractingIssueSeverity.Error, "LinePaidFlagMismatch", unit, contract, l.Id, null, l.Amount, l.PaidAmount,
                        "سطر " + LineName(l) + " في عقد " + Name(contract) + ": علامة «مدفوع» (" + (l.IsPaid ? "مدفوع" : "مش مدفوع") + " · الحالة " + LineStatus(l.Status) + ") مش متسقة مع المدفوع " + Money(l.PaidAmount) + " من " + Money(l.Amount)));
                }
                // Checked apart from the flag test, so one line can raise both issues; e.g. Amount
                // 1000 with PaidAmount 1000.01 exceeds 1000.005 and is reported.
                if (l.PaidAmount > l.Amount + Tolerance)
                {
                    issues.Add(Make(ContractingIssueSeverity.Error, "LineOverpaid", unit, contract, l.Id, null, l.Amount, l.PaidAmount,
                        "سطر " + LineName(l) + " في عقد " + Name(contract) + ": المدفوع " + Money(l.PaidAmount) + " أكبر من مبلغ السطر " + Money(l.Amount)));
                }

                // Fine lines are left out of the receipt comparison.
                if (l.Kind != FineLineKind)
                {
                    // A line with no settled receipts reads as 0. Each side gets Tolerance, so
                    // gaps up to 0.005 either way pass; e.g. PaidAmount 1000 against 600 in
                    // receipts reports a 400 gap, with Expected 600 and Actual 1000.
                    settledPerLine.TryGetValue(l.Id, out var settled);
                    if (l.PaidAmount > settled + Tolerance)
                    {
                        issues.Add(Make(ContractingIssueSeverity.Error, "LinePaidWithoutReceipt", unit, contract, l.Id, null, settled, l.PaidAmount,
                            "سطر " + LineName(l) + " في عقد " + Name(contract) + ": متسجّل مدفوع " + Money(l.PaidAmount) + " والمتحصّل فعلاً بإيصالات " + Money(settled) + " — فرق " + Money(l.PaidAmount - settled) + " بلا إيصال"));
                    }
                    else if (settled > l.PaidAmount + Tolerance)
                    {
                        // More collected than marked, e.g. a cheque that cleared after the
                        // line closed. A warning, not an error.
                        issues.Add(Make(ContractingIssueSeverity.Warning, "LineOverCollected", unit, contract, l.Id, null, l.PaidAmount, settled,
                            "سطر " + LineName(l) + " في عقد " + Name(contract) + ": الإيصالات المتحصّلة " + Money(settled) + " أكبر من المدفوع المتسجّل " + Money(l.PaidAmount) + " — راجع الإيصالات (ممكن شيك اتحصّل بعد ما السطر اتقفل)"));
                    }
                }
            }

            // (c) Contract-level checks: schedule vs price and profit (sale only), completion.
            foreach (var c in contracts.Values)
            {
                CcUnit unit;
                unitsById.TryGetValue(c.UnitId, out unit);
                List<CcLine> cls;
                // A contract with no lines gets an empty list, so its schedule sums to 0 and the
                // completion checks below find no lines.
                if (!linesByContract.TryGetValue(c.Id, out cls)) cls = new List<CcLine>();

                var isSale = c.Kind == UnitContractKind.Sale;
                // Sales in any other status, such as Cancelled or Converted, skip the price and
                // profit checks.
                var liveContract = c.Status == UnitContractStatus.Active || c.Status == UnitContractStatus.Completed;

                // A live sale's schedule must add up to its price, and its recognised
                // profit must equal that price.
                if (isSale && liveContract)
                {
                    // Only lines whose kind ContractLineKind.IsPartOfSalePrice admits are summed;
                    // e.g. a price of 500000 against a schedule of 499999.99 is flagged, since the
                    // 0.01 gap exceeds Tolerance.
                    var schedule = cls.Where(l => ContractLineKind.IsPartOfSalePrice(l.Kind)).Sum(l => l.Amount);
                    if (Math.Abs(schedule - c.TotalPrice) > Tolerance)
                    {
                        issues.Add(Make(ContractingIssueSeverity.Error, "SaleScheduleMismatch", unit, c, null, null, c.TotalPrice, schedule,
                            "عقد بيع " + Name(c) + ": ثمن العقد " + Money(c.TotalPrice) + " ومجموع جدول الاستحقاق " + Money(schedule)));
                    }
                    // Profit is compared with TotalPrice, not with the schedule, so a contract can
                    // fail either check on its own.
                    if (Math.Abs(c.RecognizedProfit - c.TotalPrice) > Tolerance)
                    {
                        issues.Add(Make(ContractingIssueSeverity.Error, "ProfitMismatch", unit, c, null, null, c.TotalPrice, c.RecognizedProfit,
                            "عقد بيع " + Name(c) + ": الربح المتسجّل " + Money(c.RecognizedProfit) + " والمفروض = الثمن " + Money(c.TotalPrice)));
                    }
                }
                // A reservation or rent carries no profit on the contract date: a rent's
                // is posted later, a reservation has none.
                else if (!isSale && Math.Abs(c.RecognizedProfit) > Tolerance)
                {
                    // This branch covers non-sale contracts in every status, cancelled ones
                    // included, and reports Expected 0 against the stored profit.
                    issues.Add(Make(ContractingIssueSeverity.Error, "ProfitMismatch", unit, c, null, null, 0m, c.RecognizedProfit,
                        (c.Kind == UnitContractKind.Rent ? "عقد إيجار " : "حجز ") + Name(c) + ": عليه ربح متسجّل يوم العقد " + Money(c.RecognizedProfit) + " والمفروض صفر (ربح الإيجار بيتسجّل بالترحيل · الحجز مالوش ربح)"));
                }

                // Completed but with a line still standing open.
                if (isSale && c.Status == UnitContractStatus.Completed)
                {
                    // Open means neither flagged paid nor cancelled. The issue points at the first
                    // such line, and its Actual is the total still owed; e.g. a 1000 line with 400
                    // paid and a 500 line with 0 paid give 1100.
                    var open = cls.Where(l => !l.IsPaid && l.Status != LineCancelled).ToList();
                    if (open.Count > 0)
                    {
                        issues.Add(Make(ContractingIssueSeverity.Error, "CompletedWithOpenLine", unit, c, open[0].Id, null, 0m, open.Sum(l => l.Amount - l.PaidAmount),
                            "عقد بيع " + Name(c) + " متعلّم «مكتمل» وعليه " + Num(open.Count) + " سطر مش مدفوع (الباقي " + Money(open.Sum(l => l.Amount - l.PaidAmount)) + ")"));
                    }
                }
                // Still active but every line already settled or cancelled.
                else if (isSale && c.Status == UnitContractStatus.Active && cls.Count > 0)
                {
                    // The Count > 0 guard above matters because All is true on an empty list,
                    // which would flag every active sale that has no lines.
                    if (cls.All(l => l.IsPaid || l.Status == LineCancelled))
                    {
                        issues.Add(Make(ContractingIssueSeverity.Warning, "ActiveSaleFullyPaid", unit, c, null, null, null, null,
                            "عقد بيع " + Name(c) + " كل سطوره مدفوعة وهو لسه «ساري» (المفروض يتقلب «مكتمل»)"));
                    }
                }

                // (d) A cancelled contract still holding receipts under collection.
                if (c.Status == UnitContractStatus.Cancelled)
                {
                    List<CcCollection> pend;
                    // Only Pending receipts count here; the issue names the first one and carries
                    // their summed amount as Actual.
                    if (pendingByContract.TryGetValue(c.Id, out pend) && pend.Count > 0)
                    {
                        issues.Add(Make(ContractingIssueSeverity.Error, "PendingChequeOnClosedContract", unit, c, null, pend[0].Id, 0m, pend.Sum(x => x.Amount),
                            "عقد " + Name(c) + " ملغي وعليه " + Num(pend.Count) + " إيصال شيك لسه «تحت التحصيل» (" + Money(pend.Sum(x => x.Amount)) + ") — الفسخ المفروض يلغيهم"));
                    }
                }
            }

            // (e)/(f) Unit rollup. The unit row carries its own status and active-contract
            // pointer; both are checked against the contracts.
            var activeByUnit = contracts.Values
                .Where(c => c.Status == UnitContractStatus.Active)
                .GroupBy(c => c.UnitId)
                .ToDictionary(g => g.Key, g => g.OrderBy(x => x.Id).ToList());

            // A unit with more than one Active contract is reported once, against the
            // second-lowest contract id, with Expected 1 and Actual the count; without a unit row,
            // UnitName shows the raw unit id.
            foreach (var pair in activeByUnit)
            {
                if (pair.Value.Count > 1)
                {
                    CcUnit unit;
                    unitsById.TryGetValue(pair.Key, out unit);
                    issues.Add(Make(ContractingIssueSeverity.Error, "UnitTwoActiveContracts", unit, pair.Value[1], null, null, 1m, pair.Value.Count,
                        "الوحدة " + UnitName(unit, pair.Key) + " عليها " + Num(pair.Value.Count) + " عقود سارية في نفس الوقت (" + string.Join("، ", pair.Value.Select(Name)) + ")"));
                }
            }

            foreach (var u in unitsById.Values)
            {
                // Closed units skip the pointer check, the status check and the per-contract check
                // below.
                if (u.Status == UnitStatus.Closed) continue;

                // Only the first matching branch reports, so a pointer to another unit's contract,
                // for example, is never also checked for its kind or for deletion.
                if (u.ActiveContractId != null)
                {
                    CcContract active;
                    if (!contracts.TryGetValue(u.ActiveContractId.Value, out active))
                    {
                        issues.Add(UnitIssue(u, null, "الوحدة " + UnitName(u, u.Id) + " بتشاور على عقد ساري مش موجود (رقم " + Num(u.ActiveContractId.Value) + ")"));
                    }
                    else if (active.UnitId != u.Id)
                    {
                        issues.Add(UnitIssue(u, active, "الوحدة " + UnitName(u, u.Id) + " بتشاور على عقد " + Name(active) + " وهو عقد وحدة تانية"));
                    }
                    else if (active.Status != UnitContractStatus.Active && active.Status != UnitContractStatus.Completed)
                    {
                        // The pointer leads to this unit's own contract, but one in neither Active
                        // nor Completed status.
                        issues.Add(UnitIssue(u, active, "الوحدة " + UnitName(u, u.Id) + " (" + UnitStatusText(u.Status) + ") بتشاور على عقد " + Name(active) + " حالته " + ContractStatusText(active.Status)));
                    }
                    else if (u.Status == UnitStatus.Available)
                    {
                        issues.Add(UnitIssue(u, active, "الوحدة " + UnitName(u, u.Id) + " «متاحة» وبتشاور على عقد " + Name(active)));
                    }
                    else
                    {
                        // Reached only for the unit's own Active or Completed contract on a unit
                        // that is not Available. E.g. a Rented unit pointing at a Sale gives false
                        // and is reported; a status the mapping does not cover gives null and
                        // moves on to the deletion test.
                        var kindNeed = ExpectedUnitStatusFor(active.Kind, u.Status);
                        if (kindNeed == false)
                        {
                            issues.Add(UnitIssue(u, active, "الوحدة " + UnitName(u, u.Id) + " حالتها «" + UnitStatusText(u.Status) + "» وعقدها " + Name(active) + " نوعه " + KindText(active.Kind)));
                        }
                        else if (u.Deleted && active.Status == UnitContractStatus.Active)
                        {
                            // A live contract parked on a soft-deleted unit. Warned about,
                            // not repaired: what to do with it belongs to the operator.
                            issues.Add(Make(ContractingIssueSeverity.Warning, "ActiveOnDeletedUnit", u, active, null, null, null, null,
                                "الوحدة " + UnitName(u, u.Id) + " محذوفة وعليها عقد ساري " + Name(active)));
                        }
                    }
                }
                else if (u.Status != UnitStatus.Available)
                {
                    // A unit that is not Available and has no pointer is reported; an Available
                    // unit with no pointer is the free state and passes.
                    issues.Add(UnitIssue(u, null, "الوحدة " + UnitName(u, u.Id) + " حالتها «" + UnitStatusText(u.Status) + "» ومفيش عقد ساري متسجّل عليها"));
                }

                List<CcContract> actives;
                // Each Active contract on this unit other than the one the pointer names is
                // reported, so a unit with two active contracts gets at least one issue here
                // besides the count issue above.
                if (activeByUnit.TryGetValue(u.Id, out actives))
                {
                    foreach (var c in actives)
                    {
                        if (u.ActiveContractId != c.Id)
                        {
                            issues.Add(UnitIssue(u, c, "عقد " + Name(c) + " «ساري» والوحدة " + UnitName(u, u.Id) + " مش مسجّلاه كعقدها الساري"));
                        }
                    }
                }
            }

            // Sorted by the Severity enum's order, then by contract id and unit id with missing
            // ids placed last, then by code compared ordinally.
            return issues
                .OrderBy(x => x.Severity)
                .ThenBy(x => x.ContractId ?? int.MaxValue)
                .ThenBy(x => x.UnitId ?? int.MaxValue)
                .ThenBy(x => x.Code, StringComparer.Ordinal)
                .ToList();
        }

        // Whether the unit status fits the active contract's kind. Null means the status
        // says nothing about the kind, and the caller skips the check.
        private static bool? ExpectedUnitStatusFor(int kind, int unitStatus)
        {
            // Reserved needs a Reservation, Rented a Rent, and Contracted or Delivered a Sale;
            // Scan filters out Available and Closed before calling, and any other code returns
            // null.
            if (unitStatus == UnitStatus.Reserved) return kind == UnitContractKind.Reservation;
            if (unitStatus == UnitStatus.Rented) return kind == UnitContractKind.Rent;
            if (unitStatus == UnitStatus.Contracted || unitStatus == UnitStatus.Delivered) return kind == UnitContractKind.Sale;
            return null;
        }

        /// <summary>
        /// Every unit-state issue uses the code UnitStateMismatch; on a soft-deleted unit it drops
        /// to Warning and the message gets a suffix.
        /// </summary>
        private static ContractingIssue UnitIssue(CcUnit u, CcContract c, string msg)
        {
            return Make(u != null && u.Deleted ? ContractingIssueSeverity.Warning : ContractingIssueSeverity.Error,
                "UnitStateMismatch", u, c, null, null, null, null,
                u != null && u.Deleted ? msg + " (الوحدة محذوفة)" : msg);
        }

        /// <summary>
        /// UnitId comes from the unit row when given, else from the contract's UnitId, so contract
        /// issues keep a unit id when the unit row is missing; UnitCode stays null without a unit
        /// row.
        /// </summary>
        private static ContractingIssue Make(ContractingIssueSeverity sev, string code, CcUnit u, CcContract c, int? lineId, int? collectionId, decimal? expected, decimal? actual, string msg)
        {
            return new ContractingIssue
            {
                Severity = sev,
                Code = code,
                UnitId = u != null ? u.Id : (c != null ? (int?)c.UnitId : null),
                UnitCode = u != null ? u.Code : null,
                ContractId = c != null ? (int?)c.Id : null,
                ContractNo = c != null ? c.ContractNo : null,
                LineId = lineId,
                CollectionId = collectionId,
                Expected = expected,
                Actual = actual,
                Message = msg
            };
        }

        private static string Num(int v) { return v.ToString(CultureInfo.InvariantCulture); }
        /// <summary>
        /// Num drops trailing zeros (3.50 gives 3.5, 2.00 gives 2), while Money always shows two
        /// decimals with comma grouping, e.g. 1234.5 gives 1,234.50.
        /// </summary>
        private static string Num(decimal v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }
        private static string Money(decimal v) { return v.ToString("N2", CultureInfo.InvariantCulture); }

        // The contract's own number when it has one, else the row id - shared by every
        // message, so the text names the same identifier the lists show.
        private static string Name(CcContract c) { return string.IsNullOrWhiteSpace(c.ContractNo) ? "#" + Num(c.Id) : "«" + c.ContractNo + "» (#" + Num(c.Id) + ")"; }

        /// <summary>
        /// Falls back to the id passed in when the unit row is missing or its code is blank, which
        /// is why callers pass the id separately.
        /// </summary>
        private static string UnitName(CcUnit u, int id) { return u != null && !string.IsNullOrWhiteSpace(u.Code) ? "«" + u.Code + "»" : "#" + Num(id); }

        /// <summary>
        /// The kind text comes from ContractLineKind.Label, followed by the line's row id.
        /// </summary>
        private static string LineName(CcLine l) { return ContractLineKind.Label(l.Kind) + " (#" + Num(l.Id) + ")"; }

        /// <summary>
        /// Unknown codes fall back to the number itself, as in the other text helpers below.
        /// </summary>
        private static string LineStatus(int s)
        {
            switch (s)
            {
                case LineCancelled: return "ملغي";
                case LineSettled: return "مدفوع";
                case LineOpen: return "مفتوح";
            }
            return Num(s);
        }

        private static string KindText(int k)
        {
            switch (k)
            {
                case UnitContractKind.Rent: return "إيجار";
                case UnitContractKind.Sale: return "بيع";
            }
            // Reservation is tested after the switch and gives the same result a third case would.
            return k == UnitContractKind.Reservation ? "حجز" : Num(k);
        }

        private static string ContractStatusText(int s)
        {
            switch (s)
            {
                case UnitContractStatus.Active: return "ساري";
                case UnitContractStatus.Completed: return "مكتمل";
                case UnitContractStatus.Cancelled: return "ملغي";
                case UnitContractStatus.Converted: return "محوَّل";
            }
            return Num(s);
        }

        private static string UnitStatusText(int s)
        {
            switch (s)
            {
                case UnitStatus.Available: return "متاحة";
                case UnitStatus.Reserved: return "محجوزة";
                case UnitStatus.Contracted: return "متعاقد عليها";
                case UnitStatus.Delivered: return "اتسلّمت";
                case UnitStatus.Rented: return "مؤجّرة";
                case UnitStatus.Closed: return "مقفولة";
            }
            return Num(s);
        }
    }
}
