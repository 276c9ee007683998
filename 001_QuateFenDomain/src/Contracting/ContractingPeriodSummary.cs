/*
 * Totals contracting journal rows for a period. Rows whose TypeSand is not a known contracting
 * kind are skipped, and each remaining row adds its Amount or Profit to whichever totals its
 * trimmed kind belongs to.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// صف قيد لحساب ملخص المقاولات في الفترة.
    /// </summary>
    public sealed class ContractingJournalRow
    {
        public string TypeSand;
        public decimal Amount;
        public decimal Profit;
    }

    public sealed class ContractingPeriodTotals
    {
        public decimal SalesAmount;
        public decimal CollectedAmount;
        public decimal RefundedAmount;
        public decimal Profit;
        public bool HasContractingRows;
    }

    public static class ContractingPeriodSummary
    {
        public static ContractingPeriodTotals Summarize(IEnumerable<ContractingJournalRow> rows)
        {
            ContractingPeriodTotals t = new ContractingPeriodTotals();
            if (rows == null) return t;
            foreach (ContractingJournalRow r in rows)
            {
                if (r == null || !ContractingLedger.IsContractingEntry(r.TypeSand)) continue;
                string k = r.TypeSand.Trim();
                t.HasContractingRows = true;
                // Sales are contract amounts minus cancellation reversals, so this total can go
                // negative within a period.
                if (k == ContractingTxKinds.SaleContract) t.SalesAmount += r.Amount;
                else if (k == ContractingTxKinds.SaleCancelReversal) t.SalesAmount -= r.Amount;

                if (Array.IndexOf(ContractingTxKinds.CollectionTypes, k) >= 0) t.CollectedAmount += r.Amount;
                if (Array.IndexOf(ContractingTxKinds.RefundTypes, k) >= 0) t.RefundedAmount += r.Amount;
                // Profit takes the row's Profit field, not its Amount.
                if (Array.IndexOf(ContractingTxKinds.ProfitSources, k) >= 0) t.Profit += r.Profit;
            }
            return t;
        }
    }
}
