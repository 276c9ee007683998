/*
 * Scans the caller's sale or purchase lines and flags every line whose quantity or unit price is
 * zero or below, counting each kind separately. If any line is flagged, Evaluate marks the
 * decision as needing confirmation and has BuildMessage produce the prompt text, with ReasonText
 * labelling each line. When the check is disabled or the input is null, it returns a default
 * decision that needs no confirmation.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QuateFen.Domain.Sales
{
    public sealed class ZeroLineInput
    {
        public string Name { get; set; } = "";
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public bool IsService { get; set; }
    }

    public sealed class ZeroLineOffender
    {
        public string Name { get; set; } = "";
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public bool IsService { get; set; }
        /// <summary>
        /// Derived in Evaluate: both zero gives ZeroQtyAndPrice, otherwise whichever of quantity or
        /// price is zero.
        /// </summary>
        public ZeroLineKind Kind { get; set; }
    }

    public sealed class ZeroLineDecision
    {
        /// <summary>true لما لازم نعرض سؤال التأكيد قبل الحفظ. false = نكمّل عادي.</summary>
        public bool RequiresConfirmation { get; set; }

        /// <summary>
        /// A line that is zero in both counts toward both totals. One line with quantity 0 and
        /// price 0 gives ZeroQtyCount 1 and ZeroPriceCount 1, so the two counts together can exceed
        /// Lines.Count.
        /// </summary>
        public int ZeroQtyCount { get; set; }
        public int ZeroPriceCount { get; set; }

        /// <summary>كل الأصناف اللي فيها سطر صفر، مش بس اللي ظهرت في الرسالة — عشان المستدعي يقدر يعرف التفاصيل لو احتاج.</summary>
        public IReadOnlyList<ZeroLineOffender> Lines { get; set; } = new List<ZeroLineOffender>();

        /// <summary>نص الرسالة الجاهز للعرض في رسالة تأكيد من زرين (متابعة / رجوع).</summary>
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// منطق التحذير عن أصناف سطرها صفر في الفاتورة (كمية صفر أو سعر صفر فقط،
    /// أو الاتنين معاً).
    ///
    /// الدالة نقية: اللي بيستدعيها بيمرر بيانات خام وميلزمش اتصال بقاعدة بيانات.
    /// </summary>
    public static class ZeroLineSalePolicy
    {
        public static ZeroLineDecision Evaluate(IEnumerable<ZeroLineInput> lines, bool enabled, ZeroLineDocumentKind kind = ZeroLineDocumentKind.Sales)
        {
            var d = new ZeroLineDecision();
            if (!enabled || lines == null)
                return d;

            var offenders = new List<ZeroLineOffender>();
            int qtyCount = 0, priceCount = 0;

            foreach (var l in lines)
            {
                // Null entries are skipped, so they never appear as offenders.
                if (l == null) continue;
                // The test is <= 0, so a negative value such as quantity -2 is flagged the same as
                // zero.
                bool qtyZero = l.Quantity <= 0m;
                bool priceZero = l.UnitPrice <= 0m;
                if (!qtyZero && !priceZero) continue;

                if (qtyZero) qtyCount++;
                if (priceZero) priceCount++;

                offenders.Add(new ZeroLineOffender
                {
                    Name = string.IsNullOrWhiteSpace(l.Name) ? "(صنف بلا اسم)" : l.Name,
                    Quantity = l.Quantity,
                    UnitPrice = l.UnitPrice,
                    IsService = l.IsService,
                    Kind = qtyZero && priceZero ? ZeroLineKind.ZeroQtyAndPrice
                         : qtyZero ? ZeroLineKind.ZeroQuantity
                         : ZeroLineKind.ZeroPrice
                });
            }

            // With no offenders, the default decision keeps RequiresConfirmation false, the counts
            // at zero and Lines empty.
            if (offenders.Count == 0)
                return d;

            d.RequiresConfirmation = true;
            d.Lines = offenders;
            d.ZeroQtyCount = qtyCount;
            d.ZeroPriceCount = priceCount;
            d.Message = BuildMessage(offenders, kind);
            return d;
        }

        /// <summary>نص الرسالة اللي بيظهر في نافذة التأكيد، حسب نوع الفاتورة (بيع أو شراء).</summary>
        private static string BuildMessage(IReadOnlyList<ZeroLineOffender> offenders, ZeroLineDocumentKind kind)
        {
            var inv = CultureInfo.InvariantCulture;
            var sb = new StringBuilder();
            // Any kind other than Purchases, including the default Sales, uses the generic invoice
            // wording.
            string documentName = kind == ZeroLineDocumentKind.Purchases ? "فاتورة الشراء" : "الفاتورة";
            sb.Append(offenders.Count == 1
                ? "فيه صنف في " + documentName + " بقيمة **صفر**:"
                : "فيه " + offenders.Count.ToString(inv) + " أصناف في " + documentName + " بقيمة **صفر**:");
            sb.Append("\n\n");

            // At most ten lines are listed. With 13 offenders, ten bullets are printed and the
            // line below adds a note about the remaining 3.
            foreach (var o in offenders.Take(10))
            {
                sb.Append("  • ").Append(o.Name);
                if (o.IsService) sb.Append(" (خدمة)");
                sb.Append("  —  كمية ").Append(o.Quantity.ToString("0.##", inv))
                  .Append(" · سعر ").Append(o.UnitPrice.ToString("0.##", inv))
                  .Append("  (").Append(ReasonText(o.Kind)).Append(")\n");
            }

            if (offenders.Count > 10)
                sb.Append("  … و").Append((offenders.Count - 10).ToString(inv)).Append(" صنف آخر\n");

            sb.Append("\nتحب تكمّل الحفظ؟ (متابعة)");
            sb.Append("\nأو ارجع للسلة عشان تعدّل الكمية أو السعر (رجوع).");
            return sb.ToString();
        }

        private static string ReasonText(ZeroLineKind kind)
        {
            switch (kind)
            {
                case ZeroLineKind.ZeroQuantity: return "الكمية صفر";
                case ZeroLineKind.ZeroPrice: return "السعر صفر";
                // The default branch covers ZeroQtyAndPrice and any other enum value.
                default: return "الكمية والسعر صفر";
            }
        }
    }
}
