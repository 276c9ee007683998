namespace QuateFen.Domain.Journal
{
    /// <summary>نوع الطرف في الصف المعلّق؛ None يعني مش صف طرف.</summary>
    public enum PendingPartyKind
    {
        None = 0,
        Customer,
        Supplier
    }
}
