namespace QuateFen.Domain.License
{
    /// <summary>سبب فشل التفعيل، بيحدد الرسالة والخطوة الجاية.</summary>
    public enum ActivationFailureKind
    {
        Network,
        NotRegistered,
        RateLimited,
        PinRequired,
        PinInvalid,
        DeviceSuspended,
        DeviceLimitReached,
        Refused,
        Server,
        Unexpected
    }
}
