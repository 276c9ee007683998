/*
 * Turns a range of floors and units per floor into draft units coded building-floor-unit, and sets
 * aside any code already in the given list. Validate checks a request and returns one Arabic
 * message or null. Build runs Validate first and throws on any message, so a screen should call
 * Validate before calling Build. Codes are compared after trimming and without regard to case,
 * both in SameCode and in the set that Build keeps, so " A-3-7 " and "a-3-7" count as the same
 * unit.
 */
namespace QuateFen.Domain.Contracting
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// نطاق الوحدات — منطق صافي 100% للتوليد
    /// ولتوحيد الكود (الوحدة = العمارة + الدور + رقم الشقة).
    /// الوحدات الموجودة فعلاً بتفضل زي ما هي (التوليد لا يحذف ولا يعدّل وحدة موجودة).
    /// </summary>
    public static class UnitRangeBuilder
    {
        /// <summary>
        /// Validate caps the product of floor count and units per floor at this value. For example,
        /// floors 0 to 9 with 50 units each (500) passes, but 51 units each (510) is rejected.
        /// </summary>
        public const int MaxUnitsPerRun = 500;
        public const int MaxUnitsPerFloor = 100;
        public const int MaxFloor = 200;
        public const int MaxBuildingLength = 20;
        public const int MaxCodeLength = 40;

        /// <summary>توحيد الكود للمقارنة: إزالة المسافات من الطرفين.</summary>
        public static string NormalizeCode(string code)
        {
            // A null code becomes empty, so callers need no null check. Only the outer whitespace
            // goes; inner spaces stay part of the code.
            return (code ?? string.Empty).Trim();
        }

        /// <summary>تطابق الكود بعد التوحيد من غير حساسية لحالة الحروف.</summary>
        public static bool SameCode(string a, string b)
        {
            string x = NormalizeCode(a);
            string y = NormalizeCode(b);
            // An empty code never matches anything, not even another empty code.
            if (x.Length == 0 || y.Length == 0) return false;
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>تركيب كود الوحدة: العمارة-الدور-رقم الوحدة (من غير العمارة لو فاضية).</summary>
        public static string ComposeCode(string building, int floor, int unitNo)
        {
            string b = NormalizeCode(building);
            // The invariant culture keeps the numbers in ASCII digits whatever the machine's
            // culture. For example, building "A", floor 3 and unit 7 give "A-3-7", and an empty
            // building gives "3-7".
            string core = floor.ToString(System.Globalization.CultureInfo.InvariantCulture)
                          + "-" + unitNo.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return b.Length == 0 ? core : (b + "-" + core);
        }

        /// <summary>يعيد سطر الخطأ العربي لو الكود فاضي أو أطول من المسموح، وإلا null.</summary>
        public static string ValidateCode(string code)
        {
            string c = NormalizeCode(code);
            if (c.Length == 0) return "اكتب كود الوحدة.";
            if (c.Length > MaxCodeLength)
                return "كود الوحدة أطول من " + MaxCodeLength.ToString(System.Globalization.CultureInfo.InvariantCulture) + " حرف.";
            return null;
        }

        public static string Validate(UnitRangeRequest r)
        {
            if (r == null) return "بيانات النطاق ناقصة.";
            // The checks run in order and return on the first failure, so only one message is
            // reported at a time.
            if (NormalizeCode(r.Building).Length > MaxBuildingLength)
                return "اسم العمارة أطول من " + MaxBuildingLength.ToString(System.Globalization.CultureInfo.InvariantCulture) + " حرف.";
            if (r.FloorFrom < 0 || r.FloorTo < 0) return "رقم الدور مينفعش يبقى بالسالب (الأرضي = 0).";
            if (r.FloorFrom > r.FloorTo) return "«من دور» لازم يكون أصغر من أو يساوي «إلى دور».";
            if (r.FloorTo > MaxFloor)
                return "أعلى رقم دور مقبول " + MaxFloor.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".";
            if (r.UnitsPerFloor < 1) return "عدد الوحدات في الدور لازم يكون 1 على الأقل.";
            if (r.UnitsPerFloor > MaxUnitsPerFloor)
                return "عدد الوحدات في الدور أكبر من " + MaxUnitsPerFloor.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".";
            if (r.AreaM2 < 0) return "المساحة مينفعش تبقى بالسالب.";
            if (r.SalePrice < 0) return "سعر البيع مينفعش يبقى بالسالب.";
            if (r.RentPrice < 0) return "الإيجار مينفعش يبقى بالسالب.";
            // This check runs only after the earlier ones have held floors to 0..200 and units to
            // 1..100. For example, floors 0 to 5 with 100 per floor gives 6 × 100 = 600, which is
            // over 500 and is rejected.
            long candidates = (long)(r.FloorTo - r.FloorFrom + 1) * r.UnitsPerFloor;
            if (candidates > MaxUnitsPerRun)
                return "النطاق ده " + candidates.ToString(System.Globalization.CultureInfo.InvariantCulture)
                     + " وحدة — أقصى عدد في المرة الواحدة "
                     + MaxUnitsPerRun.ToString(System.Globalization.CultureInfo.InvariantCulture) + ". قسّمه على أكتر من مرة.";
            return null;
        }

        /// <summary>
        /// يبني الوحدات المرشّحة من النطاق ويفصل الموجود (تطابق الكود بعد التوحيد).
        /// يرمي ArgumentNullException/ArgumentException عند بيانات غلط عشان الشاشة تتحقق مسبقًا.
        /// </summary>
        public static UnitRangeResult Build(UnitRangeRequest r, IEnumerable<string> existingCodes)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            string error = Validate(r);
            if (error != null) throw new ArgumentException(error, nameof(r));

            // The set is seeded with the trimmed existing codes, and blank entries are dropped.
            // Every generated code is also added to it, so the same code cannot be produced twice
            // in one run.
            HashSet<string> existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (existingCodes != null)
            {
                foreach (string raw in existingCodes)
                {
                    string code = NormalizeCode(raw);
                    if (code.Length > 0) existing.Add(code);
                }
            }

            string building = NormalizeCode(r.Building);
            // A null type becomes empty and is then copied unchanged onto every draft.
            string type = (r.UnitType ?? string.Empty).Trim();
            List<UnitDraft> units = new List<UnitDraft>();
            List<string> skipped = new List<string>();
            int requested = 0;
            for (int floor = r.FloorFrom; floor <= r.FloorTo; floor++)
            {
                for (int n = 1; n <= r.UnitsPerFloor; n++)
                {
                    // Skipped codes are counted too, so Requested always equals the number of new
                    // drafts plus the number of skipped codes.
                    requested++;
                    string code = ComposeCode(building, floor, n);
                    if (!existing.Add(code))          // Add=false → موجودة فعلاً: مانوّلهاش (إضافة جزئية)
                    {
                        skipped.Add(code);
                        continue;
                    }
                    units.Add(new UnitDraft
                    {
                        Code = code,
                        Building = building,
                        Floor = floor,
                        UnitNo = n,
                        UnitType = type,
                        AreaM2 = r.AreaM2,
                        SalePrice = r.SalePrice,
                        RentPrice = r.RentPrice,
                    });
                }
            }
            return new UnitRangeResult(requested, units, skipped);
        }
    }
}
