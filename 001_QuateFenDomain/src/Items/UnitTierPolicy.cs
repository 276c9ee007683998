using System;
using System.Collections.Generic;
using System.Globalization;
using QuateFen.Domain.Validators;

namespace QuateFen.Domain.Items
{
    /// <summary>
    /// عقل وحدات الأصناف الثلاثة (specs/units-engine-plan_by_copilot.md) — الصنف عنده حتى
    /// ثلاث وحدات: الكبرى، الوسطى (علبة/كرتونة/دستة داخل الكبرى) والصغرى (شريط/حبة داخل
    /// الوسطى أو الكبرى). الوسطى بتتفعّل بس لو عددها بيقسم إجمالي الصغرى في الكبرى، وإلا
    /// الصنف بيتعامل كوحدة من مستويين مع رسالة تحذير. لا Sql ولا WPF.
    /// </summary>
    public static class UnitTierPolicy
    {
        private static readonly decimal Tolerance = 0.0001m;

        /// <summary>ترجع الوحدة الوسطى والصغرى والعدد اللي بيشتق الكمية الصغرى منه.</summary>
        public static UnitTiers Resolve(string typeQty, string typeUnitMid, string typeUnitSmall, decimal qtyinqty, decimal midInBig)
        {
            // A blank big unit defaults to قطعة, so every tier set has a big name.
            var big = string.IsNullOrWhiteSpace(typeQty) ? "قطعة" : typeQty.Trim();
            var small = ItemUnitPolicy.ResolveSmallUnit(big, typeUnitSmall);
            // A missing or non-positive qtyinqty is taken as 1, meaning the big unit has no
            // smaller parts.
            var big2small = qtyinqty > 0m ? qtyinqty : 1m; // Big→Small (gros←détail)

            var mid = string.IsNullOrWhiteSpace(typeUnitMid) ? null : typeUnitMid.Trim();
            string warning = null;
            decimal midCount = 0m, smallInMid = 0m;

            if (mid != null && midInBig > 0m)
            {
                // With only one small unit in the big unit there is nothing for a mid unit to
                // split, so the mid unit is dropped.
                if (big2small <= 1m)
                {
                    warning = "الوحدة الوسطى بلا عدد داخل الكبرى (qtyinqty = 1) — بتتعامل كوحدة من مستويين";
                }
                else if (midInBig != decimal.Truncate(midInBig) || midInBig < 1m)
                {
                    warning = "عدد " + Definite(mid) + " داخل " + Definite(big) + " لازم يكون رقماً صحيحاً — بتتعامل كوحدة من مستويين";
                }
                else
                {
                    // Example: 240 small per big with 20 mid gives 12 per mid. With 7 mid the
                    // rounded 34.2857 × 7 ≠ 240, so the mid unit is rejected.
                    var perMid = Math.Round(big2small / midInBig, 4);
                    if (perMid <= 0m || (perMid * midInBig) != big2small)
                    {
                        warning = "عدد " + Definite(mid) + " داخل " + Definite(big) + " مابيقسمش إجمالي " + small
                            + " (" + big2small.ToString("0.####", CultureInfo.InvariantCulture) + ") — بتتعامل كوحدة من مستويين";
                    }
                    else
                    {
                        midCount = midInBig;
                        smallInMid = perMid;
                    }
                }
            }

            // Every warning path leaves midCount at 0. Clearing mid here keeps HasMid false
            // whenever the mid unit was rejected.
            if (midCount <= 0m)
            {
                mid = null; // لا وسطى فعّالة
            }

            return new UnitTiers(big, mid, small, midCount, smallInMid, big2small, warning);
        }

        /// <summary>عدد الصغرى للكمية المباعة — من كمية الوحدة المباعة لو صغرى/وسطى معروفة، وإلا كمية الكبرى × عدد الصغرى فيها.</summary>
        public static decimal SmallCountOf(UnitTiers t, string soldUnit, decimal soldQty, decimal amountBig)
        {
            if (t == null)
            {
                // With no tiers the big amount is returned unchanged, with no conversion.
                return amountBig;
            }

            var unit = (soldUnit ?? string.Empty).Trim();
            if (unit.Length > 0 && soldQty > 0m)
            {
                // Unit names are matched ordinally after trimming only the sold unit, so a name
                // spelled differently, or a small unit named like the big one, falls through to
                // the big-unit conversion.
                if (t.HasSmall && string.Equals(unit, t.SmallName, StringComparison.Ordinal)
                    && !string.Equals(unit, t.BigName, StringComparison.Ordinal))
                {
                    return soldQty;
                }

                if (t.HasMid && string.Equals(unit, t.MidName, StringComparison.Ordinal))
                {
                    return soldQty * t.SmallInMid;
                }
            }

            // Example: selling 2 big units with SmallInBig 12 gives 24 small.
            return amountBig * t.SmallInBig;
        }

