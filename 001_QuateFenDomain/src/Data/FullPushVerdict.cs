/*
 * Lists four verdicts: two Allow cases and two Refuse cases, each naming its reason.
 */
namespace QuateFen.Domain.Data
{
    /// <summary>حكم الرفع الكامل للسيرفر.</summary>
    public enum FullPushVerdict
    {
        Allow,
        AllowServerEmpty,
        RefuseLocalEmptyServerHasData,
        RefuseLocalMuchSmaller
    }
}
