using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Journal
{
    /// <summary>One drawer-relevant JOURNAL row.</summary>
    public sealed class DbcJournalRow
    {
        public int     Id;
        public string  TypeSand;
        public int?    BillId;
        public decimal Amount;
        public decimal Paid;
        public decimal Profit;
    }

    /// <summary>A sales invoice as posted — the figures its totals are recomputed from.</summary>
    public sealed class DbcBill
    {
        public int     BillId;
        public decimal ItemsTotal;
        public decimal ItemsCost;
        public decimal ExtraPct;
        public decimal DiscountPct;
        public decimal FirstPaid;
        public decimal Vat;
        public decimal ShippingFee;
        public bool    IsInstallment;
    }

    /// <summary>A shipping-company wallet: stored balance vs its movements.</summary>
    public sealed class DbcShippingCompany
    {
        public int     Id;
        public string  Name;
        public decimal CurrentWallet;
        public decimal MovementsTotal;
    }

    /// <summary>A shift drawer: the journal-derived movement vs what the drawer
    /// log recorded for it.</summary>
    public sealed class DbcShiftDrawer
    {
        public int     ShiftId;
        public decimal CalculatedMovement;
        public decimal LoggedMovement;
        /// <summary>False when the shift's log is known to be incomplete — a
        /// difference is then a warning, not money lost.</summary>
        public bool    LogReliable;
    }

    /// <summary>Everything the scan needs, already loaded (no database access inside the scan).</summary>
    public sealed class DbcInput
    {
        public List<DbcJournalRow>            Journal            = new List<DbcJournalRow>();
        public Dictionary<int, DbcBill>       Bills              = new Dictionary<int, DbcBill>();
        public Dictionary<int, decimal>       ReturnItemsCost    = new Dictionary<int, decimal>();
        public List<DbcShippingCompany>       ShippingCompanies  = new List<DbcShippingCompany>();
        public DbcShiftDrawer                 CurrentShift;   // null if no live shift row
        /// <summary>
        /// عدد حسابات العملاء/الموردين اللي رصيدها مش ماشي مع قيودها. بيتحسب برّه
        /// الفحص، والعداد ده بيتضاف كخطأ واحد.
        /// </summary>
        public int PartyWalletErrors;
        /// <summary>
        /// عدد أخطاء أرصدة المقاولات. بيتحسب برّه الفحص، والعداد ده بيتضاف كخطأ واحد.
        /// </summary>
        public int ContractingErrors;
    }

    /// <summary>One finding: which check, which reference, what differs.</summary>
    public sealed class DbcIssue
    {
        /// <summary>Stable key: UNKNOWN_TYPE, SHARED_BILL_LINK, SALES_AMOUNT, SALES_PROFIT, RETURN_COST, SHIPPING_WALLET, SALES_BILL_MISSING, DRAWER, PARTY_WALLETS, CONTRACTING.</summary>
        public string  Code;
        public DbcSeverity Severity;
        public string  Title;
        public int?    RefId;       // journal Id / shipping company id / shift id
        public decimal Expected;
        public decimal Actual;
    }

    public sealed class DbcSummary
    {
        public int  Errors;
        public int  Warnings;
        public bool IsClean => Errors == 0 && Warnings == 0;
    }

    /// <summary>
    /// The cross-check between the JOURNAL, what each posted invoice says must
    /// have been charged, the shipping-company wallets and what the drawer log
    /// recorded for the current shift.
    /// Read-only; the caller loads the inputs.
    /// </summary>
    public static class DayBookConsistency
    {
        /// <summary>Rounding slack between a journal figure and its recomputation.
        /// 2 decimals of the money unit — anything smaller can only be float noise.</summary>
        public const decimal AmountTolerance = 0.01m;   // money, 2-decimal noise
        /// <summary>Profit drift band for the profit recomputation: the rounded
        /// discount may move the recomputed profit by up to one money unit.</summary>
        public const decimal ProfitTolerance = 1.00m;    // rounding band

        /// <summary>
        /// Recompute every check against the loaded inputs. Pure function.
        /// </summary>
        public static List<DbcIssue> Scan(DbcInput input)
        {
            var issues = new List<DbcIssue>();
            if (input == null) return issues;

            var journal = input.Journal ?? new List<DbcJournalRow>();
            var bills   = input.Bills   ?? new Dictionary<int, DbcBill>();

            // 1) Journal hygiene: a row with a type nothing knows is exactly what a
            //    feature that forgets to register its journal type leaves behind.
            foreach (var r in journal.Where(r => !JournalTypeRegistry.IsKnown(r.TypeSand)))
                issues.Add(new DbcIssue {
                    Code = "UNKNOWN_TYPE", Severity = DbcSeverity.Error, RefId = r.Id, Actual = r.Amount,
                    Title = "نوع قيد غير مسجّل: «" + r.TypeSand + "» (أي ميزة جديدة لازم تسجّل نوع قيودها وأثرها)"});

            // 2) Sales rows vs the invoice they point at.
            var salesRows = journal.Where(r => r.TypeSand == "فاتورة مبيعات").ToList();
            // This counts how many sales rows point at each bill; it is built before the loop so
            // each row can tell whether its bill is shared.
            var hdrOf = salesRows.Where(r => r.BillId.HasValue)
                                 .GroupBy(r => r.BillId.Value)
                                 .ToDictionary(g => g.Key, g => g.Count());
            foreach (var r in salesRows)
            {
                if (!r.BillId.HasValue) continue;          // no invoice to compare against
                // The indexer cannot miss, because every row reaching here has a BillId and was
                // therefore counted in hdrOf.
                int headers = hdrOf[r.BillId.Value];
                if (headers > 1)
                {
                    issues.Add(new DbcIssue {
                        Code = "SHARED_BILL_LINK", Severity = DbcSeverity.Warning, RefId = r.Id, Actual = headers,
                        Title = "قيد مبيعات مربوط بفاتورة " + r.BillId.Value + " مشتركة مع " + (headers - 1) + " قيد تاني (ربط قديم — مش بيتعاد حسابه)"});
                    // With two or more headers on one bill, the bill's total cannot be attributed
                    // to any single row, so no amount or profit check is made.
                    continue;                               // a shared link is not recomputed
                }
                if (!bills.TryGetValue(r.BillId.Value, out var bill))
                {
                    issues.Add(new DbcIssue {
                        Code = "SALES_BILL_MISSING", Severity = DbcSeverity.Warning, RefId = r.Id,
                        Title = "قيد مبيعات بيشاور على فاتورة " + r.BillId.Value + " مش موجودة"});
                    continue;
                }
                // Example: items 1000, extra 10%, discount 0, not an installment, no VAT or
                // shipping gives 1100. Installment with firstPaid 200: (800 × 1.1) + 200 = 1080.
                var expectedAmount = BillMath.Total(bill.ItemsTotal, bill.ExtraPct, bill.DiscountPct,
                                           bill.IsInstallment, bill.FirstPaid, bill.Vat, bill.ShippingFee);
                if (Math.Abs(expectedAmount - r.Amount) > AmountTolerance)
                    issues.Add(new DbcIssue {
                        Code = "SALES_AMOUNT", Severity = DbcSeverity.Error, RefId = r.Id,
                        Expected = Math.Round(expectedAmount, 2), Actual = r.Amount,
                        Title = "إجمالي قيد المبيعات مش مطابق لفاتورته " + r.BillId.Value});
                // Example: items 1000, cost 700, discount 5% gives 1000 − 700 − 50 = 250. The
                // wider ProfitTolerance absorbs the Math.Round in Profit.
                var expectedProfit = BillMath.Profit(bill.ItemsTotal, bill.ItemsCost, bill.DiscountPct);
                if (Math.Abs(expectedProfit - r.Profit) > ProfitTolerance)
                    issues.Add(new DbcIssue {
                        Code = "SALES_PROFIT", Severity = DbcSeverity.Error, RefId = r.Id,
                        Expected = Math.Round(expectedProfit, 2), Actual = r.Profit,
                        Title = "ربح قيد المبيعات مش مطابق لفاتورته " + r.BillId.Value});
            }

            // 3) Return rows vs their lines' costs — a line whose cost was saved as 0
            //    silently overstates the return's profit.
            var returnsCost = input.ReturnItemsCost ?? new Dictionary<int, decimal>();
            foreach (var r in journal.Where(r => r.TypeSand == "مرتجع مبيعات" && r.BillId.HasValue))
            {
                // Return rows with no loaded item cost are skipped, not reported.
                if (!returnsCost.TryGetValue(r.BillId.Value, out var itemsCost)) continue;
                // Example: a return of 500 with profit 150 implies a cost of 350. A line saved at
                // cost 0 makes the loaded itemsCost lower, and that difference is flagged.
                var journalCost = r.Amount - r.Profit;   // the cost the journal row implies
                if (Math.Abs(itemsCost - journalCost) > AmountTolerance)
                    issues.Add(new DbcIssue {
                        Code = "RETURN_COST", Severity = DbcSeverity.Warning, RefId = r.Id,
                        Expected = journalCost, Actual = itemsCost,
                        Title = "تكلفة بنود مرتجع " + r.BillId.Value + " مختلفة عن تكلفة قيده (بند بتكلفة صفر مثلاً)"});
            }

            // 4) Shipping company wallets vs all their movements.
            foreach (var s in input.ShippingCompanies ?? new List<DbcShippingCompany>())
                if (Math.Abs(s.CurrentWallet - s.MovementsTotal) > AmountTolerance)
                    issues.Add(new DbcIssue {
                        Code = "SHIPPING_WALLET", Severity = DbcSeverity.Error, RefId = s.Id,
                        Expected = s.MovementsTotal, Actual = s.CurrentWallet,
                        Title = "رصيد شركة الشحن «" + s.Name + "» مش مساوي مجموع حركاتها"});

            // 5) Drawer: the shift's journal-derived movement vs what the drawer log
            //    recorded for it. A reliable log that disagrees is an error; a log
            //    known to be incomplete only gets a warning.
            var shift = input.CurrentShift;
            if (shift != null)
            {
                // Only the absolute gap matters; a drawer short or over by more than 0.01 is
                // reported the same way.
                var diff = Math.Abs(shift.CalculatedMovement - shift.LoggedMovement);
                if (diff > AmountTolerance)
                    issues.Add(new DbcIssue {
                        Code     = "DRAWER",
                        Severity = shift.LogReliable ? DbcSeverity.Error : DbcSeverity.Warning,
                        RefId = shift.ShiftId, Expected = shift.CalculatedMovement, Actual = shift.LoggedMovement,
                        Title = shift.LogReliable
                            ? "حركة الدرج في الشيفت الحالي مش مطابقة لسجل الدرج"
                            : "سجل الدرج للشيفت ده ناقص (شيفت قبل ما كل العمليات تسجّل في الدرج — مش خطأ فلوس)"});
            }

            // 6) Party wallets vs their journal rows: counted by the caller, folded
            //    in as one finding; the detailed report stays its own.
            if (input.PartyWalletErrors > 0)
                issues.Add(new DbcIssue { Code = "PARTY_WALLETS", Severity = DbcSeverity.Error,
                    Actual = input.PartyWalletErrors,
                    Title = "أرصدة عملاء/موردين مش مطابقة لقيودهم (تفاصيلها في «فحص اتساق الحسابات»)" });
            // 7) Contracting balances: counted by the caller, folded in as one finding
            //    so the day book cannot show as clean while they disagree.
            if (input.ContractingErrors > 0)
                issues.Add(new DbcIssue { Code = "CONTRACTING", Severity = DbcSeverity.Error,
                    Actual = input.ContractingErrors,
                    Title = "أخطاء في المقاولات (تفاصيلها في «فحص اتساق المقاولات»)" });

            return issues;
        }

        public static DbcSummary Summarize(IEnumerable<DbcIssue> issues)
        {
            // The issues are materialized once so both counts enumerate the same items and a lazy
            // source runs a single time.
            var head = (issues ?? Enumerable.Empty<DbcIssue>()).ToList();
            return new DbcSummary { Errors   = head.Count(i => i.Severity == DbcSeverity.Error),
                                    Warnings = head.Count(i => i.Severity == DbcSeverity.Warning) };
        }
    }

    // ------------------------------------------------------------------
    // The in-app day book. One pure fold: raw rows of the day + two
    // independently computed adjustments -> every section figure.
    // ------------------------------------------------------------------
    public sealed class DayBookRow
    {
        public string  TypeSand;
        public decimal Amount;
        public decimal Paid;
        public decimal Profit;
        public decimal TotalVat;
        public decimal? ItemsCost;            // null on old rows: derived from the other columns
        public decimal ShippingFee;
        public decimal InstallmentMarkup;
    }

    public sealed class DayBookResult
    {
        public decimal SalesAmount;
        public decimal SalesProfit;
        public decimal ReturnsAmount;
        public decimal ReturnsProfit;
        public decimal CostOfSales;
        public decimal CostOfReturns;
        public decimal NetCogs;                // cost of sold goods = CostOfSales - CostOfReturns
        public decimal ShippingFeesCollected;
        public decimal Vat;
        public decimal InstallmentMarkup;
        public decimal ItemsProfit;            // SalesProfit - ReturnsProfit
        public decimal ContractingProfit;
        public decimal ShippingProfit;
        public decimal Expenses;
        public decimal Depreciation;
        public decimal ScrapLoss;
        public decimal NetProfit;
    }

    public static class DayBookFigures
    {
        public const string SalesType       = "فاتورة مبيعات";
        public const string SalesReturnType = "مرتجع مبيعات";
        public const string ExpenseType     = "سند مصروفات";
        public const string ScrapType       = "إعدام مخزون";

        /// <summary>
        /// The date window: from the start of the earlier day to the last tick of
        /// the later day.
        /// </summary>
        public static (DateTime From, DateTime To) Window(DateTime from, DateTime to)
        {
            var a = from.Date;
            var b = to.Date;
            // Arguments given in either order produce the same window.
            if (b < a) { var t = a; a = b; b = t; }
            // Example: from 5th 14:00 to 3rd 09:00 gives the 3rd 00:00:00 to the 5th
            // 23:59:59.9999999, covering the whole of both end days.
            return (a, b.AddDays(1).AddTicks(-1));
        }

        /// <summary>
        /// Cost of sold goods for one sales header: the stored items cost wins; an
        /// old header without it falls back to the algebraic reverse.
        /// </summary>
        public static decimal CostOfSalesRow(DayBookRow r)
        {
            if (r is null) return 0m;
            if (r.ItemsCost.HasValue) return r.ItemsCost.Value;
            // Example: amount 1150, profit 200, shipping 30, VAT 20, markup 50 gives a cost of
            // 850.
            return r.Amount - r.Profit - r.ShippingFee - r.TotalVat - r.InstallmentMarkup;
        }

        /// <summary>
        /// Fold the raw rows into every section figure.
        /// </summary>
        /// <remarks>
        /// <para>The shipping profit and the depreciation are passed in already
        /// computed, so this method is pure. ContractingProfit sums the profit of
        /// the contracting kinds that carry one.</para>
        /// </remarks>
        public static DayBookResult Compute(IEnumerable<DayBookRow> rows,
            decimal shippingProfit, decimal depreciation)
        {
            var list     = (rows ?? Enumerable.Empty<DayBookRow>()).Where(r => r != null).ToList();
            var profitKinds = new System.Collections.Generic.HashSet<string>(QuateFen.Domain.Contracting.ContractingTxKinds.ProfitSources);
            // This mirrors the RETURN_COST check: a return's cost is taken as Amount − Profit, not
            // from stored line costs.
            var returnRows = list.Where(d => d.TypeSand == SalesReturnType).ToList();
            var r = new DayBookResult
            {
                SalesAmount            = list.Where(d => d.TypeSand == SalesType).Sum(d => d.Amount),
                SalesProfit            = list.Where(d => d.TypeSand == SalesType).Sum(d => d.Profit),
                ReturnsAmount          = returnRows.Sum(d => d.Amount),
                ReturnsProfit          = returnRows.Sum(d => d.Profit),
                CostOfSales            = list.Where(d => d.TypeSand == SalesType).Sum(CostOfSalesRow),
                CostOfReturns          = returnRows.Sum(d => d.Amount - d.Profit),
                ShippingFeesCollected  = list.Where(d => d.TypeSand == SalesType).Sum(d => d.ShippingFee),
                Vat                    = list.Where(d => d.TypeSand == SalesType).Sum(d => d.TotalVat),
                InstallmentMarkup      = list.Where(d => d.TypeSand == SalesType).Sum(d => d.InstallmentMarkup),
                ContractingProfit      = list.Where(d => d.TypeSand != null && profitKinds.Contains(d.TypeSand)).Sum(d => d.Profit),
                Expenses               = list.Where(d => d.TypeSand == ExpenseType).Sum(d => d.Amount),
                ScrapLoss              = list.Where(d => d.TypeSand == ScrapType).Sum(d => d.Amount),
                ShippingProfit         = shippingProfit,
                Depreciation           = depreciation,
            };
            // A returned line's cost is taken back out of sold-goods cost.
            r.NetCogs = r.CostOfSales - r.CostOfReturns;
            r.ItemsProfit = r.SalesProfit - r.ReturnsProfit;
            r.NetProfit = r.ItemsProfit + r.ContractingProfit + r.ShippingProfit
                        - r.Expenses - r.Depreciation - r.ScrapLoss;
            return r;
        }
    }
}
