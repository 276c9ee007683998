using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuateFen.Domain.Ecommerce
{
    /// <summary>
    /// بيانات الصنف المصدرية لمحرر قائمة المتجر الإلكتروني (plan-catalog-and-store.md §2.8.3).
    /// ما بيدخلش Sql/DB خالص: المصدر بيتبني برا وبيتبعت لهنا، والمسودة بترجع جيسون جاهز لـ
    /// <c>SP_ECOM_LISTINGS_UPSERT</c>: الـAttrs بتتشال منها المفاتيح الفاضية قبل التسلسل بـNewtonsoft.
    /// </summary>
    public class EcomProductSource
    {
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public decimal Price { get; set; }
        public string Barcode { get; set; }
        public string Color { get; set; }
        public string Size { get; set; }
        public string GroupName { get; set; }
        public decimal StockTotal { get; set; }
        public bool HasImage { get; set; }
    }

    /// <summary>مسودة إعلان قائمة المتجر — اسماء <c>NameAr</c>/<c>NameEn</c> والباقي زي العقد بالظبط.</summary>
    public class EcomListingDraft
    {
        public int LocalProductId { get; set; }
        public string NameAr { get; set; }
        public string NameEn { get; set; }
        public string DescAr { get; set; }
        public string DescEn { get; set; }
        public string Category { get; set; }
        public string Barcode { get; set; }
        public decimal Price { get; set; }
        public decimal? ComparePrice { get; set; }
        public decimal StockQty { get; set; }
        public bool Published { get; set; } = true;
        public bool Featured { get; set; }
        public Dictionary<string, string> Attrs { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// بناء المسودة من بيانات الصنف المصدرية (<see cref="EcomProductSource"/>):
        /// الاسم/السعر/الباركود/القسم/الكمية بيتسحبوا حرفياً، واللون والمقاس بيدخلوا
        /// <c>Attrs["finish"/"size"]</c> لو موجودين.
        /// </summary>
        public static EcomListingDraft FromProduct(EcomProductSource p)
        {
            // A null source throws here. Null strings become empty rather than null.
            var d = new EcomListingDraft
            {
                LocalProductId = p.ProductId,
                NameAr = (p.Name ?? "").Trim(),
                NameEn = (p.Name2 ?? "").Trim(),
                Price = p.Price,
                Barcode = (p.Barcode ?? "").Trim(),
                Category = (p.GroupName ?? "").Trim(),
                StockQty = p.StockTotal,
            };
            if (!string.IsNullOrWhiteSpace(p.Color))
            {
                // Color is stored under "finish", not "color".
                d.Attrs["finish"] = p.Color.Trim();
            }
            if (!string.IsNullOrWhiteSpace(p.Size))
            {
                d.Attrs["size"] = p.Size.Trim();
            }
            return d;
        }

        /// <summary>
        /// حراسة المسودة قبل الإرسال — الاسم والسعر مطلوبان، وسعر «قبل الخصم» لو محدد لازم
        /// يبقى أكبر من السعر، والاسم مايزيدش عن 200 حرف.
        /// </summary>
        public List<string> Validate()
        {
            var p = new List<string>();
            if (string.IsNullOrWhiteSpace(NameAr))
            {
                p.Add("الاسم مطلوب — اكتب اسم المنتج على الموقع.");
            }
            if (Price <= 0m)
            {
                p.Add("السعر لازم يبقى أكبر من صفر.");
            }
            // A zero or missing compare price means no discount, so it isn't checked.
            if (ComparePrice.HasValue && ComparePrice.Value > 0m && ComparePrice.Value <= Price)
            {
                p.Add("سعر «قبل الخصم» لازم يبقى أكبر من السعر.");
            }
            // The length is checked before trimming, so surrounding spaces count toward the 200.
            if ((NameAr ?? "").Length > 200)
            {
                p.Add("الاسم أطول من 200 حرف.");
            }
            return p;
        }

        /// <summary>
        /// مجموعة المفاتيح المعتمدة في <see cref="Attrs"/> (بالإنجليزي على الشبكة): عدد اللمبات (bulbs)،
        /// الخامة (material)، التشطيب (finish)، اللون (color)، المقاس (size)، الطول (height_cm)،
        /// القطر (diameter_cm)، الستايل (style)، الغرفة (room)، نوع اللمبة (bulb_type)،
        /// الضمان (warranty)، بلد المنشأ (origin).
        /// </summary>
        public static readonly string[] AttrKeys = new[]
        {
            "bulbs", "material", "finish", "color", "size", "height_cm", "diameter_cm", "style", "room", "bulb_type", "warranty", "origin",
        };

        /// <summary>
        /// جيسون جاهز لـ<c>SP_ECOM_LISTINGS_UPSERT</c> — من <see cref="Attrs"/> بيدخل بس مفاتيح
        /// <see cref="AttrKeys"/> اللي ليها قيمة غير فاضية، متشالة المسافات من الطرفين.
        /// </summary>
        public string ToServerJson()
        {
            var attrs = new Dictionary<string, string>();
            foreach (var k in AttrKeys)
            {
                // Keys outside AttrKeys are dropped, and so are blank values; attrs may go out
                // empty.
                if (Attrs.TryGetValue(k, out var v) && !string.IsNullOrWhiteSpace(v))
                {
                    attrs[k] = v.Trim();
                }
            }
            // Names and category are trimmed here, but descriptions and barcode are sent as is.
            // compare_price serializes as null when not set.
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["name_ar"] = (NameAr ?? "").Trim(),
                ["name_en"] = (NameEn ?? "").Trim(),
                ["desc_ar"] = DescAr ?? "",
                ["desc_en"] = DescEn ?? "",
                ["category"] = (Category ?? "").Trim(),
                ["barcode"] = Barcode ?? "",
                ["price"] = Price,
                ["compare_price"] = ComparePrice,
                ["stock_qty"] = StockQty < 0m ? 0m : StockQty,
                ["published"] = Published,
                ["featured"] = Featured,
                ["attrs"] = attrs,
            });
        }
    }
}
