using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// Ownership boundary between two distinct parties who share one code.
    /// </summary>
    /// <remarks>
    /// <para>
    /// When two parties share a code, rows carrying that code may belong to either of
    /// them. The scope is name-led: once the other parties' names are known, every
    /// name-bearing row belongs to exactly one side.
    /// </para>
    /// <para>
    /// Rows with no name count as "mine"; treating them as the other party's would
    /// take away real history from the party being checked.
    /// </para>
    /// </remarks>
    public static class LedgerOwnershipScope
    {
        /// <summary>
        /// From a raw list of names sharing one code, return the distinct names that are NOT
        /// <paramref name="myName"/> (ordinal comparison after trimming both sides).
        /// </summary>
        /// <remarks>
        /// <para>
        /// Order is preserved: the first instance of each surviving name, in the order it
        /// first appears in the input. Names differing only in surrounding whitespace are
        /// deduplicated; names that differ by any other character are not.
        /// </para>
        /// <para>
        /// The result includes both the trimmed and raw variants of each surviving name
        /// so ordinal exclusion downstream still works when a row stored its name with
        /// surrounding spaces.
        /// </para>
        /// </remarks>
        public static IReadOnlyList<string> OtherPartyNames(string myName, IEnumerable<string> allNamesSharingCode)
        {
            // A null list means there are no other parties. A null myName is treated as empty, so
            // every non-blank name survives.
            if (allNamesSharingCode == null) return Array.Empty<string>();

            string self = (myName ?? string.Empty).Trim();
            var result = new List<string>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            foreach (var raw in allNamesSharingCode)
            {
                // Blank names are never added, so a blank row name cannot be excluded.
                // BelongsToParty treats such rows as mine as well.
                if (string.IsNullOrWhiteSpace(raw)) continue;
                string trimmed = raw.Trim();
                if (string.Equals(trimmed, self, StringComparison.Ordinal)) continue;

                // Include both the trimmed and the original (raw) variant when the stored
                // value carries whitespace - ordinal exclusion downstream needs to match
                // whatever the row actually stored.
                if (seen.Add(trimmed)) result.Add(trimmed);
                // When whitespace differs, the raw form is added after the trimmed one. For
                // example, " Ali " yields "Ali" then " Ali ".
                if (!string.Equals(raw, trimmed, StringComparison.Ordinal) && seen.Add(raw))
                    result.Add(raw);
            }
            return result;
        }

        /// <summary>
        /// Set form of <see cref="OtherPartyNames"/> for call sites that test many rows
        /// against the same exclusion set. Returns an ordinal <see cref="HashSet{T}"/>.
        /// </summary>
        public static ISet<string> OtherPartyNameSet(string myName, IEnumerable<string> allNamesSharingCode)
        {
            // The set keeps the same members as the list, with order dropped and lookups ordinal.
            return new HashSet<string>(OtherPartyNames(myName, allNamesSharingCode), StringComparer.Ordinal);
        }

        /// <summary>
        /// A row (by its embedded name) belongs to this party when it is unnamed or its
        /// trimmed name is not in the other party's name set.
        /// </summary>
        public static bool BelongsToParty(string nameX, ISet<string> otherPartyNames)
        {
            // Unnamed rows are treated as belonging to the party being checked.
            if (string.IsNullOrWhiteSpace(nameX)) return true;

            // Vacuously mine when no other-party names were passed.
            if (otherPartyNames == null || otherPartyNames.Count == 0) return true;

            // Only the row's trimmed name is looked up; the raw variants in the set serve other
            // callers.
            return !otherPartyNames.Contains(nameX.Trim());
        }

        /// <summary>
        /// List-backed variant of <see cref="BelongsToParty(string,ISet{string})"/> for
        /// call sites that hold the names as an <see cref="IReadOnlyCollection{T}"/>.
        /// Same ordinal contract and edge cases (null/empty exclusion set, unnamed rows).
        /// </summary>
        public static bool BelongsToParty(string nameX, IReadOnlyCollection<string> otherPartyNames)
        {
            if (string.IsNullOrWhiteSpace(nameX)) return true;
            if (otherPartyNames == null || otherPartyNames.Count == 0) return true;
            string trimmed = nameX.Trim();
            foreach (var other in otherPartyNames)
                if (string.Equals(trimmed, other, StringComparison.Ordinal)) return false;
            return true;
        }
    }
}
