/*
 * Lists seven outcomes: Stage, which is 0, and six reasons to skip staging.
 */
namespace QuateFen.Domain.Updates
{
    /// <summary>قرار تجهيز التحديث.</summary>
    public enum StageDecision
    {
        Stage,
        SkipFlagOff,
        SkipNotNewer,
        SkipBlocked,
        SkipAlreadyStaged,
        SkipTooManyFailures,
        SkipTooSoon
    }
}
