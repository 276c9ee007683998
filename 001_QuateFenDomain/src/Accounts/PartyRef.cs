namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// A party's identity: row id, code and name.
    /// </summary>
    /// <remarks>
    /// Customer and supplier row ids are different namespaces, so an id alone does not
    /// say which side a party is on.
    /// </remarks>
    public sealed class PartyRef
    {
        /// <summary>
        /// Id is meaningful only together with the side, because customer and supplier ids can
        /// coincide.
        /// </summary>
        public int    Id;
        public string Code    = "";
        public string Name    = "";
    }

    /// <summary>
    /// One ledger row reduced to the fields ownership classification needs.
    /// </summary>
    public sealed class LedgerRowRef
    {
        /// <summary>
        /// BillId is null when the row is not tied to a bill.
        /// </summary>
        public int     Id;           public int? BillId;
        public string  TypeSand = ""; public string Description = "";
        /// <summary>
        /// NameX is the embedded name that BelongsToParty tests; an empty name counts as the
        /// checked party's own.
        /// </summary>
        public string  XCode = ""; public string NameX = "";
    }

    /// <summary>
    /// The counts a code-collision diagnosis is built from, so the UI can show the
    /// evidence behind it.
    /// </summary>
    public sealed class PartyCodeCollision
    {
        // The colliding party rows.
        public int    CustomerId;        public int CustomerRows;
        public int    SupplierId;        public int SupplierRows;
        /// <summary>
        /// Rows that could not be assigned to either side. Their ids are listed in AmbiguousRowIds.
        /// </summary>
        public int    AmbiguousRows;
        public int    TotalRows;
        public int    CustomersSharingCode, SuppliersSharingCode;

        public string Code = "";

        // The names of the two parties that share this code.
        public string CustomerName = "";
        public string SupplierName = "";
        /// <summary>
        /// The side and row of the party proposed to move to a new code, which is acted on only
        /// when CanRepair is set.
        /// </summary>
        public PartySide MoveCandidateSide;
        public int    MoveCandidateId;
        public int    MoveCandidateRows;
        public string MoveCandidateName = "";
        public bool   CanRepair;

        public System.Collections.Generic.List<int> AmbiguousRowIds = new System.Collections.Generic.List<int>();
        public string Diagnosis = "";
    }
}
