namespace QuateFen.Domain.Documents
{
    /// <summary>سبب الإلغاء: حذف أو تعديل.</summary>
    public enum VoidReason
    {
        Delete,
        Edit
    }
}
