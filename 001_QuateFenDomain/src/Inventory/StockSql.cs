namespace QuateFen.Domain.Inventory
{
    /// <summary>
    /// مانع المخزن السالب — أي خصم من المخزن الحي بيعدي من UPDATE مشروط بإن `Amount` يكفي
    /// (صف متأثر واحد = تم؛ 0 = رصيد ناقص أو صف اتمسح — والاستدعاءات مسؤولة عن الفرق ده).
    /// </summary>
    public static class StockSql
    {
        /// <summary>الفرق المقبول نتيجة تقريب الأرقام العشرية (0.000001).</summary>
        public static readonly decimal Tolerance = 0.000001m;

        /// <summary>
        /// الخصم الوحيد المسموح به للمخزن الحي — parameter-bound (@p0 = الكمية، @p1 = ID الصف):
        /// <code>
        /// UPDATE Stores_Products
        /// SET Amount = CASE WHEN ABS(Amount - @p0) &lt;= 0.000001 THEN 0 ELSE Amount - @p0 END
        /// WHERE ID = @p1 AND Amount &gt;= @p0 - 0.000001
        /// </code>
        /// الباقي الصغير جداً بيتنضف لصفر، ولو الرصيد مش كافي مفيش صف بيتحدّث.
        /// </summary>
        public const string StrictDecrement =
            "UPDATE Stores_Products SET Amount = CASE WHEN ABS(Amount - @p0) <= 0.000001 THEN 0 ELSE Amount - @p0 END WHERE ID = @p1 AND Amount >= @p0 - 0.000001";
    }
}
