/*
 * Lists three trial states: Ok, then Warning, then Expired.
 */
namespace QuateFen.Domain.License
{
    /// <summary>حالة الفترة التجريبية.</summary>
    public enum TrialState
    {
        Ok,
        Warning,
        Expired
    }
}