        /// <summary>عدد الأصغر جوّا الوسطى × عدد الوسطى في الكبرى = عدد الأصغر جوّا الكبرى.</summary>
        public static decimal TotalSmallInBig(decimal midInBig, decimal smallInMid)
        {
            return EntryMath.Multiply(midInBig, smallInMid);
        }

        /// <summary>سعر الوسطى المشتق = سعر الكبرى ÷ عدد الوسطى فيها (plan-buy-at-any-unit-v2-plan.md §4.4)؛ صفر لو أي قيمة مش موجبة.</summary>
        public static decimal DeriveMidPrice(decimal bigPrice, decimal midInBig)
        {
            if (!(midInBig > 0m) || !(bigPrice > 0m))
            {
                return 0m;
            }

            // Example: big price 120 with 12 mid units gives 10 per mid unit.
            return bigPrice / midInBig;
        }

        // تسميات الواجهة العربية (specs/business-glossary-ar.md §5/§9) — شاشة الإضافة بتبني
        // جملها من هنا، والتعريف «الـ» بيتحط مرة واحدة عن طريق Definite.

        /// <summary>المثال الحي للعدد: «مثال: العلبة داخلها 10 حبة».</summary>
        public static string CountInsideExample(string outerUnit, string innerUnit, decimal count)
        {
            return "مثال: " + Definite(outerUnit) + " داخلها " + count.ToString("0.##", CultureInfo.InvariantCulture) + " " + (innerUnit ?? string.Empty).Trim();
        }

        /// <summary>عنوان خانة تكلفة الشراء بالوحدة الكبرى.</summary>
        public static string CostLabel(string bigUnit)
        {
            return "تكلفة شراء " + Definite(bigUnit);
        }

        /// <summary>سعر بيع صنف بوحدة محددة.</summary>
        public static string SellLabel(string unit)
        {
            return "سعر بيع " + Definite(unit);
        }

        /// <summary>«سعر جملة الشريط» — سعر الجملة بالوحدة الكبرى.</summary>
        public static string WholesaleLabel(string bigUnit)
        {
            return "سعر جملة " + Definite(bigUnit);
        }

        /// <summary>سطر الكمية في بطاقة الإعداد السريع — الكمية بالوحدة الكبرى.</summary>
        public static string OpeningQtyLabel(string bigUnit)
        {
            return "الكمية ب" + Definite(bigUnit);
        }

        /// <summary>زر بيع سطر بوحدة محددة: «بيع ب<unit>».</summary>
        public static string SellByLabel(string unit)
        {
            return "بيع ب" + Definite(unit);
        }

        /// <summary>ملخص مسلسل الوحدات للبطاقة: «كرتونة = 20 باكت = 240 علبة».</summary>
        public static string TierSummary(UnitTiers t)
        {
            if (t == null)
            {
                return string.Empty;
            }

            if (t.HasMid)
            {
                return t.BigName + " = " + t.MidInBig.ToString("0.##", CultureInfo.InvariantCulture)
                    + " " + t.MidName + " = " + t.SmallInBig.ToString("0.##", CultureInfo.InvariantCulture)
                    + " " + t.SmallName;
            }

            if (t.HasSmall)
            {
                return t.BigName + " = " + t.SmallInBig.ToString("0.##", CultureInfo.InvariantCulture)
                    + " " + t.SmallName;
            }

            return t.BigName;
        }

        /// <summary>قايمة الوحدات المعروضة في منيو «بيع ب» — من الأصغر للأكبر، والفاضي مش بيظهر.</summary>
        public static IReadOnlyList<UnitMenuEntry> MenuEntries(UnitTiers t)
        {
            var list = new List<UnitMenuEntry>(3);
            if (t == null)
            {
                return list;
            }

            if (t.HasSmall)
            {
                var smallLabel = SellByLabel(t.SmallName);
                if (string.Equals(t.SmallName, t.BigName, StringComparison.Ordinal))
                {
                    // When the small and big units share a name, the suffix keeps the two menu
                    // labels apart.
                    smallLabel += " (جزء)"; // الجزء والكبرى بنفس الاسم
                }

                list.Add(new UnitMenuEntry(UnitTier.Small, t.SmallName, smallLabel));
            }

            if (t.HasMid)
            {
                list.Add(new UnitMenuEntry(UnitTier.Mid, t.MidName, SellByLabel(t.MidName)));
            }

            // The big unit is always listed last, so the menu is never empty when tiers exist.
            list.Add(new UnitMenuEntry(UnitTier.Big, t.BigName, SellByLabel(t.BigName)));
            return list;
        }

