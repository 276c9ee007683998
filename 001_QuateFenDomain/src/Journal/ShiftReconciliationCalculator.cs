/*
 * Plain data holders for shift reconciliation: ShiftJournalEntry carries one journal row's type
 * label, description, amount and paid value, and ShiftDrawerSnapshot carries drawer totals and a
 * boundary Id.
 */
namespace QuateFen.Domain.Journal
{
    public sealed class ShiftJournalEntry
    {
        public int Id { get; set; }
        public string TypeSand { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public decimal Paid { get; set; }
    }

    public sealed class ShiftDrawerSnapshot
    {
        public decimal ExpectedDrawer { get; set; }
        public decimal ShiftMovement { get; set; }
        public int LastCloseBoundaryId { get; set; }
        public bool HasAnyEntries { get; set; }
    }
}
