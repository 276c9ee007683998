namespace QuateFen.Domain.Data
{
    /// <summary>حكم فحص معقولية نسخة العمل.</summary>
    public enum PlausibilityVerdict
    {
        Accept,
        AcceptNoBaseline,
        RefuseCorrupt,
        RefuseEmptyAgainstNonEmpty,
        RefuseShrunk
    }
}
