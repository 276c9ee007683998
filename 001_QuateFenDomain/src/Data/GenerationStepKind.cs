namespace QuateFen.Domain.Data
{
    /// <summary>نوع خطوة في تدوير نسخ الملف المشفر.</summary>
    public enum GenerationStepKind
    {
        Pin,
        Delete,
        Rename
    }
}
