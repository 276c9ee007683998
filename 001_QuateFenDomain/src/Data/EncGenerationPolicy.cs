using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace QuateFen.Domain.Data
{
    /// <summary>One filesystem step of the rotation, in order.</summary>
    public sealed class GenerationStep
    {
        public GenerationStepKind Kind { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public override string ToString()
        {
            return Kind + " " + From + (string.IsNullOrEmpty(To) ? "" : " -> " + To);
        }
    }

    /// <summary>What one publish of a NEW ciphertext version does to the existing generations, plus the
    ///          explanation the callers log.</summary>
    public sealed class EncGenerationPlan
    {
        public List<GenerationStep> Steps { get; } = new List<GenerationStep>();
        public bool ReplaceBest { get; set; }
        public string Explain { get; set; }
    }

    public static class EncGenerationPolicy
    {
        /// <summary>Highest generation index kept: <c>.enc.bak</c>, then <c>.enc.bak.1</c> up to this one.
        ///          Bounded so a shop's share cannot grow without limit.</summary>
        public const int MaxGenerations = 7;

        public static string GenerationPath(string encPath, int index)
        {
            // A zero or negative index maps to .bak; 3 maps to .bak.3.
            return index <= 0 ? encPath + ".bak" : encPath + ".bak." + index.ToString(CultureInfo.InvariantCulture);
        }

        public static string BestPath(string encPath)
        {
            return encPath + ".best";
        }

        public static string PinPath(string encPath, DateTime utc)
        {
            // The pin name has second resolution, so two pins in the same second get the same
            // path.
            return encPath + ".bak.pin." + utc.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        }

        /// <summary>Decides how one new ciphertext version is published. <paramref name="existing"/> maps a
        ///          generation index (<c>0</c> = <c>.bak</c>, <c>i</c> = <c>.bak.i</c>) to the bill count of
        ///          the version that generation holds, or <c>-1</c> when it is there but unreadable.
        ///          <paramref name="incomingBills"/> and <paramref name="bestBills"/> are <c>-1</c> when the
        ///          version is unreadable or unknown.</summary>
        public static EncGenerationPlan Plan(string encPath, IReadOnlyDictionary<int, long> existing,
            long incomingBills, long? bestBills, DateTime nowUtc)
        {
            if (string.IsNullOrEmpty(encPath)) throw new ArgumentNullException("encPath");
            var plan = new EncGenerationPlan();
            var why = new StringBuilder();
            existing = existing ?? new Dictionary<int, long>();
            bool incomingReadable = incomingBills >= 0;

            // 1) The OLDEST generation either moves into the pin area or is deleted — never merely
            //    overwritten, so a run of damaged publishes cannot push the good copy out.
            long oldestBills;
            if (existing.TryGetValue(MaxGenerations, out oldestBills))
            {
                string oldPath = GenerationPath(encPath, MaxGenerations);
                // When the incoming version is unreadable, the oldest is always pinned, even when
                // its own count is -1.
                if (!incomingReadable || oldestBills > incomingBills)
                {
                    plan.Steps.Add(new GenerationStep
                        { Kind = GenerationStepKind.Pin, From = oldPath, To = PinPath(encPath, nowUtc) });
                    why.Append("الجيل الأقدم فيه ").Append(oldestBills.ToString(CultureInfo.InvariantCulture))
                       .Append(" فاتورة وده أكتر من الواردة — اتعلّق بدل ما يتمسح. ");
                }
                else
                {
                    plan.Steps.Add(new GenerationStep { Kind = GenerationStepKind.Delete, From = oldPath });
                    why.Append("الجيل الأقدم (").Append(oldestBills.ToString(CultureInfo.InvariantCulture))
                       .Append(" فاتورة) اتمسح. ");
                }
            }

            // 2) Everything else ages by one, from the oldest down so nothing is clobbered before it moves.
            //    The current <c>.enc</c> itself is NOT renamed: it stays the decryptable restore point
            //    while the new ciphertext is staged and verified, and is replaced only after that.
            for (int gen = MaxGenerations - 1; gen >= 0; gen--)
            {
                if (!existing.ContainsKey(gen)) continue;
                plan.Steps.Add(new GenerationStep
                    { Kind = GenerationStepKind.Rename, From = GenerationPath(encPath, gen), To = GenerationPath(encPath, gen + 1) });
            }

            // 3) `.enc.best` — the richest ciphertext version ever seen.  Replaced when the incoming
            //    version is known to be at least as rich, or when there is no `.best` yet and the
            //    incoming version is readable.
            plan.ReplaceBest = incomingReadable && (!bestBills.HasValue || incomingBills >= bestBills.Value);
            why.Append(plan.ReplaceBest ? "الواردة (" + incomingBills.ToString(CultureInfo.InvariantCulture)
                                          + " فاتورة) بقت الأحسن." : incomingReadable
                          ? "الأحسن (" + bestBills.Value.ToString(CultureInfo.InvariantCulture)
                                          + " فاتورة) أكبر من الواردة — فضل زي ما هو."
                          : "شكل الواردة مش مقروء — الأحسن فضل زي ما هو.");

            plan.Explain = why.ToString().Trim();
            return plan;
        }
    }
}
