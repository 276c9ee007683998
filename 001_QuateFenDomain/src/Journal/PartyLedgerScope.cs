/*
 * Decides which journal rows belong on one party's statement, judging each row by its type and the
 * name recorded on it. Filter applies Belongs to each row and keeps the input order.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    public static class PartyLedgerScope
    {
        /// <summary>
        /// True when AccountLedgerConsistency.IsInScope puts the type in scope for the opposite
        /// kind of party. Empty labels and opening-balance types are never treated as the other
        /// side.
        /// </summary>
        public static bool IsOtherSideType(bool isSupplierStatement, string typeSand)
        {
            var ts = typeSand ?? string.Empty;
            if (ts.Length == 0 || Accounts.AccountLedgerConsistency.IsOpeningBalanceType(ts)) return false;
            bool isCustomer = !isSupplierStatement;
            return Accounts.AccountLedgerConsistency.IsInScope(isCustomer, ts);
        }

        public static bool Belongs(
            bool isSupplierStatement,
            string myName,
            IReadOnlyCollection<string> otherPartyNames,
            string typeSand,
            string nameX)
        {
            if (IsOtherSideType(isSupplierStatement, typeSand)) return false;

            var r = (nameX ?? string.Empty).Trim();
            if (r.Length == 0) return true;
            if (otherPartyNames == null || otherPartyNames.Count == 0) return true;

            var my = (myName ?? string.Empty).Trim();
            // The party's own name is checked before the other names, so a name shared with
            // another party keeps the row. A name that matches nobody also keeps it.
            if (string.Equals(r, my, StringComparison.OrdinalIgnoreCase)) return true;

            foreach (var other in otherPartyNames)
            {
                var o = (other ?? string.Empty).Trim();
                if (string.Equals(r, o, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        public static List<T> Filter<T>(
            IEnumerable<T> rows,
            bool isSupplierStatement,
            string myName,
            IReadOnlyCollection<string> otherPartyNames,
            Func<T, string> typeSand,
            Func<T, string> nameX)
        {
            var list = new List<T>();
            if (rows == null) return list;
            foreach (var row in rows)
            {
                if (Belongs(isSupplierStatement, myName, otherPartyNames, typeSand(row), nameX(row)))
                    list.Add(row);
            }
            return list;
        }
    }
}
