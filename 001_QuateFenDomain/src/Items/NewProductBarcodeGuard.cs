/*
 * Decides whether a new item's barcode may be used. Only a non-blank barcode is checked. It counts
 * as taken when any supplied store-id/flag pair has a store other than ExcludedStoreId and a false
 * flag. RejectMessage builds the Arabic refusal text around the trimmed barcode.
 */
using System.Collections.Generic;

namespace QuateFen.Domain.Items
{
    /// <summary>
    /// فحص عدم تكرار الباركود للصنف الجديد: الباركود مرفوض لو موجود على كونكتور
    /// غير المستثنى وقيمته false.
    /// </summary>
    public static class NewProductBarcodeGuard
    {
        public const int ExcludedStoreId = 7;

        public static bool ShouldCheck(string barcode)
        {
            return !string.IsNullOrWhiteSpace(barcode);
        }

        public static bool IsTaken(IEnumerable<KeyValuePair<int, bool>> existingConnectors)
        {
            // Null input counts as not taken, and so does an empty sequence.
            if (existingConnectors == null) return false;
            foreach (var item in existingConnectors)
                if (item.Key != ExcludedStoreId && !item.Value) return true;
            return false;
        }

        public static string RejectMessage(string barcode)
        {
            return "الصنف موجود بالفعل أدخل باركود أخر — الباركود " + (barcode ?? string.Empty).Trim() + " مستخدم لصنف تاني على الكمبيوتر.";
        }
    }
}
