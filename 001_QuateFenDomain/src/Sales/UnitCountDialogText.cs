/*
 * Builds the texts for the sale flow's units-count prompt and turns typed input into a validated
 * count. Title, CountLabel and Info trim the unit name and pass wording to UnitTierPolicy.
 * TryReadCount runs Normalize, parses with PriceInputResolver, then lets CartUnitPolicy reject the
 * value, reporting whichever step fails first.
 */
using System;
using System.Globalization;
using System.Text;
using QuateFen.Domain.Validators;

namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// Pure-logic side of the sale flow's "العدد ×" units prompt: the Arabic
    /// strings and the digits/keypad normalisation.
    /// </summary>
    public static class UnitCountDialogText
    {
        public const string ParseError = "اكتب العدد بالأرقام (مثال: 7 أو 2.5).";

        const string Sep = "  ·  ";

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Title(string unitName) =>
            QuateFen.Domain.Items.UnitTierPolicy.SellByLabel((unitName ?? string.Empty).Trim());

        public static string CountLabel(string unitName) =>
            "العدد (" + (unitName ?? string.Empty).Trim() + ") :";

        public static string Info(string unitName, decimal unitPrice, QuateFen.Domain.Items.UnitTiers tiers, decimal? availableInUnit)
        {
            var u = (unitName ?? string.Empty).Trim();
            // A non-positive price shows a fixed text instead of a price figure. The tier summary
            // and stock segments are appended after it either way.
            var line = unitPrice > 0m
                ? "سعر " + QuateFen.Domain.Items.UnitTierPolicy.Definite(u) + " " + unitPrice.ToString("0.##", Inv) + " ج"
                : "سعر السطر بيفضل زي ما هو";

            var cumulative = QuateFen.Domain.Items.UnitTierPolicy.TierSummary(tiers);
            if (!string.IsNullOrWhiteSpace(cumulative))
                line += Sep + cumulative;

            // Stock is floored to whole units, so 7.8 shows as 7, and the segment is left out when
            // the value is null, zero or negative.
            if (availableInUnit.HasValue && availableInUnit.Value > 0m)
                line += "  ·  المتاح حوالي " + Math.Floor(availableInUnit.Value).ToString("0", Inv) + " " + u;

            return line;
        }

        public static string Total(decimal count, decimal unitPrice)
        {
            // Example: count 2.5 at price 40 gives "2.5 × 40 = 100.00". Either value at or below
            // zero yields an empty string.
            if (count <= 0m || unitPrice <= 0m) return string.Empty;
            return "الإجمالي = " + count.ToString("0.##", Inv) + " × " + unitPrice.ToString("0.##", Inv)
                + " = " + (count * unitPrice).ToString("0.00", Inv) + " ج";
        }

        public static string Normalize(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
            {
                // Arabic-Indic and Extended Arabic-Indic digits map by offset to ASCII, so "٢٫٥"
                // becomes "2.5". The Arabic decimal separator and Arabic comma become '.', and the
                // Arabic thousands separator is dropped, so "١٬٢٠٠" becomes "1200".
                if (ch >= '\u0660' && ch <= '\u0669') sb.Append((char)('0' + (ch - 0x0660)));
                else if (ch >= '\u06F0' && ch <= '\u06F9') sb.Append((char)('0' + (ch - 0x06F0)));
                else if (ch == '\u066B' || ch == '\u060C') sb.Append('.');
                else if (ch == '\u066C') { /* skip */ }
                else sb.Append(ch);
            }
            return sb.ToString().Trim();
        }

        public static bool TryReadCount(string text, out decimal count, out string error)
        {
            // The out values are reset first, so a failed read always leaves count at 0.
            count = 0m;
            error = null;
            if (!PriceInputResolver.TryParse(Normalize(text), out var c))
            {
                error = ParseError;
                return false;
            }
            // ValidateCount returns null for an acceptable count. Otherwise its text is passed
            // through as the error.
            var msg = CartUnitPolicy.ValidateCount(c);
            if (msg != null)
            {
                error = msg;
                return false;
            }
            count = c;
            return true;
        }
    }
}
