/*
 * Computes the balance effect of each entry in a party's ordered journal, keyed by entry Id.
 * Return and disbursement entries that sit next to each other are paired so they cancel out
 * instead of both counting. Unpaired entries are delegated to
 * AccountLedgerConsistency.ComputeEntryEffect for suppliers or
 * DaftarEffectCalculator.ComputeUnifiedEffect for customers.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    public static class PairedReturnEffectResolver
    {
        public struct Entry
        {
            public int Id;
            public string TypeSand;
            public decimal Amount;
            public decimal Paid;
            public string Description;

            public Entry(int id, string typeSand, decimal amount, decimal paid, string description)
            {
                Id = id;
                TypeSand = typeSand;
                Amount = amount;
                Paid = paid;
                Description = description;
            }
        }

        /// <summary>
        /// Only adjacent entries pair, so the list must be in ledger order. Customer example: a
        /// SALES_RETURN with Amount 500 and Paid 200 followed by a SALES_RETURN_DISBURSE of 300
        /// gives 300 and -300. A disbursement of 500 followed by a return of 500 gives 0 and 0. A
        /// null list returns an empty dictionary.
        /// </summary>
        public static Dictionary<int, decimal> ResolveEffects(
            bool isSupplier,
            IReadOnlyList<Entry> orderedEntries)
        {
            var result = new Dictionary<int, decimal>(orderedEntries?.Count ?? 0);
            if (orderedEntries == null) return result;

            string disbursementType = isSupplier
                ? JournalEntryClassifier.PURCHASE_RETURN_DISBURSE
                : JournalEntryClassifier.SALES_RETURN_DISBURSE;
            string companionType = isSupplier
                ? JournalEntryClassifier.PURCHASE_RETURN
                : JournalEntryClassifier.SALES_RETURN;

            for (int i = 0; i < orderedEntries.Count; i++)
            {
                var e = orderedEntries[i];
                // Skips the partner that an earlier pairing already wrote, and any later entry
                // that reuses an Id already in the result.
                if (result.ContainsKey(e.Id)) continue;

                if (e.TypeSand == disbursementType && i + 1 < orderedEntries.Count)
                {
                    var c = orderedEntries[i + 1];
                    if (c.TypeSand == companionType && c.Amount == e.Amount)
                    {
                        result[e.Id] = 0m;
                        result[c.Id] = 0m;
                        continue;
                    }
                }

                if (!isSupplier && e.TypeSand == companionType && i + 1 < orderedEntries.Count)
                {
                    var disb = orderedEntries[i + 1];
                    decimal residual = e.Amount - e.Paid;
                    if (disb.TypeSand == disbursementType && residual > 0 && disb.Amount == residual)
                    {
                        result[e.Id] = residual;
                        result[disb.Id] = -residual;
                        continue;
                    }
                }

                // An unpaired customer return counts its full Amount and ignores Paid. Supplier
                // returns go to the delegated calculation instead.
                if (!isSupplier && e.TypeSand == companionType)
                {
                    result[e.Id] = e.Amount;
                    continue;
                }

                result[e.Id] = isSupplier
                    ? Accounts.AccountLedgerConsistency.ComputeEntryEffect(true, e.TypeSand, e.Amount, e.Paid, e.Description)
                    : DaftarEffectCalculator.ComputeUnifiedEffect(e.TypeSand, e.Amount, e.Paid, e.Description);
            }

            return result;
        }
    }
}
