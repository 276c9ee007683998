namespace QuateFen.Domain.License
{
    /// <summary>سبب قفل البرنامج؛ None لما مفيش قفل.</summary>
    public enum LockReason
    {
        None = 0,
        DeviceStopped,
        Banned,
        TrialEnded,
        Expired
    }
}
