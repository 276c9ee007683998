namespace QuateFen.Domain.Documents
{
    /// <summary>علامة الفاتورة في سجل الملغيات؛ None يعني فاتورة عادية.</summary>
    public enum VoidMarkKind
    {
        None = 0,
        Voided,
        Contra,
        VoidedThenRestored,
        RestoredCopy,
        Edited,
        Replacement
    }
}
