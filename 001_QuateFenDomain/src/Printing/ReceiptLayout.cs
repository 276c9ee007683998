using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Printing
{
    /// <summary>
    /// Pure math for the receipt page: where the columns sit, how an
    /// over-long name is squeezed into its lane, which script a string is
    /// in, how big the logo draws and where the pages break. No drawing
    /// happens here, so the most font-sensitive part of the receipt is
    /// covered by tests instead of being noticed on a customer's printer.
    /// </summary>
    public static class ReceiptLayout
    {
        /// <summary>The name column (التفاصيل) always keeps at least this much of
        /// the page, or half of it when the page is narrower than that.</summary>
        public const float MinNameWidth = 70f;
        /// <summary>Narrowest a fitted text run is squeezed to. Below this an
        /// over-long name wraps to a second line instead of turning to dots.</summary>
        public const float MinFitScale = 0.55f;

        /// <summary>
        /// These are multiplied by the font scale. Name gives 0 because it absorbs whatever width
        /// is left.
        /// </summary>
        public static float BaseWidth(ReceiptColumn c) =>
            c switch
            {
                ReceiptColumn.Index => 20f,
                ReceiptColumn.Code => 42f,
                ReceiptColumn.Unit => 35f,
                ReceiptColumn.Qty => 35f,
                ReceiptColumn.Price => 40f,
                ReceiptColumn.Total => 44f,
                _ => 0f,
            };

        /// <summary>The slots the chosen columns produce, placed against the
        /// right edge in receipt column order. التفاصيل is forced in and
        /// absorbs whatever width is left, its shrink honouring the floor.</summary>
        public static IReadOnlyList<ColumnSlot> Columns(
            IEnumerable<ReceiptColumn> columns, float width, float fontScale)
        {
            return Columns(columns, width, fontScale, null);
        }

        /// <summary>Packs the header's info cells into rows of at most two.
        /// Cells without a value are skipped; a wide cell takes a row of its
        /// own unless the cells are packed two-up.</summary>
        public static IReadOnlyList<IReadOnlyList<ReceiptInfoCell>> PackInfo(
            IEnumerable<ReceiptInfoCell> cells, bool twoUp)
        {
            // A wide cell clears the open pair, so the next cell starts a new row. A, wide W, B
            // gives [A] [W] [B]. Two-up ignores Wide: [A, W] [B].
            var rows = new List<IReadOnlyList<ReceiptInfoCell>>();
            List<ReceiptInfoCell>? pair = null;
            foreach (var cell in cells ?? Enumerable.Empty<ReceiptInfoCell>())
            {
                if (cell == null || string.IsNullOrWhiteSpace(cell.Value)) continue;
                if (!twoUp && cell.Wide)
                {
                    pair = null;
                    rows.Add(new[] { cell });
                }
                else
                {
                    if (pair == null || pair.Count == 2)
                    {
                        pair = new List<ReceiptInfoCell>(2);
                        rows.Add(pair);
                    }
                    pair.Add(cell);
                }
            }
            return rows;
        }

        /// <summary>Same layout, but a column keeps its own measured width
        /// when <paramref name="baseOverrides"/> gives one; a column with no
        /// measurement falls back to its base width.</summary>
        public static IReadOnlyList<ColumnSlot> Columns(
            IEnumerable<ReceiptColumn> columns, float width, float fontScale,
            IDictionary<ReceiptColumn, float> baseOverrides)
        {
            return Columns(columns, width, fontScale, baseOverrides, false);
        }

        /// <summary>Same layout, optionally mirrored for a left-to-right page.</summary>
        public static IReadOnlyList<ColumnSlot> Columns(
            IEnumerable<ReceiptColumn> columns, float width, float fontScale,
            IDictionary<ReceiptColumn, float> baseOverrides, bool ltr)
        {
            var rtl = ColumnsRtl(columns, width, fontScale, baseOverrides);
            if (!ltr) return rtl;

            // LTR mirrors the finished RTL layout about the page.
            return rtl.Select(s => new ColumnSlot { Column = s.Column, Width = s.Width,
                X = width - s.X - s.Width }).ToList();
        }

        private static IReadOnlyList<ColumnSlot> ColumnsRtl(
            IEnumerable<ReceiptColumn> columns, float width, float fontScale,
            IDictionary<ReceiptColumn, float> baseOverrides)
        {
            // Duplicates drop and order follows the enum value, whatever order the caller passes.
            var cols = columns.Distinct().OrderBy(c => (int)c).ToList();
            if (!cols.Contains(ReceiptColumn.Name))
            {
                cols.Add(ReceiptColumn.Name);
                cols = cols.OrderBy(c => (int)c).ToList();
            }
            // A non-positive font scale is treated as 1.
            if (fontScale <= 0) fontScale = 1f;

            var fixedW = new Dictionary<ReceiptColumn, float>();
            float used = 0f;
            foreach (var c in cols)
            {
                if (c == ReceiptColumn.Name) continue;
                // A measured width of 0 or less is ignored and the base width is used.
                var basew = baseOverrides != null && baseOverrides.TryGetValue(c, out var own) && own > 0
                    ? own : BaseWidth(c);
                fixedW[c] = basew * fontScale;
                used += fixedW[c];
            }

            // When the fixed columns would leave التفاصيل less than its floor,
            // all of them shrink by the same factor until it fits.
            float namelane = Math.Min(MinNameWidth, width * 0.5f);
            // Example: width 200, fixed columns 180, floor 70. The factor is 130/180 ≈ 0.72, so
            // the fixed columns total 130 and التفاصيل gets 70. The floor is at most half the
            // width, so the factor stays positive.
            if (width - used < namelane && used > 0)
            {
                var fit = (width - namelane) / used;
                foreach (var k in fixedW.Keys.ToList()) fixedW[k] *= fit;
                used = fixedW.Values.Sum();
            }

            // التفاصيل takes the remainder, so the slots always sum to the page width.
            fixedW[ReceiptColumn.Name] = width - used;

            // Receipt order (index .. total), packed from the right edge.
            var slots = new List<ColumnSlot>();
            // The lowest column in receipt order sits at the right edge, and each next one is
            // placed to its left.
            float right = width;
            foreach (var c in cols)
            {
                float w = fixedW[c];
                slots.Add(new ColumnSlot { Column = c, X = right - w, Width = w });
                right -= w;
            }
            return slots;
        }

        /// <summary>Horizontal factor that squeezes a run of text into a box.
        /// Never expands, and never shrinks past <see cref="MinFitScale"/> so
        /// the caller can wrap to a second line instead of going unreadable.</summary>
        public static float FitScale(float textWidth, float boxWidth)
        {
            // Example: text 100 in a box of 70 gives 0.7. In a box of 40 the ratio 0.4 is floored
            // at 0.55, so the caller must still check whether the text fits.
            if (textWidth <= 0 || boxWidth <= 0 || textWidth <= boxWidth) return 1f;
            return Math.Max(MinFitScale, boxWidth / textWidth);
        }

        public static ReceiptScript ScriptOf(string? text)
        {
            // One Arabic letter anywhere makes the whole string Arabic. Empty text counts as
            // Latin.
            if (string.IsNullOrEmpty(text)) return ReceiptScript.Latin;
            foreach (var ch in text)
            {
                if (IsArabicLetter(ch)) return ReceiptScript.Arabic;
            }
            return ReceiptScript.Latin;
        }

        // Arabic, Arabic Supplement, Presentation Forms A & B: the blocks a
        // shaped Arabic word can carry. Latin letters and digits stay Latin.
        private static bool IsArabicLetter(int c) =>
            (c >= 0x0600 && c <= 0x06FF) || (c >= 0x0750 && c <= 0x077F) ||
            (c >= 0xFB50 && c <= 0xFDFF) || (c >= 0xFE70 && c <= 0xFEFC);

        /// <summary>Font size scaled by a percentage; a percentage of zero or
        /// less keeps the base size.</summary>
        public static float FontSize(float baseSize, int scalePercent)
        {
            // Example: base 10 at 120 gives 12.
            return scalePercent > 0
                ? baseSize * scalePercent / 100f
                : baseSize;
        }

        /// <summary>Logo drawn size (mm): its measured aspect ratio, bounded by
        /// the printable width and the width the user asked for. Art taller
        /// than <paramref name="maxHeight"/> is capped there and keeps its
        /// shape; otherwise the size is unchanged.</summary>
        public static (float W, float H) LogoSize(int imgW, int imgH,
            float available, int widthPercent, float maxHeight = 0)
        {
            if (imgW <= 0 || imgH <= 0 || available <= 0)
                return (0, 0);
            // The percentage is clamped to 1..100. Example: 60 mm at 50% is 30 wide, and a 200×100
            // image gives 15 high. With maxHeight 10 it becomes 10 high and 20 wide.
            float w = available * Math.Max(1, Math.Min(100, widthPercent)) / 100f;
            float h = w * imgH / imgW;
            if (maxHeight > 0 && h > maxHeight)
            {
                h = maxHeight;
                w = h * imgW / imgH; // tall art keeps its shape — width gives
            }
            return (w, h);
        }

        /// <summary>Group row indices into pages. A row is never split: the
        /// first page reserves room for the header above the table, later
        /// pages for their own header band (shorter than the first page's
        /// full header). A single over-tall row still gets a page of its own.</summary>
        public static IReadOnlyList<IReadOnlyList<int>> Paginate(
            IReadOnlyList<float> rowHeights, float firstPageRoom, float nextPageRoom)
        {
            var pages = new List<IReadOnlyList<int>>();
            var current = new List<int>();
            float room = firstPageRoom;
            float used = 0f;
            for (int i = 0; i < rowHeights.Count; i++)
            {
                float h = rowHeights[i];
                // Breaking only when the page already holds a row keeps an over-tall row from
                // leaving an empty page behind it.
                if (current.Count > 0 && used + h > room)
                {
                    pages.Add(current);
                    current = new List<int>();
                    used = 0f;
                    room = nextPageRoom;
                }
                current.Add(i);
                used += h;
            }
            // With no rows there is still one, empty, page.
            if (current.Count > 0 || pages.Count == 0) pages.Add(current);
            return pages;
        }
    }
}
