namespace QuateFen.Domain.Navigation;

/// <summary>نتيجة فتح شاشة من قايمة التنقل.</summary>
public enum NavShowVerdict
{
    Ok,
    ReportOnly,
    RetryOnce,
    Recovered,
    GiveUp
}
