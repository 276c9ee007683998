namespace QuateFen.Domain.Contracting
{
    /// <summary>Decision for binding the local contracting type to the cloud's contracting type id.
    /// Pure on purpose — all I/O stays in the caller.</summary>
    public enum CloudContractingAction
    {
        /// <summary>flag off → no change.</summary>
        NoChange,
        /// <summary>the local row already has id 10.</summary>
        AlreadyContracting,
        /// <summary>the local row has no id yet (0) → caller assigns 10.</summary>
        SetContracting,
        /// <summary>the local row has some other id → keep mine.</summary>
        ConflictKeep
    }

    public static class ContractingCloudPolicy
    {
        public const int TargetTypeN = ActivityTypes.Contracting; // 10, hardcoded — never a list position

        /// <param name="currentTypeN">current local type id for the «مقاولات» row</param>
        public static CloudContractingAction Decide(bool flagOn, int currentTypeN)
        {
            // AlreadyContracting is checked before the zero test, so a row already holding 10 is
            // never reported as needing assignment.
            if (!flagOn) return CloudContractingAction.NoChange;
            if (ActivityTypes.IsContracting(currentTypeN)) return CloudContractingAction.AlreadyContracting;
            // no id yet: the caller assigns TargetTypeN; any other id is kept.
            return currentTypeN == 0 ? CloudContractingAction.SetContracting : CloudContractingAction.ConflictKeep;
        }
    }
}
