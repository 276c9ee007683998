/*
 * Checks an item-edit message before it is sent. It rejects, in this order, a missing message or
 * product id, a blank name, negative prices or quantities, a discount outside 0 to 100, and a
 * mismatch between the barcode the sender loaded and the current one. It then lists which fields
 * were supplied. The first failure returns at once. Success carries the names of the supplied
 * fields.
 */
using System.Collections.Generic;
using QuateFen.Domain.DTOs;

namespace QuateFen.Domain.Items
{
    /// <summary>
    /// التحقق من رسالة تعديل الصنف قبل ما تتبعت للسيرفر — اسم فاضي، أسعار سالبة،
    /// خصم خارج 0..100، باركود اتغيّر، أو مفيش أي حقل متغيّر خالص.
    /// </summary>
    public static class ItemEditPolicy
    {
        /// <summary>
        /// A valid result carries ChangedFields and a null Reason. A failed one carries an Arabic
        /// Reason and keeps the empty default list.
        /// </summary>
        public sealed class Result
        {
            public bool IsValid { get; set; }
            public string Reason { get; set; }
            public List<string> ChangedFields { get; set; } = new List<string>();

            public static Result Ok(List<string> changed) =>
                new Result { IsValid = true, ChangedFields = changed };
            public static Result Fail(string reason) =>
                new Result { IsValid = false, Reason = reason };
        }

        /// <summary>
        /// currentBarcode is optional. When it or ExpectedBarcode is blank, the barcode comparison
        /// is skipped.
        /// </summary>
        public static Result Validate(EditItemRequestMessage m, string currentBarcode = null)
        {
            if (m == null) return Result.Fail("رسالة فاضية.");
            if (m.ProductId <= 0) return Result.Fail("رقم الصنف مطلوب.");
            // A null Name means the name is not being edited. Only a name that is supplied but
            // blank fails.
            if (m.Name != null && string.IsNullOrWhiteSpace(m.Name))
                return Result.Fail("اسم الصنف ماينفعش يكون فاضي.");

            // Values are checked in this order, and the first negative one names its own label in
            // the message. Null values are skipped. Discount is kept out because it has its own
            // range check.
            foreach (var v in new[]
            {
                new { Key = "التكلفة", V = m.FullExport },
                new { Key = "سعر البيع", V = m.Price },
                new { Key = "سعر القطاعي", V = m.RetailPrice },
                new { Key = "سعر المستهلك", V = m.ConsumerPrice },
                new { Key = "سعر الجملة", V = m.PriceCash },
                new { Key = "حد الطلب", V = m.Demandlimit },
                new { Key = "العدد في العبوة", V = m.QtyInQty },
                new { Key = "عدد الوسطى داخل الكبرى", V = m.MidInBig },
                new { Key = "سعر بيع الوسطى", V = m.PriceMid },
            })
            {
                if (v.V.HasValue && v.V.Value < 0m)
                    return Result.Fail(v.Key + " ماينفعش يكون بالسالب.");
            }

            // Both ends are allowed, so 0 and 100 pass while 100.01 or −0.5 fail.
            if (m.Discount.HasValue && (m.Discount.Value < 0m || m.Discount.Value > 100m))
                return Result.Fail("الخصم لازم يكون بين 0 و100.");

            // الباركود اللي الموبايل كان محمّله لازم يطابق اللي في قاعدة البيانات دلوقتي.
            if (!string.IsNullOrWhiteSpace(m.ExpectedBarcode) && !string.IsNullOrWhiteSpace(currentBarcode)
                && !string.Equals(m.ExpectedBarcode.Trim(), currentBarcode.Trim(), System.StringComparison.Ordinal))
                return Result.Fail("بيانات الصنف اتغيّرت على الكمبيوتر — حدّث الكتالوج وحاول تاني.");

            var changed = new List<string>();
            // A field counts as changed when it was supplied (non-null), not when it differs from
            // the stored value. ExpectedBarcode is never listed.
            if (m.Name != null) changed.Add(nameof(m.Name));
            if (m.Barcode != null) changed.Add(nameof(m.Barcode));
            if (m.Color != null) changed.Add(nameof(m.Color));
            if (m.Marka != null) changed.Add(nameof(m.Marka));
            if (m.TypeQty != null) changed.Add(nameof(m.TypeQty));
            if (m.FullExport.HasValue) changed.Add(nameof(m.FullExport));
            if (m.Price.HasValue) changed.Add(nameof(m.Price));
            if (m.RetailPrice.HasValue) changed.Add(nameof(m.RetailPrice));
            if (m.ConsumerPrice.HasValue) changed.Add(nameof(m.ConsumerPrice));
            if (m.PriceCash.HasValue) changed.Add(nameof(m.PriceCash));
            if (m.Discount.HasValue) changed.Add(nameof(m.Discount));
            if (m.Demandlimit.HasValue) changed.Add(nameof(m.Demandlimit));
            if (m.QtyInQty.HasValue) changed.Add(nameof(m.QtyInQty));
            if (m.MidInBig.HasValue) changed.Add(nameof(m.MidInBig));
            if (m.PriceMid.HasValue) changed.Add(nameof(m.PriceMid));

            // A message carrying only ProductId and ExpectedBarcode ends here.
            if (changed.Count == 0)
                return Result.Fail("مفيش أي تعديل — غيّر حاجة الأول.");

            return Result.Ok(changed);
        }
    }
}
