namespace QuateFen.Domain.Documents
{
    /// <summary>نتيجة فحص مستند ملغي؛ NotChecked لو لسه متفحصش.</summary>
    public enum DeletedDocumentCheck
    {
        NotChecked = 0,
        Ok,
        Mismatch
    }
}
