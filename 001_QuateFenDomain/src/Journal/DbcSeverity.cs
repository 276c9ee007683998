namespace QuateFen.Domain.Journal
{
    /// <summary>درجة خطورة مشكلة في فحص دفتر اليومية.</summary>
    public enum DbcSeverity
    {
        Error,
        Warning
    }
}
