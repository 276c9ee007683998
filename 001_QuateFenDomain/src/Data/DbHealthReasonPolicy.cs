using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Data
{
    /// <summary>
    /// What the client sends WITH a db-health beacon, and how long the reason text is allowed to live.
    /// Kept as a Domain policy for the same reason <see cref="DbHealthCounterPolicy"/> is: the part
    /// worth testing is the part that decides what CAN and CANNOT be in the beacon.
    ///
    /// THE CONTRACT:
    ///   * a REASON is free text, so it is bounded (kinds × reasons per kind × length) before it
    ///     reaches the network;
    ///   * past the bound the remaining reasons are dropped, and no reason is ever reported more
    ///     often than its kind's counter.
    /// </summary>
    public static class DbHealthReasonPolicy
    {
        /// <summary>Longest reason kept.  The kind that matters is a SHORT stable tag
        ///          ("db_integrity_failed"), so anything longer is collapsed to <see cref="Other"/>
        ///          rather than trusted.</summary>
        public const int MaxReasonLength = 40;

        /// <summary>Most distinct reasons carried per kind on ONE beacon.  A kind can repeat with an
        ///          endless stream of free text; listing it all is how a beacon becomes unbounded.  The
        ///          remainder is dropped.</summary>
        public const int MaxReasonsPerKind = 12;

        public const string Other = "other";

        /// <summary>Allowed to travel as a PLAIN reason token ([a-z0-9_-]+, capped).  Everything else
        ///          is COLLAPSED TO <see cref="Other"/> rather than mangled — a reason is a label we
        ///          recognise, and rewriting one we do not is how a clean finding turns into junk in
        ///          front of the owner.</summary>
        public static string Normalize(string raw)
        {
            // Null and blank both return null, so callers drop the reason rather than counting it
            // as Other.
            if (raw == null) return null;
            string t = raw.Trim();
            if (t.Length == 0) return null;
            // Length is checked on the trimmed text, so padding does not push a valid tag over 40.
            if (t.Length > MaxReasonLength) return Other;
            var sb = new System.Text.StringBuilder(t.Length);
            foreach (char c in t)
            {
                // Only ASCII A–Z are lowered here. Any other letter, including non-Latin ones,
                // hits the Other branch.
                if (c >= 'A' && c <= 'Z') sb.Append((char)(c + 32)); // keep the TAG, lower-cased
                else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_') sb.Append(c);
                else return Other; // never accept arbitrary text, and never turn one shape into another
            }
            return sb.ToString();
        }

        /// <summary>
        /// Build the reason section of an outgoing beacon: only kinds that have a real pending count,
        /// and never more occurrences than that count.  Empty when there is nothing to explain.
        /// </summary>
        public static Dictionary<string, Dictionary<string, long>> BuildPayload(
            IReadOnlyDictionary<string, long> pendingCounters,
            Dictionary<string, Dictionary<string, long>> pendingReasons)
        {
            var outp = new Dictionary<string, Dictionary<string, long>>(StringComparer.Ordinal);
            // Either map missing gives an empty payload, not an exception.
            if (pendingCounters == null || pendingReasons == null) return outp;

            foreach (var kv in pendingReasons)
            {
                long actualCount;
                if (string.IsNullOrEmpty(kv.Key) || kv.Value == null) continue;
                // A REASON WITHOUT ITS COUNT IS MEANINGLESS — refuse the pair unless the count is real.
                if (!pendingCounters.TryGetValue(kv.Key, out actualCount) || actualCount <= 0) continue;

                var cleaned = Clean(kv.Value);
                var bounded = Bound(cleaned, actualCount); // grouped counts can never exceed the real count
                // A kind whose reasons all normalise away or cap to nothing is left out, not sent
                // as an empty map.
                if (bounded.Count > 0) outp[kv.Key] = bounded;
            }
            return outp;
        }

        /// <summary>
        /// Reasons still un-acknowledged AFTER an ack: for each kind that still has a pending count,
        /// drop as many grouped occurrences as were sent — the same rule
        /// <see cref="DbHealthCounterPolicy.RemainingAfterAck"/> applies to the counters.  A reason
        /// is never kept more often than its remaining counter.
        /// </summary>
        public static Dictionary<string, Dictionary<string, long>> RemainingAfterAck(
            IReadOnlyDictionary<string, long> pendingCountersLeft,
            Dictionary<string, Dictionary<string, long>> pendingNow,
            Dictionary<string, Dictionary<string, long>> sent)
        {
            var outp = new Dictionary<string, Dictionary<string, long>>(StringComparer.Ordinal);
            if (pendingCountersLeft == null || pendingNow == null) return outp;

            foreach (var kv in pendingNow)
            {
                long left;
                if (string.IsNullOrEmpty(kv.Key) || kv.Value == null) continue;
                if (!pendingCountersLeft.TryGetValue(kv.Key, out left) || left <= 0) continue;

                // Cleaned before subtracting, so raw keys that collapse to one tag are summed
                // first, matching how they were sent.
                var rem = Clean(kv.Value);

                Dictionary<string, long> s;
                if (sent != null && sent.TryGetValue(kv.Key, out s) && s != null)
                {
                    // Sent reasons are cleaned the same way, so a raw key and its normalised tag
                    // line up. A sent tag no longer pending is ignored.
                    foreach (var sr in Clean(s))
                    {
                        long have;
                        if (!rem.TryGetValue(sr.Key, out have)) continue;
                        long rest = have - sr.Value;
                        // Never negative: sending more than is pending simply removes the tag.
                        if (rest > 0) rem[sr.Key] = rest; else rem.Remove(sr.Key);
                    }
                }

                // Capped to the remaining counter, e.g. left 3 with {a:5} keeps {a:3}.
                var bounded = Bound(rem, left);
                if (bounded.Count > 0) outp[kv.Key] = bounded;
            }
            return outp;
        }

        private static Dictionary<string, long> Clean(Dictionary<string, long> src)
        {
            var outp = new Dictionary<string, long>(StringComparer.Ordinal);
            foreach (var kv in src)
            {
                // Zero and negative occurrences are discarded before merging, so they cannot
                // cancel out a positive count.
                if (kv.Value <= 0) continue;
                var tag = Normalize(kv.Key);
                if (tag == null) continue;
                long cur;
                // Summing can in principle overflow long; Bound later caps the result to the real
                // count.
                outp[tag] = (outp.TryGetValue(tag, out cur) ? cur : 0L) + kv.Value; // several raw kinds COLLAPSE into one
            }
            return outp;
        }

        /// <summary>Keep at most <see cref="MaxReasonsPerKind"/> reasons, and never more occurrences than
        ///          the kind's real count.  ORDER IS DETERMINISTIC — largest count first, ties broken
        ///          alphabetically — so two runs over the same data produce the same result.</summary>
        private static Dictionary<string, long> Bound(Dictionary<string, long> src, long cap)
        {
            var outp = new Dictionary<string, long>(StringComparer.Ordinal);
            long left = cap;
            // With cap 10 and {x:8, y:5, z:5}, x takes 8, y takes 2 (ties go to y before z), and z
            // gets nothing.
            foreach (var kv in src.OrderByDescending(x => x.Value).ThenBy(x => x.Key, StringComparer.Ordinal))
            {
                if (left <= 0) break;
                if (outp.Count >= MaxReasonsPerKind) break; // the rest are DROPPED — bounded, not invented
                long take = Math.Min(kv.Value, left);
                if (take <= 0) continue;
                outp[kv.Key] = take;
                left -= take;
            }
            return outp;
        }
    }
}
