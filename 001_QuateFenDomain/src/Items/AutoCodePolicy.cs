using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace QuateFen.Domain.Items
{
    /// <summary>
    /// الكود التلقائي للصنف الجديد: عدد الأصناف + أساس ثابت، مع تخطي الكودات المحجوزة
    /// محليًا والموجودة في الكتالوج.
    /// </summary>
    public static class AutoCodePolicy
    {
        /// <summary>
        /// الأساس الثابت لحساب الكود التلقائي.
        /// </summary>
        public const int CodeBase = 1000;

        /// <summary>
        /// صمام أمان ضد الحلقة اللانهائية لو كل الكودات المتتالية مشغولة.
        /// </summary>
        public const int MaxSteps = 5000;

        /// <summary>
        /// الباركودات المحجوزة محليًا (كل الحالات ما عدا الفاشلة).
        /// </summary>
        public static HashSet<string> ReservedBarcodes(
            IEnumerable<KeyValuePair<string, string>> statusAndBarcode)
        {
            var reserved = new HashSet<string>(StringComparer.Ordinal);
            if (statusAndBarcode == null) return reserved;
            foreach (var pair in statusAndBarcode)
            {
                // Status is compared trimmed and ignoring case. Barcodes are stored trimmed and
                // matched by Ordinal.
                if (string.Equals((pair.Key ?? string.Empty).Trim(),
                    "failed", StringComparison.OrdinalIgnoreCase)) continue;
                string bc = (pair.Value ?? string.Empty).Trim();
                if (bc.Length > 0) reserved.Add(bc);
            }
            return reserved;
        }

        /// <summary>
        /// أول كود من العدد + الأساس مش محجوز محليًا ومش موجود في الكتالوج.
        /// </summary>
        public static async Task<string> NextAutoCodeAsync(
            int productCount,
            ISet<string> reserved,
            Func<string, Task<bool>> existsInCatalog)
        {
            if (existsInCatalog == null) throw new ArgumentNullException(nameof(existsInCatalog));
            // Example: 250 items gives the first candidate 1250.
            int n = productCount + CodeBase;
            for (int step = 0; step < MaxSteps; step++)
            {
                string candidate = n.ToString(CultureInfo.InvariantCulture);
                // Locally reserved codes skip the catalog lookup.
                if (reserved != null && reserved.Contains(candidate)) { n++; continue; }
                if (!await existsInCatalog(candidate)) return candidate;
                n++;
            }
            // After MaxSteps tries, the next code is returned without checking, so it may be
            // taken.
            return n.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// الكود اليدوي بيتمنع لو الصنف موجود في الكتالوج الحي، أو محجوز على الجهاز
        /// ومش معروف في الكتالوج المحلي.
        /// </summary>
        public static bool BlocksManualCode(bool liveInCatalog, bool knownInCatalog, bool reserved)
        {
            // A code reserved on the device but already in the local catalog is allowed.
            return liveInCatalog || (reserved && !knownInCatalog);
        }
    }
}
