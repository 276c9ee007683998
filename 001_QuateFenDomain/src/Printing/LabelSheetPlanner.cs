using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Printing
{
    /// <summary>
    /// How a sheet of identical labels is built and cut. Pure — no WPF — so the geometry
    /// and the paging are testable headlessly.
    /// </summary>
    public static class LabelSheetPlanner
    {
        /// <summary>Hard ceiling on stacked labels per sheet; 0/less collapses to one.</summary>
        public const int MaxSlots = 4;

        /// <summary>Upper bound on the repeat count of one copy job.</summary>
        public const int MaxRepeat = 999;

        /// <summary>
        /// Clamps to 1..MaxSlots, so a caller never divides by zero or stacks more than four
        /// labels.
        /// </summary>
        public static int NormalizeSlots(int asked) => asked < 1 ? 1 : asked > MaxSlots ? MaxSlots : asked;

        public static int PageCount(int totalLabels, int slots)
        {
            // No labels means no pages, even when the slot count is invalid.
            if (totalLabels <= 0) return 0;
            var n = NormalizeSlots(slots);
            // Ceiling division: 7 labels on 3 slots gives 3 pages.
            return (totalLabels + n - 1) / n;
        }

        /// <summary>
        /// Label slots grouped into sheets of at most NormalizeSlots(slots); the last sheet
        /// may hold fewer. Each entry is the label (stock position) printed in a slot;
        /// callers read copies from their own list at that index.
        /// </summary>
        public static IReadOnlyList<int[]> Pages(IReadOnlyList<int> copiesPerItem, int slots)
        {
            var result = new List<int[]>();
            if (copiesPerItem == null) return result;
            var n = NormalizeSlots(slots);
            var page = new List<int>(n);
            for (var label = 0; label < copiesPerItem.Count; label++)
            {
                // Zero or negative copies add nothing because the inner loop never runs.
                var remaining = copiesPerItem[label];
                for (var i = 0; i < remaining; i++)
                {
                    page.Add(label);
                    if (page.Count == n)
                    {
                        // ToArray copies the sheet before Clear, so each page keeps its own array.
                        result.Add(page.ToArray());
                        page.Clear();
                    }
                }
            }
            // The partial last sheet is kept; it is added only when it holds at least one label.
            if (page.Count > 0) result.Add(page.ToArray());
            return result;
        }

        /// <summary>Carved label height = printable height / slots. DIPs, any unit base.</summary>
        public static double SlotHeight(double areaHeight, int slots) => areaHeight / NormalizeSlots(slots);

        /// <summary>Printable rectangle inside the cut box, already shifted by edge insets.</summary>
        public struct Box
        {
            public double Left;
            public double Top;
            public double Width;
            public double Height;
        }

        /// <summary>
        /// Printable area inside the label cut box. When Width/Height > 0 that box is the
        /// exact stock shape; otherwise the strip gets a uniform 3% edge reserve.
        /// </summary>
        public static Box PrintBox(
            double pageWidth, double pageHeight,
            double originX, double originY, double extentW, double extentH,
            double insetLeft, double insetRight)
        {
            double left, top, width, height;
            if (!double.IsNaN(originX) && !double.IsNaN(originY) && !double.IsNaN(extentW)
                && !double.IsNaN(extentH) && extentW > 0 && extentH > 0)
            {
                // Configured stock is already the printable shape — no second 3% skin.
                left = originX;
                top = originY;
                width = extentW;
                height = extentH;
            }
            else
            {
                // The reserve is 3% of the width on each side, rounded to 4 places; e.g. width 300
                // gives 9 left and right and a width of 282.
                var reserve = Math.Round(pageWidth * 0.03, 4);
                left = reserve;
                top = 0;
                width = pageWidth - reserve * 2;
                height = pageHeight;
            }

            // Negative insets count as 0 so they never widen the box.
            var l = insetLeft < 0 ? 0 : insetLeft;
            var r = insetRight < 0 ? 0 : insetRight;
            // The width is kept at least 1 so heavy insets never produce a zero or negative box.
            return new Box
            {
                Left = left + l,
                Top = top,
                Width = Math.Max(1, width - l - r),
                Height = height
            };
        }

        /// <summary>1 mm in WPF DIPs (96 DPI).</summary>
        public static double MmToDip(double mm) => mm * 96.0 / 25.4;

        /// <summary>
        /// One physical print job: one sheet layout, fed <see cref="Repeat"/> times.
        /// </summary>
        public struct CopyJob
        {
            /// <summary>One stock index per slot.</summary>
            public int[] Labels;

            /// <summary>Identical copies of this sheet.</summary>
            public int Repeat;
        }

        /// <summary>
        /// Split "many copies of a few labels" into jobs the driver accepts.
        /// With S slots: each label fills whole sheets of its own (repeat capped at <see cref="MaxRepeat"/>
        /// per job), then the remainders (copies mod S) are packed together onto shared sheets.
        /// E.g. A B C ×7 on 3 slots: A A A ×2, B B B ×2, C C C ×2, then A B C ×1.
        /// E.g. 7 labels on 1 slot streams as Repeat=7.
        /// </summary>
        public static IReadOnlyList<CopyJob> CopyJobs(IReadOnlyList<int> copiesPerItem, int slots)
        {
            var jobs = new List<CopyJob>();
            if (copiesPerItem == null) return jobs;
            var stripeSlots = NormalizeSlots(slots);
            // The array has one slot per item, so Pages can index remainders by the same stock
            // position.
            var remainders = new int[copiesPerItem.Count];

            // Pass 1 — full sheets of a single label.
            for (var idx = 0; idx < copiesPerItem.Count; idx++)
            {
                var copies = copiesPerItem[idx];
                if (copies <= 0) continue;
                // E.g. 7 copies on 3 slots: 2 full sheets and a remainder of 1.
                var full = copies / stripeSlots;
                remainders[idx] = copies % stripeSlots;
                if (full == 0) continue;
                // The stripe is built once per label and cloned for each job, so jobs never share
                // an array.
                var stripe = new int[stripeSlots];
                for (var i = 0; i < stripeSlots; i++) stripe[i] = idx;
                while (full > 0)
                {
                    // Anything above MaxRepeat is split across jobs: 2500 full sheets become 999,
                    // 999 and 502.
                    var n = full > MaxRepeat ? MaxRepeat : full;
                    jobs.Add(new CopyJob { Labels = (int[])stripe.Clone(), Repeat = n });
                    full -= n;
                }
            }

            // Pass 2 — remainders packed only with each other.
            foreach (var page in Pages(remainders, stripeSlots))
                jobs.Add(new CopyJob { Labels = page, Repeat = 1 });

            return jobs;
        }
    }
}
