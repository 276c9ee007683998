/*
 * Rules for the recovery screen: whether starting a fresh database is allowed, which candidate is
 * picked first, and whether the chosen candidate holds fewer bills than the best one.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Data
{
    public static class RecoveryScreenPolicy
    {
        public static bool CanStartNew(IEnumerable<RecoveryCandidate> candidates)
        {
            if (candidates == null) return true;
            // Any candidate with rows or bills blocks a new start unless its IntegrityOk is false.
            // A null sequence allows it.
            return !candidates.Any(c => c != null && (c.HasRows || c.Bills > 0) && c.IntegrityOk != false);
        }

        public static RecoveryCandidate Preselect(IEnumerable<RecoveryCandidate> candidates)
        {
            return RecoveryCandidateRanker.Best(candidates);
        }

        public static bool ShouldWarnSmaller(RecoveryCandidate selected, IEnumerable<RecoveryCandidate> all)
        {
            if (selected == null || all == null) return false;
            // Candidates whose IntegrityOk is false are left out. With none left the best is 0, so
            // no warning is raised.
            long best = all.Where(c => c != null && c.IntegrityOk != false).Select(c => c.Bills).DefaultIfEmpty(0L).Max();
            return selected.Bills < best;
        }

        public static long BestBills(IEnumerable<RecoveryCandidate> all)
            => all == null ? 0L : all.Where(c => c != null && c.IntegrityOk != false).Select(c => c.Bills).DefaultIfEmpty(0L).Max();
    }
}
