namespace QuateFen.Domain.Contracting
{
    /// <summary>Activity type ids. The type id for contracting is fixed at <b>10</b> and is never
    /// derived from a local list position.</summary>
    public static class ActivityTypes
    {
        /// <summary>
        /// This value is stored and compared across devices and the cloud, so changing it would
        /// break ContractingCloudPolicy bindings.
        /// </summary>
        public const int Contracting = 10;
        public const string ContractingName = "مقاولات";

        public static bool IsContracting(int typeN) => typeN == Contracting;
    }
}
