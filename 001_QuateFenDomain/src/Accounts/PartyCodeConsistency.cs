/*
 * Finds codes that at least one customer and at least one supplier share. For each such code it
 * classifies the ledger rows on it by the side PartyIdentityResolver assigns, then picks the side
 * with fewer rows as the one to move. PartyCodeRepairPlanner.Build turns one collision into a
 * plan: a new code, the row ids to move and any blockers. Verify then compares data re-read after
 * the write against that plan, so the expected order is Find, Build, the write, then Verify.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// تصادم الأكواد بين العملاء والموردين: كود واحد مستخدَم في الجدولين.
    /// <para>الكود لا يحدد الهوية؛ هوية كل قيد بتتحسم من الفاتورة/نوع القيد، وبعدها
    /// بيتحدد الطرف المرشَّح للنقل (الأقل قيوداً). الإصلاح موقوف لو فيه قيود غامضة
    /// أو لو الكود مكرر جوّا نفس النوع.</para>
    /// </summary>
    public static class PartyCodeConsistency
    {
        /// <summary>يجمع كل الحالات: كود مستخدَم في الجدولين.</summary>
        public static List<PartyCodeCollision> Find(
            IEnumerable<PartyRef> customers, IEnumerable<PartyRef> suppliers,
            IEnumerable<LedgerRowRef> rows, PartyIdentityMaps maps)
        {
            var result = new List<PartyCodeCollision>();
            // Null entries are dropped. If either list is empty, no code can be shared, so an
            // empty list comes back before any row is read.
            var C = (customers ?? Enumerable.Empty<PartyRef>()).Where(p => p != null).ToList();
            var S = (suppliers ?? Enumerable.Empty<PartyRef>()).Where(p => p != null).ToList();
            if (C.Count == 0 || S.Count == 0) return result;

            var cByCode = Group(C);  // code → عملاء
            var sByCode = Group(S);  // code → موردين

            // تجميع القيود بالكود مرة واحدة
            var rowsByCode = new Dictionary<string, List<LedgerRowRef>>(StringComparer.Ordinal);
            // Rows are indexed once by trimmed XCode, so each collision needs one lookup instead
            // of a scan of every row. Rows with a blank code can never match a party code and are
            // skipped.
            foreach (var r in rows ?? Enumerable.Empty<LedgerRowRef>())
            {
                if (r == null) continue;
                var k = (r.XCode ?? "").Trim();
                if (k.Length == 0) continue;
                List<LedgerRowRef> list;
                if (!rowsByCode.TryGetValue(k, out list)) { list = new List<LedgerRowRef>(); rowsByCode[k] = list; }
                list.Add(r);
            }

            // Only customer codes that also appear among supplier codes go on. Matching is ordinal
            // after trimming, so " 12" and "12" collide but "a" and "A" do not.
            foreach (var kv in cByCode)
            {
                List<PartyRef> sharingSupp;
                if (!sByCode.TryGetValue(kv.Key, out sharingSupp)) continue;

                var c = new PartyCodeCollision { Code = kv.Key };
                c.CustomersSharingCode = kv.Value.Count;
                c.SuppliersSharingCode = sharingSupp.Count;
                // When a code repeats within one side, only the first party in input order is
                // reported. CanRepair is false in that case anyway.
                var firstC = kv.Value[0];
                var firstS = sharingSupp[0];
                c.CustomerId = firstC.Id;
                c.CustomerName = firstC.Name ?? "";
                c.SupplierId = firstS.Id;
                c.SupplierName = firstS.Name ?? "";

                List<LedgerRowRef> onCode;
                if (!rowsByCode.TryGetValue(kv.Key, out onCode)) onCode = new List<LedgerRowRef>();
                c.TotalRows = onCode.Count;
                foreach (var r in onCode)
                {
                    // The side comes from the resolver's reading of bill, row type, description
                    // and name, not from the shared code itself.
                    var id = PartyIdentityResolver.Resolve(r.TypeSand, r.BillId, r.Description,
                        r.XCode, r.NameX, maps);
                    switch (id.Side)
                    {
                        case PartySide.Customer: c.CustomerRows++; break;
                        case PartySide.Supplier: c.SupplierRows++; break;
                        case PartySide.NotParty: break; // مش بتاع الجدولين (خزنة/مصروفات)
                        // Unknown and any other unmatched side count as ambiguous. Only the first
                        // 200 ids are kept, but AmbiguousRows keeps the full count.
                        default:
                            c.AmbiguousRows++;
                            if (c.AmbiguousRowIds.Count < 200)
                                c.AmbiguousRowIds.Add(r.Id);
                            break;
                    }
                }

                // A tie goes to the customer. For example, 3 customer rows against 3 supplier rows
                // makes the customer the candidate, while 5 against 2 makes the supplier, with 2
                // rows, the candidate.
                if (c.CustomerRows <= c.SupplierRows)
                {
                    c.MoveCandidateSide = PartySide.Customer;
                    c.MoveCandidateId = c.CustomerId; c.MoveCandidateName = c.CustomerName;
                    c.MoveCandidateRows = c.CustomerRows;
                }
                else
                {
                    c.MoveCandidateSide = PartySide.Supplier;
                    c.MoveCandidateId = c.SupplierId; c.MoveCandidateName = c.SupplierName;
                    c.MoveCandidateRows = c.SupplierRows;
                }

                // Repair needs zero ambiguous rows and exactly one party on each side of the code.
                c.CanRepair = c.AmbiguousRows == 0 && c.CustomersSharingCode == 1 && c.SuppliersSharingCode == 1;
                c.Diagnosis = BuildDiagnosis(c);
                result.Add(c);
            }
            // Collisions with the most ambiguous rows come first, then those with the most rows
            // overall.
            return result.OrderByDescending(x => x.AmbiguousRows).ThenByDescending(x => x.TotalRows).ToList();
        }

        /// <summary>
        /// Keys are trimmed and compared ordinally, and blank codes are left out. Each list keeps
        /// input order, which decides the "first" party used in Find.
        /// </summary>
        static Dictionary<string, List<PartyRef>> Group(List<PartyRef> ps)
        {
            var d = new Dictionary<string, List<PartyRef>>(StringComparer.Ordinal);
            foreach (var p in ps)
            {
                var k = (p.Code ?? "").Trim();
                if (k.Length == 0) continue;
                List<PartyRef> list;
                if (!d.TryGetValue(k, out list)) { list = new List<PartyRef>(); d[k] = list; }
                list.Add(p);
            }
            return d;
        }

        static string BuildDiagnosis(PartyCodeCollision c)
        {
            var parts = new List<string>();
            parts.Add("العميل «" + c.CustomerName + "» والمورد «" + c.SupplierName + "» على نفس الكود");
            parts.Add("قيود العميل " + c.CustomerRows + " · قيود المورد " + c.SupplierRows);
            // Duplication within one side is checked before ambiguity, so the diagnosis states
            // only one blocking reason.
            if (c.CustomersSharingCode > 1 || c.SuppliersSharingCode > 1)
                parts.Add("⛔ الكود مكرر جوّا نفس النوع كمان (عملاء " + c.CustomersSharingCode + " · موردين " +
                          c.SuppliersSharingCode + ") — الأرقام مش موثوقة");
            else if (c.AmbiguousRows > 0)
                parts.Add("⛔ " + c.AmbiguousRows + " قيد هويته مش محسومة — الإصلاح موقوف لحد قرارك");
            else
                parts.Add("✅ كل القيود محسومة — المرشَّح للنقل: " +
                          (c.MoveCandidateSide == PartySide.Supplier ? "المورد" : "العميل") + " «" +
                          c.MoveCandidateName + "» (" + c.MoveCandidateRows + " قيد)");
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// خطة الإصلاح: نقل قيود الطرف المرشَّح إلى كود جديد مستقل.
    /// <para>القيد بيتبع الطرف اللي اتحسمت هويته من الفاتورة/النوع — مش الكود القديم.</para>
    /// </summary>
    public sealed class PartyCodeRepairPlan
    {
        public string OldCode = "";
        public string NewCode = "";
        /// <summary>الطرف اللي هيتنقل (الأقل قيوداً).</summary>
        public PartySide Side;
        public int PartyId;
        public string PartyName = "";
        /// <summary>قيود هتتنقل.</summary>
        public List<int> DaftarRowIds = new List<int>();
        /// <summary>
        /// Counts rows that stay on the old code: rows resolved as NotParty and rows of the other
        /// side.
        /// </summary>
        public int StayingRows;
        public List<int> AmbiguousRowIds = new List<int>();
        /// <summary>قيود على الكود القديم بتتبع طرف تاني من نفس الجانب — وجودها بيوقف الإصلاح.</summary>
        public List<int> ConflictRowIds = new List<int>();
        public List<string> Blockers = new List<string>();
        public string Summary = "";
        /// <summary>قابلة للتنفيذ لو مفيش موانع.</summary>
        public bool CanExecute { get { return Blockers.Count == 0 && DaftarRowIds != null; } }
    }

    public static class PartyCodeRepairPlanner
    {
        public static PartyCodeRepairPlan Build(PartyCodeCollision collision,
            IEnumerable<LedgerRowRef> rows, PartyIdentityMaps maps,
            IEnumerable<string> allCustomerCodes, IEnumerable<string> allSupplierCodes,
            string newCodeOverride = null)
        {
            var p = new PartyCodeRepairPlan();
            // A null collision yields a plan with empty codes and one blocker, so CanExecute is
            // false.
            if (collision == null) { p.Blockers.Add("مفيش تصادم"); return p; }

            p.OldCode = (collision.Code ?? "").Trim();
            p.Side = collision.MoveCandidateSide;
            p.PartyId = collision.MoveCandidateId;
            p.PartyName = collision.MoveCandidateName ?? "";

            var cCodes = (allCustomerCodes ?? Enumerable.Empty<string>()).ToList();
            var sCodes = (allSupplierCodes ?? Enumerable.Empty<string>()).ToList();
            // A non-blank override is trimmed and used as given. Otherwise the allocator proposes
            // the next code from both code lists.
            p.NewCode = !string.IsNullOrWhiteSpace(newCodeOverride)
                ? newCodeOverride.Trim()
                : PartyCodeAllocator.NextCode(cCodes, sCodes).ToString();

            // Only one of these two code blockers can be added. A blank code, or one equal to the
            // old code, is rejected before the taken check runs.
            if (p.NewCode.Length == 0 || p.NewCode == p.OldCode)
                p.Blockers.Add("الكود الجديد مش صالح");
            else if (PartyCodeAllocator.IsCodeTaken(p.NewCode, cCodes, sCodes))
                p.Blockers.Add("الكود الجديد «" + p.NewCode + "» مستخدَم فعلاً عند طرف تانٍ");

            if (p.Side != PartySide.Customer && p.Side != PartySide.Supplier)
                p.Blockers.Add("جانب الطرف المنقول مش محدد");
            if (p.PartyId <= 0)
                p.Blockers.Add("رقم الطرف المنقول مش معروف");
            // Repeats the collision's own within-side duplication rule, so a plan built directly
            // from such a collision is blocked as well.
            if (collision.CustomersSharingCode > 1 || collision.SuppliersSharingCode > 1)
                p.Blockers.Add("الكود مكرر جوّا نفس النوع (عملاء " + collision.CustomersSharingCode +
                               " · موردين " + collision.SuppliersSharingCode + ") — الأرقام مش موثوقة");

            // Each row on the old code falls into one group. NotParty rows stay. Unknown rows are
            // ambiguous. Rows of the other side stay. Rows of the same side but another known
            // party are conflicts. Everything else moves.
            foreach (var r in rows ?? Enumerable.Empty<LedgerRowRef>())
            {
                if (r == null) continue;
                if (!string.Equals((r.XCode ?? "").Trim(), p.OldCode, StringComparison.Ordinal)) continue;
                var id = PartyIdentityResolver.Resolve(r.TypeSand, r.BillId, r.Description,
                    r.XCode, r.NameX, maps);
                if (id.Side == PartySide.NotParty) { p.StayingRows++; continue; }           // خزنة/مصروفات على كود صدفة
                if (id.Side != PartySide.Customer && id.Side != PartySide.Supplier)
                { p.AmbiguousRowIds.Add(r.Id); continue; }
                if (id.Side != p.Side) { p.StayingRows++; continue; }                       // قيود الطرف التاني
                // قيد لطرف تاني من نفس الجانب ⇒ تعارض يوقف الإصلاح كامل.
                if (id.PartyId > 0 && id.PartyId != p.PartyId) { p.ConflictRowIds.Add(r.Id); continue; }
                // Rows on the candidate side whose PartyId resolved to 0 also land here and are
                // moved with the candidate.
                p.DaftarRowIds.Add(r.Id);                                                    // قيد الطرف المنقول
            }

            if (p.AmbiguousRowIds.Count > 0)
                p.Blockers.Add(p.AmbiguousRowIds.Count + " قيد هويته مش محسومة (غامض) — الإصلاح موقوف لحد قرارك");
            if (p.ConflictRowIds.Count > 0)
                p.Blockers.Add(p.ConflictRowIds.Count + " قيد على نفس الكود بيتبع طرفاً تانٍ من نفس الجانب — الكتابة كانت هتنقل قيود طرف غلط");
            // Any blocker empties the move list, so a blocked plan carries no rows to write. The
            // ambiguous and conflict ids are kept for display.
            if (p.Blockers.Count > 0) p.DaftarRowIds.Clear();

            p.Summary = BuildSummary(p);
            return p;
        }

        /// <summary>
        /// تحقق بعد الكتابة: بيقارن النتيجة المقروءة من الداتا بالخطة —
        /// كود الطرف، كود كل قيد منقول، عدد القيود على الكود الجديد، وأي طرف تاني عليه.
        /// بيرجّع قائمة بالاختلافات.
        /// </summary>
        public static List<string> Verify(PartyCodeRepairPlan plan,
            string partyCodeAfter, IDictionary<int, string> rowCodesAfter,
            int rowsNowOnNewCode, int otherPartiesOnNewCode)
        {
            var mismatch = new List<string>();
            // A null plan yields a single mismatch instead of throwing.
            if (plan == null) { mismatch.Add("مفيش خطة"); return mismatch; }
            // The party's code read after the write must equal NewCode exactly after trimming.
            if (!string.Equals((partyCodeAfter ?? "").Trim(), plan.NewCode, StringComparison.Ordinal))
                mismatch.Add("كود الطرف بعد الكتابة «" + partyCodeAfter + "» ≠ المتوقَّع «" + plan.NewCode + "»");
            foreach (var rid in plan.DaftarRowIds)
            {
                string code;
                // Every planned row must exist in the re-read map with NewCode. A null map reports
                // every planned row as missing.
                if (rowCodesAfter == null || !rowCodesAfter.TryGetValue(rid, out code))
                    mismatch.Add("القيد " + rid + " مش موجود بعد الكتابة");
                else if (!string.Equals((code ?? "").Trim(), plan.NewCode, StringComparison.Ordinal))
                    mismatch.Add("القيد " + rid + " لسه بكود «" + code + "»");
            }
            // Catches extra rows on the new code. For example, a plan with 4 rows but 5 rows now
            // on NewCode is reported.
            if (rowsNowOnNewCode != plan.DaftarRowIds.Count)
                mismatch.Add("عدد القيود على الكود الجديد " + rowsNowOnNewCode + " ≠ عدد الخطة " + plan.DaftarRowIds.Count);
            // Any other party on the new code is a mismatch, because the new code must belong to
            // the moved party alone.
            if (otherPartiesOnNewCode != 0)
                mismatch.Add(otherPartiesOnNewCode + " طرف تانٍ على الكود الجديد «" + plan.NewCode + "»");
            return mismatch;
        }

        /// <summary>
        /// Any side other than Supplier is labelled as the customer. Blockers are appended after
        /// the counts.
        /// </summary>
        static string BuildSummary(PartyCodeRepairPlan p)
        {
            var s = (p.Side == PartySide.Supplier ? "المورد" : "العميل") + " «" + p.PartyName + "»: " +
                    "الكود " + p.OldCode + " ← " + p.NewCode + " · قيود هتتنقل " + p.DaftarRowIds.Count +
                    " · قيود هتفضل على الكود القديم " + p.StayingRows;
            if (p.Blockers.Count > 0) s += " · ⛔ " + string.Join(" · ", p.Blockers);
            return s;
        }
    }
}
