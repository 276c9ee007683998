namespace QuateFen.Domain.License
{
    /// <summary>نوع فشل الاتصال بالسيرفر؛ الأسماء بتتكتب في اللوج.</summary>
    public enum TransportFailureKind
    {
        Other = 0,
        NameResolution,
        ConnectFailure,
        Timeout,
        ReceiveFailure,
        SecureChannel,
        ProtocolError
    }
}
