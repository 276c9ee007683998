/*
 * Validates and normalises unit definitions made of a big unit and a small unit, plus a middle
 * unit in the three-tier form. Validate covers the two-tier rules, and ValidateTiers adds the
 * middle-unit rules on top of it. Normalize and NormalizeTiers build the values to store, using
 * ItemUnitPolicy and UnitSalesModes for the small unit and the sales mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Items;

namespace QuateFen.Domain.Validators
{
    public static class UnitFormPolicy
    {
        public static string Validate(
            string bigName,
            string smallName,
            string salesMode,
            IEnumerable<string> existingBigNames)
        {
            // Checks run in a fixed order and the first failure's message is returned; null means
            // valid.
            if (string.IsNullOrWhiteSpace(salesMode))
                return "رجاء تحديد البيع باستخدام الوحدة - التجزئة!!";

            var big = (bigName ?? string.Empty).Trim();
            if (big.Length == 0)
                return "رجاء إدخال اسم الوحدة الكبرى !!";

            // A small unit name is required only in retail mode.
            if (UnitSalesModes.IsRetail(salesMode) && string.IsNullOrWhiteSpace(smallName))
                return "رجاء إدخال اسم الوحدة الصغرى !!";

            // A duplicate is found by trimmed, case-insensitive comparison with existing big
            // names; null entries count as empty.
            if (existingBigNames != null &&
                existingBigNames.Any(n => string.Equals((n ?? string.Empty).Trim(), big, StringComparison.OrdinalIgnoreCase)))
                return "الوحدة موجودة بالفعل , اختر اسم اخر";

            return null;
        }

        public static Fields Normalize(string bigName, string smallName, string salesMode)
        {
            var big = (bigName ?? string.Empty).Trim();
            var small = ItemUnitPolicy.ResolveSmallUnit(big, smallName);
            var sales = UnitSalesModes.Normalize(salesMode);
            return new Fields(big, small, sales);
        }

        public static string ValidateTiers(
            string bigName, string midName, string smallName, string salesMode,
            bool threeTiers, IEnumerable<string> existingBigNames)
        {
            var baseError = Validate(bigName, smallName, salesMode, existingBigNames);
            if (baseError != null) return baseError;

            // Two-tier forms stop after the base checks.
            if (!threeTiers) return null;
            if (string.IsNullOrWhiteSpace(midName))
                return "رجاء إدخال اسم الوحدة الوسطى !!";
            // Three tiers require retail mode.
            if (!UnitSalesModes.IsRetail(salesMode))
                return "الوحدة بثلاث مستويات لازم تكون بالتجزئة !!";

            var big = (bigName ?? string.Empty).Trim();
            var mid = midName.Trim();
            var small = (smallName ?? string.Empty).Trim();
            // All three names must differ pairwise, ignoring case, so Box, box and Piece is
            // rejected.
            if (string.Equals(big, mid, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(mid, small, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(big, small, StringComparison.OrdinalIgnoreCase))
                return "أسماء الوحدات لازم تكون مختلفة !!";

            return null;
        }

        public static TierFields NormalizeTiers(
            string bigName, string midName, string smallName, string salesMode, bool threeTiers)
        {
            var f = Normalize(bigName, smallName, salesMode);
            // A middle name is kept only when three tiers are requested, the normalised sales mode
            // is retail and the name is not blank. Otherwise Mid is null and HasMid is false.
            var mid = (threeTiers && UnitSalesModes.IsRetail(f.Sales) && !string.IsNullOrWhiteSpace(midName))
                      ? midName.Trim() : null;
            return new TierFields(f.Big, mid, f.Small, f.Sales);
        }

        public readonly struct Fields
        {
            public Fields(string big, string small, string sales)
            {
                Big = big;
                Small = small;
                Sales = sales;
            }

            public string Big { get; }
            public string Small { get; }
            public string Sales { get; }
        }

        public readonly struct TierFields
        {
            public TierFields(string big, string mid, string small, string sales)
            {
                Big = big;
                Mid = mid;
                Small = small;
                Sales = sales;
            }

            public string Big { get; }
            public string Mid { get; }
            public string Small { get; }
            public string Sales { get; }
            public bool HasMid => !string.IsNullOrWhiteSpace(Mid);
        }
    }
}
