/*
 * Holds the data for UnitRangeBuilder.Build. The request carries the range together with the type,
 * area and prices, and Build copies these onto every draft. The result pairs the new drafts with
 * the codes that were skipped because they already exist.
 */
namespace QuateFen.Domain.Contracting
{
    using System.Collections.Generic;

    /// <summary>إدخال توليد النطاق: {عمارة، دور من/إلى، وحدات في الدور، نمط النوع/المساحة/السعر}.</summary>
    public sealed class UnitRangeRequest
    {
        public string Building { get; set; }
        public int FloorFrom { get; set; }
        public int FloorTo { get; set; }
        public int UnitsPerFloor { get; set; }
        public string UnitType { get; set; }
        public decimal AreaM2 { get; set; }
        public decimal SalePrice { get; set; }
        public decimal RentPrice { get; set; }
    }

    /// <summary>وحدة مرشّحة للتوليد بكودها الموحّد.</summary>
    public sealed class UnitDraft
    {
        public string Code { get; set; }
        public string Building { get; set; }
        public int Floor { get; set; }
        public int UnitNo { get; set; }
        public string UnitType { get; set; }
        public decimal AreaM2 { get; set; }
        public decimal SalePrice { get; set; }
        public decimal RentPrice { get; set; }
    }

    /// <summary>نتيجة "الفحص والتوليد": المطلوب + الاقتراحات الجديدة + الموجود فعلاً (للتخطي).</summary>
    public sealed class UnitRangeResult
    {
        /// <summary>
        /// The lists are stored as they are passed in, without copying, and are exposed only
        /// through read-only interfaces.
        /// </summary>
        public UnitRangeResult(int requested, List<UnitDraft> units, List<string> skippedExisting)
        {
            Requested = requested;
            Units = units;
            SkippedExisting = skippedExisting;
        }

        /// <summary>
        /// When Build creates the result, this counts every composed code, including the skipped
        /// ones.
        /// </summary>
        public int Requested { get; }
        public IReadOnlyList<UnitDraft> Units { get; }
        public IReadOnlyList<string> SkippedExisting { get; }
    }
}
