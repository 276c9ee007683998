using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// The next party code: one past the highest integer code that any customer or supplier
    /// already holds, with <see cref="CodeFloor"/> as the lowest starting maximum. Pure.
    /// </summary>
    /// <remarks>
    /// <para>
    /// One shared rule over both customers and suppliers, so the two never count
    /// separately.
    /// </para>
    /// <para>
    /// Codes that do not parse as integers count as <see cref="CodeFloor"/>.
    /// </para>
    /// </remarks>
    public static class PartyCodeAllocator
    {
        /// <summary>The lowest value the maximum starts from, so new codes begin above it.</summary>
        public const int CodeFloor = 999;

        /// <summary>Parses a code as an int; anything unparsable returns <see cref="CodeFloor"/>.</summary>
        public static int ParseCodeOrFloor(string code)
        {
            // Negative and zero codes parse successfully and are kept, but they never beat the
            // floor in MaxCode. Values outside the int range fail to parse and count as the floor.
            return int.TryParse(code, out var n) ? n : CodeFloor;
        }

        /// <summary>Max of the ints, floored at <see cref="CodeFloor"/>.</summary>
        public static int MaxCode(IEnumerable<string> codes)
        {
            // With no codes, or only codes at or below 999, the maximum stays 999, so the first
            // code handed out is 1000.
            int max = CodeFloor;
            if (codes == null) return max;
            foreach (var c in codes)
            {
                var n = ParseCodeOrFloor(c);
                if (n > max) max = n;
            }
            return max;
        }

        /// <summary>
        /// Shared next-code rule.
        /// </summary>
        /// <param name="customerCodes">All non-deleted customer codes (raw strings).</param>
        /// <param name="supplierCodes">All non-deleted supplier codes (raw strings).</param>
        /// <returns>max-int over both + 1, floored at <see cref="CodeFloor"/>.</returns>
        public static int NextCode(IEnumerable<string> customerCodes, IEnumerable<string> supplierCodes)
        {
            var m = MaxCode(customerCodes);
            var s = MaxCode(supplierCodes);
            // If either maximum is int.MaxValue, the unchecked addition wraps to int.MinValue.
            return Math.Max(m, s) + 1;
        }

        /// <summary>True when the trimmed candidate matches an existing customer or supplier code.</summary>
        public static bool IsCodeTaken(string candidate, IEnumerable<string> customerCodes, IEnumerable<string> supplierCodes)
        {
            if (candidate == null) return false;
            // Matching is done after trimming both sides and is ordinal, so " 1001" matches
            // "1001". A whitespace-only candidate never counts as taken.
            var needle = candidate.Trim();
            if (needle.Length == 0) return false;
            return ContainsCode(customerCodes, needle) || ContainsCode(supplierCodes, needle);
        }

        private static bool ContainsCode(IEnumerable<string> codes, string needle)
        {
            if (codes == null) return false;
            foreach (var c in codes)
                if (c != null && string.Equals(c.Trim(), needle, StringComparison.Ordinal)) return true;
            return false;
        }
    }
}
