namespace QuateFen.Domain.Documents
{
    /// <summary>نوع المستند الملغي؛ بيتخزن بالكود من DocumentVoidSchema.KindCode.</summary>
    public enum VoidDocumentKind
    {
        Sale,
        Purchase,
        SalesReturn,
        PurchaseReturn,
        Expense
    }
}
