namespace QuateFen.Domain.Updates
{
    /// <summary>قرار تركيب التحديث المجهّز.</summary>
    public enum ApplyDecision
    {
        Apply,
        NoStaged,
        Stale,
        WrongInstall,
        GiveUp
    }
}
