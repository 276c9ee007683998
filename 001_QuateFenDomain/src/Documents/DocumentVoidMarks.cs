/*
 * Builds a per-bill map of marks from the sale rows of the deleted-documents log, then answers
 * lookups by bill id. Rows are replayed in ascending Id. Each row marks its contra bill, then
 * either the restored pair, the edited pair or a plain void, and a later row overwrites an earlier
 * mark on the same bill.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Documents
{
    /// <summary>
    /// خريطة علامات فواتير البيع من سجل الملغيات: العكسية بتتعلّم بالأصلية، والمستعادة بنسختها،
    /// والمعدّلة بفاتورة التعديل؛ غير كده الفاتورة بتفضل "ملغية".
    /// </summary>
    public sealed class DocumentVoidMarks
    {
        /// <summary>
        /// Keyed by bill id, with one mark per bill; the entry written last wins.
        /// </summary>
        private readonly Dictionary<int, VoidMark> _marks = new Dictionary<int, VoidMark>();

        /// <summary>
        /// A bill with no entry gets the default VoidMark value rather than an error.
        /// </summary>
        public VoidMark Of(int billId)
        {
            VoidMark m;
            return _marks.TryGetValue(billId, out m) ? m : default(VoidMark);
        }

        public int Count { get { return _marks.Count; } }

        /// <summary>بناء الخريطة من صفوف سجل الملغيات؛ الصفوف اللي نوعها مش بيع بتتجاهل.</summary>
        public static DocumentVoidMarks Build(IEnumerable<DeletedDocumentRow> rows)
        {
            var map = new DocumentVoidMarks();
            var sale = DocumentVoidSchema.KindCode(VoidDocumentKind.Sale);
            // بترتيب الحدوث: العلامة الأحدث على نفس الفاتورة هي اللي بتفضل.
            var rowsOrdered = (rows ?? Enumerable.Empty<DeletedDocumentRow>())
                .Where(x => x != null && string.Equals((x.DocKind ?? "").Trim(), sale, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Id);
            // The ascending Id order is what makes the newest log row's mark survive.
            foreach (var r in rowsOrdered)
            {
                var restored = string.Equals((r.State ?? "").Trim(), "restored", StringComparison.OrdinalIgnoreCase);
                // The contra mark is set whatever the row's state. For example, ContraDocId 41 for
                // DocId 40 maps 41 to Contra pointing at 40.
                if (r.ContraDocId.HasValue && r.ContraDocId.Value > 0)
                    map.Set(r.ContraDocId.Value, VoidMarkKind.Contra, r.DocId);
                // Restore takes precedence over replacement. A restored row is checked first, and
                // its replacement id is ignored.
                if (restored && r.RestoredDocId.HasValue && r.RestoredDocId.Value > 0)
                {
                    map.Set(r.DocId, VoidMarkKind.VoidedThenRestored, r.RestoredDocId.Value);
                    map.Set(r.RestoredDocId.Value, VoidMarkKind.RestoredCopy, r.DocId);
                }
                else if (r.ReplacementDocId.HasValue && r.ReplacementDocId.Value > 0)
                {
                    map.Set(r.DocId, VoidMarkKind.Edited, r.ReplacementDocId.Value);
                    map.Set(r.ReplacementDocId.Value, VoidMarkKind.Replacement, r.DocId);
                }
                else map.Set(r.DocId, VoidMarkKind.Voided, 0);
            }
            return map;
        }

        private void Set(int billId, VoidMarkKind kind, int other)
        {
            // Assigning through the indexer replaces any earlier mark instead of throwing on a
            // duplicate key.
            _marks[billId] = new VoidMark { Kind = kind, OtherDocId = other };
        }
    }
}
