namespace QuateFen.Domain.License
{
    /// <summary>الخطوة بعد فشل الاتصال.</summary>
    public enum TransportNextAction
    {
        RetrySameHost,
        NextHost,
        GiveUp
    }
}
