namespace QuateFen.Domain.Printing
{
    /// <summary>مكان عمود في سطر الإيصال وعرضه.</summary>
    public sealed class ColumnSlot
    {
        public ReceiptColumn Column { get; set; }
        public float X { get; set; }
        public float Width { get; set; }
    }
}
