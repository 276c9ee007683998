namespace QuateFen.Domain.Items
{
    /// <summary>
    /// جدول حركات العميل/المورد: الجدول بيعتبر ضيق لما عرضه أقل من الحد اللي
    /// العناوين بتاخده.
    /// </summary>
    public static class PartyGridLayout
    {
        public const double LabelsFitWidth = 1250;

        public static bool IsCompact(double gridWidth)
        {
            // A width of zero or less is never compact.
            return gridWidth > 0 && gridWidth < LabelsFitWidth;
        }
    }
}
