using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Data
{
    /// <summary>One candidate database offered to recovery. Data only — the file itself is touched
    ///          elsewhere, which is exactly why this can be tested without one.</summary>
    public sealed class RecoveryCandidate
    {
        public string Path { get; set; }
        public string Kind { get; set; }            // where it came from, for the dialog
        public bool? IntegrityOk { get; set; }      // null = not inspected
        public long Bills { get; set; }
        public bool HasRows { get; set; }
        public long Bytes { get; set; }
        public DateTime LastWriteUtc { get; set; }
    }

    /// <summary>
    /// Which backup a recovery prompt recommends. The OWNER still picks; ranking by write time alone
    /// would put a freshly written 0-bill file first.
    /// </summary>
    public static class RecoveryCandidateRanker
    {
        public static IReadOnlyList<RecoveryCandidate> Rank(IEnumerable<RecoveryCandidate> candidates)
        {
            if (candidates == null) return new List<RecoveryCandidate>();
            // Integrity comes before bills, so a proven-good empty file outranks an uninspected
            // rich one. Write time only breaks full ties.
            return candidates.Where(c => c != null)
                .OrderByDescending(c => IntegrityRank(c.IntegrityOk))
                .ThenByDescending(c => c.Bills)
                .ThenByDescending(c => c.Bytes)
                .ThenByDescending(c => c.LastWriteUtc)
                .ToList();
        }

        public static RecoveryCandidate Best(IEnumerable<RecoveryCandidate> candidates)
        {
            // Returns null when there are no candidates, or when every one is null.
            return Rank(candidates).FirstOrDefault();
        }

        private static int IntegrityRank(bool? ok)
        {
            // proven ok > unknown > proven bad — a failed backup is still OFFERED, merely ranked last,
            // because an operator can look at it and know it is bad.
            return ok == true ? 2 : (ok == null ? 1 : 0);
        }
    }
}
