/*
 * Defines read-only row projections for contracting units, contracts, cheque lines and
 * collections, a ContractingConsistencyInput that holds one list of each, and the ContractingIssue
 * record that reports a finding with a severity. An issue carries optional ids, codes and an
 * expected and actual figure, so one record shape can point at whichever rows and amounts a
 * finding involves.
 */
using System.Collections.Generic;

namespace QuateFen.Domain.Contracting
{
    /// <summary>Read-only projection of a contracting unit row.</summary>
    public sealed class CcUnit
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Nullable, so a unit row can carry no active contract at all.
        /// </summary>
        public int? ActiveContractId { get; set; }
        public bool Deleted { get; set; }
    }

    public sealed class CcContract
    {
        public int Id { get; set; }
        public int UnitId { get; set; }
        public int CustomerId { get; set; }
        public int Kind { get; set; }
        public int Status { get; set; }
        public decimal TotalPrice { get; set; }
        /// <summary>The recognised profit; <c>TotalPrice − RecognizedProfit</c> is the recognised
        /// cost.</summary>
        public decimal RecognizedProfit { get; set; }
        public string ContractNo { get; set; }
    }

    public sealed class CcLine
    {
        public int Id { get; set; }
        public int ContractId { get; set; }
        public int Kind { get; set; }
        public decimal Amount { get; set; }
        public decimal PaidAmount { get; set; }
        public bool IsPaid { get; set; }
        public int Status { get; set; }
    }

    public sealed class CcCollection
    {
        public int Id { get; set; }
        public int ContractId { get; set; }
        /// <summary>
        /// Nullable, so a collection need not be tied to one installment.
        /// </summary>
        public int? InstallmentId { get; set; }
        public int Direction { get; set; }
        public int Status { get; set; }
        public decimal Amount { get; set; }
    }

    public sealed class ContractingConsistencyInput
    {
        /// <summary>
        /// The four lists are get-only and start empty, so a caller fills them with Add and they
        /// are never null.
        /// </summary>
        public List<CcUnit> Units { get; } = new List<CcUnit>();
        public List<CcContract> Contracts { get; } = new List<CcContract>();
        public List<CcLine> Lines { get; } = new List<CcLine>();
        public List<CcCollection> Collections { get; } = new List<CcCollection>();
    }

    public enum ContractingIssueSeverity
    {
        /// <summary>A broken invariant.</summary>
        Error = 0,
        /// <summary>Worth showing, not necessarily wrong.</summary>
        Warning = 1
    }

    public sealed class ContractingIssue
    {
        public ContractingIssueSeverity Severity { get; set; }
        /// <summary>Stable machine tag (never localized) — a caller may match on this, not on
        /// <see cref="Message"/>.</summary>
        public string Code { get; set; }
        /// <summary>
        /// Error maps to one label and every other severity, Warning included, maps to the other.
        /// </summary>
        public string SeverityText => Severity == ContractingIssueSeverity.Error ? "خطأ" : "تنبيه";
        /// <summary>
        /// Each id and code below is nullable or optional, so an issue fills in only the unit,
        /// contract, line or collection it concerns.
        /// </summary>
        public int? UnitId { get; set; }
        public string UnitCode { get; set; }
        public int? ContractId { get; set; }
        public string ContractNo { get; set; }
        public int? LineId { get; set; }
        public int? CollectionId { get; set; }
        /// <summary>
        /// Left null when the finding has no amount to compare.
        /// </summary>
        public decimal? Expected { get; set; }
        public decimal? Actual { get; set; }
        public string Message { get; set; }
    }
}
