/*
 * A plain record for one entry in the deleted-documents log. DeletedDocumentsView filters on its
 * kind, state, approver and time, and restore is offered only for a "voided" row with no
 * ReplacementDocId. DocumentVoidMarks turns its contra, restored and replacement ids into per-bill
 * marks.
 */
using System;

namespace QuateFen.Domain.Documents
{
    public sealed class DeletedDocumentRow
    {
        public int Id { get; set; }
        public string DocKind { get; set; }
        public int DocId { get; set; }
        public string DocNumber { get; set; }
        public int? ContraDocId { get; set; }
        public string Reason { get; set; }
        public string Note { get; set; }
        public string State { get; set; }
        public int? RestoredDocId { get; set; }
        public int? ReplacementDocId { get; set; }
        public string PartyName { get; set; }
        public decimal Total { get; set; }
        public decimal Paid { get; set; }
        public string ApprovedBy { get; set; }
        public DateTime Time { get; set; }
        public decimal? PartyBalanceBefore { get; set; }
        public decimal? PartyBalanceAfter { get; set; }
        public decimal? DrawerBefore { get; set; }
        public decimal? DrawerAfter { get; set; }
        /// <summary>
        /// An empty value counts as not checked, "ok" in any case counts as fine, and any other
        /// text counts as a mismatch.
        /// </summary>
        public string CheckResult { get; set; }
        public string CheckDetails { get; set; }
        public string RestoredBy { get; set; }
        public DateTime? RestoredAt { get; set; }
        public string RestoreNote { get; set; }
    }
}
