using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// Builds a repair plan that re-links a party's ledger chain and re-derives its balances.
    /// </summary>
    /// <remarks>
    /// Verifiable rows re-derive their effect through ComputeEntryEffect; every other row
    /// preserves its recorded effect while the chain is re-linked. Deterministic and pure.
    /// </remarks>
    public static class LedgerChainRepairPlan
    {
        public sealed class EntryFix
        {
            public int EntryId;
            public DateTime Date;
            public string TypeSand;
            public string Description;
            public decimal OldRasedBefore;
            public decimal OldRasedAfter;
            public decimal RasedNowBefore;
            public decimal RasedNowAfter;
            public decimal Effect;
            public bool EffectRecomputed;   // true for verifiable rows
        }

        /// <summary>
        /// The analysis only — HasChanges tells the caller whether it is worth previewing.
        /// </summary>
        public sealed class Plan
        {
            public List<EntryFix> Fixes = new List<EntryFix>();
            public decimal FinalBalance;          // what the wallet must be set to
            public decimal StoredBalance;
            public int EntriesConsidered;
            public int PreservedUnverifiable;     // rows whose recorded effect is kept

            /// <summary>
            /// A plan with no row fixes still counts as changed when the wallet differs from the
            /// final balance by more than 0.01.
            /// </summary>
            public bool HasChanges => Fixes.Count > 0 || Math.Abs(FinalBalance - StoredBalance) > 0.01m;
            public decimal TotalAbsDelta
            {
                get
                {
                    decimal total = 0m;
                    foreach (var fix in Fixes) total += Math.Abs(fix.RasedNowAfter - fix.RasedNowBefore);
                    return total;
                }
            }
        }

        /// <summary>
        /// Walk the chain from the opening figure: each row's OldRased becomes the
        /// previous row's RasedNow; verifiable rows get their effect re-derived through
        /// ComputeEntryEffect, the rest carry their recorded effect forward. The
        /// final balance is what the wallet ends at.
        /// </summary>
        public static Plan Build(bool isSupplier, decimal initialWallet, IEnumerable<AccountLedgerConsistency.LedgerEntry> entries, decimal storedBalance)
        {
            // The walk starts at initialWallet and not at 0, even when an opening row is present.
            // Callers pick the basis.
            var plan = new Plan { StoredBalance = storedBalance };
            var balance = initialWallet;
            if (entries == null) { plan.FinalBalance = balance; return plan; }

            foreach (var e in entries)
            {
                // Blank rows are left untouched, are not counted, and do not move the balance.
                if (e == null || !AccountLedgerConsistency.CarriesBalance(e)) continue; // blank ledger rows (statement)
                plan.EntriesConsidered++;

                var verifiable = AccountLedgerConsistency.IsRowMathVerifiable(isSupplier, e.TypeSand, e.Description);
                decimal effect;
                if (verifiable)
                {
                    effect = AccountLedgerConsistency.ComputeEntryEffect(isSupplier, e.TypeSand, e.Amount, e.Paid, e.Description);
                }
                else
                {
                    // A non-verifiable row keeps its recorded step. For example, a row stamped
                    // 200→260 is moved to start at the running balance and still adds +60.
                    effect = e.RasedNow - e.OldRased;
                    plan.PreservedUnverifiable++;
                }

                var oldBefore = balance;
                // OldRased is always set to the running balance; the row's own stored OldRased is
                // never kept.
                var oldAfter = oldBefore;
                var nowAfter = oldAfter + effect;

                // A row is listed only when either stored figure is off by more than 0.01.
                // Otherwise its stored values stand, while the running balance still uses the
                // computed figure.
                if (Math.Abs(oldBefore - e.OldRased) > 0.01m || Math.Abs(nowAfter - e.RasedNow) > 0.01m)
                {
                    plan.Fixes.Add(new EntryFix
                    {
                        EntryId = e.Id,
                        Date = e.Date,
                        TypeSand = e.TypeSand,
                        Description = e.Description,
                        OldRasedBefore = e.OldRased,
                        OldRasedAfter = oldAfter,
                        RasedNowBefore = e.RasedNow,
                        RasedNowAfter = nowAfter,
                        Effect = effect,
                        EffectRecomputed = verifiable
                    });
                }

                // The computed figure, not the stored RasedNow, carries forward. A single early
                // fix can therefore shift every later row.
                balance = nowAfter;
            }

            plan.FinalBalance = balance;
            return plan;
        }
    }
}
