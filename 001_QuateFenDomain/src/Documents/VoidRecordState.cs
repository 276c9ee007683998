namespace QuateFen.Domain.Documents
{
    /// <summary>حالة صف في سجل الملغيات.</summary>
    public enum VoidRecordState
    {
        Voided = 0,
        Restored = 1
    }
}