        /// <summary>تحقق الحفظ لما الثلاث وحدات مفعّلة: عدد الوسطى في الكبرى موجب وصحيح، وعدد الصغرى في الوسطى موجب.
        /// رسالة الخطأ أو null.</summary>
        public static string ValidateTiers(bool threeTiers, decimal midInBig, decimal smallInMid, string bigName, string midName, string smallName = null)
        {
            if (!threeTiers)
            {
                return null;
            }

            var big = (bigName ?? string.Empty).Trim();
            var mid = (midName ?? string.Empty).Trim();
            // This mirrors Resolve's rules so that a saved setup isn't silently reduced to two
            // tiers later. The divisibility check, however, is done only in Resolve.
            if (midInBig <= 0m)
            {
                return "رجاء تحديد " + CountInsideLabel(big, mid) + " !!";
            }

            if (midInBig != decimal.Truncate(midInBig))
            {
                return "عدد " + Definite(mid) + " داخل " + Definite(big) + " لازم يكون رقم صحيح !!";
            }

            if (smallInMid <= 0m)
            {
                return "رجاء تحديد " + CountInsideLabel(mid, smallName ?? string.Empty) + " !!";
            }

            return null;
        }

        /// <summary>الوحدة بـ«ال» للعرض: «علبة» → «العلبة»; لو فيها «ال» أصلاً ترجع زي ما هي.</summary>
        public static string Definite(string unit)
        {
            var u = (unit ?? string.Empty).Trim();
            if (u.Length == 0)
            {
                return string.Empty;
            }

            // Any name already starting with ال is left as is; otherwise ال is prefixed. A blank
            // name gives an empty string.
            return u.StartsWith("ال", StringComparison.Ordinal) ? u : "ال" + u;
        }

        /// <summary>سؤال العدد المعرّف: «العدد داخل العلبة (كام حبة؟)».</summary>
        public static string CountInsideLabel(string outerUnit, string innerUnit)
        {
            return "العدد داخل " + Definite(outerUnit) + " (كام " + (innerUnit ?? string.Empty).Trim() + "؟)";
        }
    }

    /// <summary>مسلسل الوحدات الثلاث — الأسماء والأعداد بين الكبرى والوسطى والصغرى.</summary>
    public sealed class UnitTiers
    {
        internal UnitTiers(string big, string mid, string small, decimal midInBig, decimal smallInMid, decimal smallInBig, string warning)
        {
            BigName = big;
            MidName = mid;
            SmallName = small;
            MidInBig = midInBig;
            SmallInMid = smallInMid;
            SmallInBig = smallInBig;
            Warning = warning;
        }

        /// <summary>اسم الوحدة الكبرى</summary>
        public string BigName { get; }

        /// <summary>الوسطى — null لو المسلسل وحدتين بس</summary>
        public string MidName { get; }

        /// <summary>الصغرى: حبة / شريط</summary>
        public string SmallName { get; }

        /// <summary>عدد الوسطى داخل الكبرى</summary>
        public decimal MidInBig { get; }

        /// <summary>عدد الصغرى داخل الوسطى</summary>
        public decimal SmallInMid { get; }

        /// <summary>عدد الصغرى جوّا الكبرى مباشرة</summary>
        public decimal SmallInBig { get; }

        /// <summary>رسالة تحذير لو الوسطى اتلغت — null لو سليم.</summary>
        public string Warning { get; }

        /// <summary>الوسطى مفعّلة (ليها اسم وعدد موجب داخل الكبرى).</summary>
        public bool HasMid => !string.IsNullOrWhiteSpace(MidName) && MidInBig > 0m;

        /// <summary>الصغرى مفعّلة لو الكبرى فيها أكتر من واحدة منها.</summary>
        public bool HasSmall => SmallInBig > 1m;

        /// <summary>عدد الوحدات الفعّالة: 1 / 2 / 3.</summary>
        public int TierCount => !HasMid ? (HasSmall ? 2 : 1) : 3;

        /// <summary>اسم الدرجة: Big=الكبرى Mid=الوسطى Small=الصغرى — والكبرى بدلها لو الدرجة مش مفعّلة.</summary>
        public string NameOf(UnitTier tier)
        {
            switch (tier)
            {
                case UnitTier.Mid:
                    return HasMid ? MidName : BigName;
                case UnitTier.Small:
                    return HasSmall ? SmallName : BigName;
                default:
                    return BigName;
            }
        }
    }

    /// <summary>صف مينيو «بيع ب» في شاشة البيع. Label = نص الزر كامل («بيع ب<unit>» + «(جزء)» للصغرى المطابقة للكبرى).</summary>
    public sealed class UnitMenuEntry
    {
        public UnitMenuEntry(UnitTier tier, string unitName, string label)
        {
            Tier = tier;
            UnitName = unitName;
            Label = label;
        }

        public UnitTier Tier { get; }

        public string UnitName { get; }

        public string Label { get; }
    }
}
