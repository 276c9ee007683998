using System;

namespace QuateFen.Domain.Printing
{
    public static class ReceiptNumbers
    {
        /// <summary>
        /// Whole-number display: strips a trailing ".00" ONLY when every digit before it is an
        /// integer digit ("124.00" → "124"; "124.50", "12.0", "guid-1.00x" untouched).
        /// </summary>
        public static string HideZeroDecimals(string s)
        {
            // Anything shorter than four characters, such as ".00", is returned unchanged.
            if (string.IsNullOrEmpty(s) || !s.EndsWith(".00", StringComparison.Ordinal) || s.Length < 4) return s;
            var head = s.Substring(0, s.Length - 3);
            var start = head[0] == '-' ? 1 : 0;
            // A bare "-.00" is returned unchanged.
            if (start >= head.Length) return s;
            for (var i = start; i < head.Length; i++)
                if (head[i] < '0' || head[i] > '9') return s;
            return head;
        }
    }
}
