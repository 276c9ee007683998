using System;

namespace QuateFen.Domain.Branches
{
    /// <summary>
    /// نصوص العرض اللي بيتولدوا من كود الخطأ اللي بيرجعه السيرفر:
    /// تحويل الكود ورقم الحالة للمفتاح التعريبي بتاع كل خطأ متوقع، ودمج الرأس
    /// مع رسالة السيرفر للي مالوش مفتاح متوقع هنا.
    /// </summary>
    public static class BranchErrorText
    {
        /// <summary>
        /// المفتاح التعريبي اللي الشاشة هتعرضه بدل رسالة السيرفر الخام (429/rate_limited
        /// -> BRW_Busy، 401 -> BRW_Unauthorized)، وnull لما مفيش مفتاح متوقع =
        /// الشاشة تجمع الرأس والرسالة زي ما السيرفر بعتهم.
        /// </summary>
        public static string KeyFor(int status, string code)
        {
            // Status 429 and the rate_limited code map to the same key. A code match alone is
            // enough, whatever the status is.
            if (status == 429 || code == "rate_limited") return "BRW_Busy";
            if (status == 401) return "BRW_Unauthorized";
            return null;
        }

        /// <summary>
        /// بيدمج الرأس مع رسالة السيرفر بمسافة واحدة بينهم، ومن غير مسافة زايدة
        /// لو واحد منهم فاضي.
        /// </summary>
        public static string Join(string prefix, string message)
        {
            // Only the trailing end of the prefix is trimmed, so any leading spacing is kept.
            string p = (prefix ?? string.Empty).TrimEnd();
            string m = (message ?? string.Empty).Trim();
            if (p.Length == 0) return m;
            if (m.Length == 0) return p;
            return p + " " + m;
        }
    }
}
