/*
 * Spreads one collected amount over open installments and returns how much goes to each and what
 * is left over. Installments with nothing remaining are dropped first. The rest are ordered with
 * the preferred installment first, then oldest due date, and filled greedily in that order.
 * Nothing is written back to the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Contracting
{
    public sealed class OpenInstallment
    {
        public int Id { get; set; }
        public int SeqNo { get; set; }
        public DateTime DueDate { get; set; }
        /// <summary><c>Amount − PaidAmount</c> of the installment.</summary>
        public decimal Remaining { get; set; }
    }

    public sealed class InstallmentAllocation
    {
        public int InstallmentId { get; set; }
        public decimal Applied { get; set; }
    }

    public sealed class AllocationResult
    {
        public List<InstallmentAllocation> Lines { get; } = new List<InstallmentAllocation>();
        /// <summary>The part of the amount that the open balances could not absorb.</summary>
        public decimal Unallocated { get; set; }
    }

    /// <summary>Pure oldest-first allocation of a collected amount over open installments; a
    /// preferred installment, when given, is served first.</summary>
    public static class InstallmentAllocator
    {
        public static AllocationResult AllocateOldestFirst(IEnumerable<OpenInstallment> open, decimal amount,
                                                           int? preferredId = null)
        {
            if (open == null) throw new ArgumentNullException(nameof(open));
            // Zero or negative amounts are rejected, so at least one positive sum always reaches
            // the loop.
            if (amount <= decimal.Zero)
                throw new ArgumentOutOfRangeException(nameof(amount), "المبلغ المحصَّل لازم يكون أكبر من صفر.");

            // Null entries and those with Remaining at or below zero are skipped. The sort key
            // puts the preferred id at 0 and all others at 1. Due date, then SeqNo, then Id break
            // ties, so equal dates still give a fixed order. Example: A due earlier with 500 left,
            // B due later with 400 left, preferred B, amount 1000: B gets 400, A gets 500, and 100
            // is unallocated.
            var ordered = open
                .Where(o => o != null && o.Remaining > decimal.Zero)
                .OrderBy(o => preferredId.HasValue && o.Id == preferredId.Value ? 0 : 1)
                .ThenBy(o => o.DueDate)
                .ThenBy(o => o.SeqNo)
                .ThenBy(o => o.Id)
                .ToList();

            var result = new AllocationResult();
            decimal remaining = amount;
            foreach (var inst in ordered)
            {
                // Stops once the amount is used up, so no zero-value allocation lines are added.
                if (remaining <= decimal.Zero) break;
                // Never applies more than an installment's own remaining balance.
                decimal applied = Math.Min(remaining, inst.Remaining);
                result.Lines.Add(new InstallmentAllocation { InstallmentId = inst.Id, Applied = applied });
                remaining -= applied;
            }
            // Nonzero only when every open balance together is less than the amount, including the
            // case where nothing is open and the whole amount stays here.
            result.Unallocated = remaining;
            return result;
        }
    }
}
