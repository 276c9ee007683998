namespace QuateFen.Domain.Diagnostics
{
    /// <summary>نوع ملف التشخيص؛ Denied يعني مش مسموح برفعه.</summary>
    public enum DiagFileKind
    {
        Denied = 0,
        DailyLog,
        DbHealth,
        MigrationMarker,
        UpdateResult,
        AutoUpdateState,
        AuditJsonl,
        QuarantineReason
    }
}
