namespace QuateFen.Domain.Diagnostics
{
    /// <summary>سبب رفع ملفات التشخيص؛ None يعني مفيش رفع.</summary>
    public enum DiagUploadTrigger
    {
        None = 0,
        Requested,
        GuardEvent,
        Crash,
        Activation,
        Manual
    }
}
