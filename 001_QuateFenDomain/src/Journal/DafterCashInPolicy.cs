using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// Which cash-in journal rows are customer payment collections, and how much of
    /// them is not already shown on its own detail line.
    /// </summary>
    public static class DafterCashInPolicy
    {
        /// <summary>True for any customer payment collection (not a supplier one).</summary>
        public static bool IsCustomerBondForTotal(string typeSand) =>
            !string.IsNullOrEmpty(typeSand) && typeSand.Contains("تحصيل دفعة") && !typeSand.Contains("المورد");

        /// <summary>True for the collection types that already have their own detail line.</summary>
        public static bool IsExplicitDetailType(string typeSand) =>
            typeSand == "تحصيل دفعة من عميل"
            || typeSand == "تحصيل دفعة من العميل فودافون كاش"
            || typeSand == "تحصيل دفعة من العميل الي الحساب البنكي"
            || typeSand == "تحصيل دفعة من العميل بشيك";

        /// <summary>Sum of the customer collections that have no detail line of their own.</summary>
        public static decimal OtherBondsAmount(IEnumerable<(string TypeSand, decimal Amount)> rows)
        {
            // A null sequence sums to 0.
            decimal total = 0m;
            if (rows == null) return total;
            foreach (var row in rows)
            {
                // A row "تحصيل دفعة من عميل" is excluded because it has its own detail line. Any
                // other type containing "تحصيل دفعة" but not "المورد" is added, while a supplier
                // collection never is.
                if (IsCustomerBondForTotal(row.TypeSand) && !IsExplicitDetailType(row.TypeSand))
                    total += row.Amount;
            }
            return total;
        }
    }
}
