/*
 * Turns a snapshot of a document being voided into a contra plan, and later rechecks a stored plan
 * against the same snapshot. Build works in a fixed sequence. First it makes stock reversals from
 * the document lines, using the sign from OriginalStockSign. Next it negates the journal rows
 * while walking the party balance forward. Last it swaps incoming and issued on the drawer rows.
 * Problems found while building are added to the plan rather than stopping it. VerifyNetsToZero
 * returns every mismatch between plan and snapshot, so an empty list means the plan cancels the
 * original in stock, party balance and drawer.
 */
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Accounts;

namespace QuateFen.Domain.Documents
{
    /// <summary>With what sign a document's original stock movement is recorded:
    /// a sale or purchase return takes stock out (-),
    /// a purchase or sales return brings it in (+), an expense moves nothing (0).
    /// </summary>
    public static class DocumentVoidPlan
    {
        /// <summary>
        /// Build and VerifyNetsToZero both call this, so the reversal and the check always use the
        /// same sign. Any kind not listed, Expense included, returns 0 and so produces no stock
        /// moves.
        /// </summary>
        public static int OriginalStockSign(VoidDocumentKind kind)
        {
            switch (kind)
            {
                case VoidDocumentKind.Sale:
                case VoidDocumentKind.PurchaseReturn:
                    return -1;
                case VoidDocumentKind.Purchase:
                case VoidDocumentKind.SalesReturn:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>Steps, in order:
        ///  1. stock — every line of the document, summed per item
        ///     and reversed, one move per item with the approved label;
        ///  2. wallet walk — the journal rows reversed, with the party balance
        ///     chained through the sealed rows;
        ///  3. drawer signs swap; the drawer total moves by the reversed sum.
        /// </summary>
        public static ContraPlan Build(VoidDocSnapshot s)
        {
            var plan = new ContraPlan();
            // A null snapshot returns an empty plan carrying a single problem, so the caller still
            // gets a plan object back.
            if (s == null)
            {
                plan.Problems.Add("مفيش بيانات للمستند.");
                return plan;
            }

            // 1. Stock — one movement per item, summed over its lines.
            int sign = OriginalStockSign(s.Kind);
            // A zero sign (expense or an unlisted kind) or null lines skips the stock step
            // entirely.
            if (sign != 0 && s.Lines != null)
            {
                string label = VoidStockLabels.For(s.Kind);
                // order keeps items in the sequence they first appear in the lines, so the stock
                // moves don't depend on Dictionary enumeration order, which is not guaranteed.
                var order = new List<int>();
                var sums = new Dictionary<int, decimal>();
                foreach (var l in s.Lines)
                {
                    if (l == null) continue;
                    if (!sums.ContainsKey(l.ConnectorId))
                    {
                        sums[l.ConnectorId] = 0m;
                        order.Add(l.ConnectorId);
                    }
                    // Quantities are summed per ConnectorId. A sale with lines of 2 and 3 for item
                    // 7 gives a sum of 5, and with sign -1 the move below gets Delta = -(-1)*5 =
                    // +5.
                    sums[l.ConnectorId] += l.Quantity;
                }
                foreach (var connectorId in order)
                {
                    decimal sum = sums[connectorId];
                    // Items whose lines cancel out produce no move; the verifier still nets them
                    // to zero because their original total is also zero.
                    if (sum == 0m) continue;
                    plan.Stock.Add(new ContraStockMove
                    {
                        ConnectorId = connectorId,
                        Delta = -sign * sum,   // exact reverse of what the document moved
                        Label = label
                    });
                }
            }

            // 2. Wallet walk — each reversed row advances the party balance by its effect.
            bool isSupplier = s.PartyIsSupplier;
            // Without a current party balance no row can be stamped and the running balance stays
            // put; rows that have an effect are reported as problems instead.
            bool haveWallet = s.PartyWalletNow.HasValue;
            // Expense documents never link contra rows back to a document, even when the BillId
            // matches DocId.
            bool drawerExpected = s.Kind != VoidDocumentKind.Expense;
            decimal walletNow = s.PartyWalletNow ?? 0m;
            decimal reversedSum = 0m, effectSum = 0m;
            plan.HasParty = haveWallet;
            // WalletBefore is the party balance at the time of voiding, or 0 when none is known.
            plan.WalletBefore = walletNow;

            if (s.Journal != null)
            {
                foreach (var row in s.Journal)
                {
                    if (row == null) continue;
                    // The contra row copies type, description and BillId and negates every amount,
                    // which is exactly what VerifyNetsToZero compares field by field.
                    var m = new ContraJournalRow
                    {
                        SourceId = row.Id,
                        TypeSand = row.TypeSand,
                        Amount = -row.Amount,
                        Paid = -row.Paid,
                        Profit = -row.Profit,
                        TotalQ = -row.TotalQ,
                        TotalDisLE = -row.TotalDisLE,
                        TotalVat = -row.TotalVat,
                        Description = row.Description,
                        BillId = row.BillId,
                        LinkToContraDocument = drawerExpected
                                               && row.BillId.HasValue
                                               && row.BillId.Value == s.DocId
                    };

                    // The original and the negated row go through the same ledger rule;
                    // reversedSum and effectSum are expected to cancel, and that is tested after
                    // the loop.
                    decimal oldEffect = AccountLedgerConsistency.ComputeEntryEffect(
                        isSupplier, row.TypeSand, row.Amount, row.Paid, row.Description);
                    decimal newEffect = AccountLedgerConsistency.ComputeEntryEffect(
                        isSupplier, m.TypeSand, m.Amount, m.Paid, m.Description);
                    reversedSum += oldEffect;
                    effectSum += newEffect;

                    // A row counts as sealed when either stored balance on the original row is
                    // nonzero.
                    bool sealed_ = row.OldRased != 0m || row.RasedNow != 0m;
                    if (haveWallet)
                    {
                        // Sealed rows are re-stamped from the running balance, not from their
                        // original balances. With walletNow 500 and newEffect -120, OldRased
                        // becomes 500 and RasedNow 380, and the next stamped row starts at 380.
                        if (sealed_)
                        {
                            // seal into the chain at the current balance
                            m.Stamped = true;
                            m.OldRased = walletNow;
                            m.RasedNow = walletNow + newEffect;
                        }
                        // Every row advances the running balance whether stamped or not, so later
                        // stamps chain past unsealed rows too.
                        walletNow += newEffect;
                    }
                    else if (newEffect != 0m)
                    {
                        plan.Problems.Add("صف «" + row.TypeSand + "» له أثر على رصيد طرف، والطرف مش محدد.");
                    }
                    else if (sealed_)
                    {
                        plan.Problems.Add("صف «" + row.TypeSand + "» مختوم برصيد طرف، والطرف مش محدد.");
                    }

                    plan.Journal.Add(m);
                }
            }

            plan.WalletDelta = effectSum;
            plan.WalletAfter = plan.WalletBefore + effectSum;
            // Flags journals whose reversed effect doesn't cancel the original effect; the plan is
            // still returned with all its rows.
            if (reversedSum + effectSum != 0m)
            {
                plan.Problems.Add("أثر القيود العكسية على رصيد الطرف مابيصفّرش أثر المستند الأصلي.");
            }

            // 3. Drawer — signs swap, total = reversed sum.
            if (s.Drawer != null)
            {
                foreach (var r in s.Drawer)
                {
                    if (r == null) continue;
                    plan.Drawer.Add(new ContraDrawerRow
                    {
                        SourceId = r.Id,
                        TypeSand = r.TypeSand,
                        Incoming = r.Issued,    // out of the drawer shows as incoming
                        Issued = r.Incoming,    // into the drawer shows as issued
                        BillId = r.BillId,
                        LinkToContraDocument = drawerExpected
                                               && r.BillId.HasValue
                                               && r.BillId.Value == s.DocId
                    });
                    // Accumulates Issued - Incoming of each original row, which equals Incoming -
                    // Issued of its swapped contra row. An original row with 100 incoming adds
                    // -100.
                    plan.DrawerLogDelta += r.Issued - r.Incoming;
                }
            }

            return plan;
        }

        /// <summary>Proves a stored plan still nets to zero against its snapshot.
        /// Empty list means it nets.
        ///
        /// Checks: stock per item (approved label, nets to zero), the journal
        /// pairing one-to-one with sign swapped and nothing else changed, the
        /// wallet balance (delta, per-row chain, before/after), and the drawer
        /// rows (pairing, swapped signs, total).</summary>
        public static List<string> VerifyNetsToZero(VoidDocSnapshot s, ContraPlan plan)
        {
            var problems = new List<string>();
            if (s == null || plan == null)
            {
                problems.Add("مفيش لقطة أو خطة للفحص.");
                return problems;
            }
            int sign = OriginalStockSign(s.Kind);

            // Stock: original + plan must net to zero per item.
            var stock = new Dictionary<int, decimal>();
            // The original movement per item is rebuilt with the same sign, then each plan move is
            // added onto it. An item that appears only in the plan, or only in the original,
            // leaves a nonzero remainder.
            if (sign != 0 && s.Lines != null)
            {
                foreach (var l in s.Lines)
                {
                    if (l == null) continue;
                    stock[l.ConnectorId] = (stock.ContainsKey(l.ConnectorId) ? stock[l.ConnectorId] : 0m)
                                           + sign * l.Quantity;
                }
            }
            string expectedLabel = VoidStockLabels.For(s.Kind);
            foreach (var m in plan.Stock)
            {
                if (m == null) continue;
                stock[m.ConnectorId] = (stock.ContainsKey(m.ConnectorId) ? stock[m.ConnectorId] : 0m) + m.Delta;
                // Every move must carry the label VoidStockLabels gives for this document kind.
                if (m.Label != expectedLabel)
                    problems.Add("اسم حركة المخزون للصنف " + m.ConnectorId + " مش الاسم المعتمد.");
            }
            foreach (var kv in stock)
            {
                if (kv.Value != 0m)
                    problems.Add("المخزون مابيتصفّرش للصنف " + kv.Key + " (الفرق " + kv.Value + ").");
            }

            // Journal: one-to-one pairing, sign swapped, nothing else touched.
            var origRows = (s.Journal ?? new List<VoidJournalRow>()).Where(r => r != null).ToList();
            var planRows = plan.Journal.Where(m => m != null).ToList();
            bool isSupplier = s.PartyIsSupplier;
            decimal origEffect = 0m, planEffect = 0m;

            foreach (var row in origRows)
            {
                origEffect += AccountLedgerConsistency.ComputeEntryEffect(isSupplier, row.TypeSand, row.Amount, row.Paid, row.Description);
                // Pairing is by SourceId. Zero matches and duplicates both report the count and
                // skip the field checks for that row.
                var pair = planRows.Where(m => m.SourceId == row.Id).ToList();
                if (pair.Count != 1)
                {
                    problems.Add("صف اليومية " + row.Id + " له " + pair.Count + " صف عكسي (المفروض واحد).");
                    continue;
                }
                var m = pair[0];
                if (m.TypeSand != row.TypeSand)
                    problems.Add("صف اليومية " + row.Id + ": نوع الحركة في العكسي اتغيّر.");
                if (m.Description != row.Description)
                    problems.Add("صف اليومية " + row.Id + ": الوصف في العكسي اتغيّر.");
                // Each numeric field must sum to zero with its original, so a partial reversal of
                // any field is caught.
                if (m.Amount + row.Amount != 0m || m.Paid + row.Paid != 0m || m.Profit + row.Profit != 0m
                    || m.TotalQ + row.TotalQ != 0m || m.TotalDisLE + row.TotalDisLE != 0m
                    || m.TotalVat + row.TotalVat != 0m)
                    problems.Add("صف اليومية " + row.Id + ": قيم العكسي مابتصفّرش قيم الأصلي.");
            }
            foreach (var m in planRows)
            {
                // Plan rows whose SourceId matches no original row are reported separately from
                // missing pairs.
                if (!origRows.Any(r => r.Id == m.SourceId))
                    problems.Add("صف عكسي زيادة مالوش أصل (" + m.SourceId + ").");
            }

            // Wallet: delta, per-row chain, before/after.
            decimal walk = plan.WalletBefore;
            // The walk starts at the plan's own WalletBefore and advances by each plan row's
            // effect in stored order, mirroring Build. A stamped row must start where the previous
            // step left off and end at its start plus its effect.
            foreach (var m in planRows)
            {
                decimal eff = AccountLedgerConsistency.ComputeEntryEffect(isSupplier, m.TypeSand, m.Amount, m.Paid, m.Description);
                planEffect += eff;
                if (m.Stamped)
                {
                    if (m.OldRased != walk)
                        problems.Add("ختم صف اليومية العكسي (" + m.SourceId + ") مش متصل باللي قبله.");
                    if (m.RasedNow != m.OldRased + eff)
                        problems.Add("ختم صف اليومية العكسي (" + m.SourceId + ") مابيساويش الرصيد قبله + أثره.");
                }
                else if (m.OldRased != 0m || m.RasedNow != 0m)
                {
                    problems.Add("صف اليومية العكسي (" + m.SourceId + ") عليه رصيد وهو مش مختوم.");
                }
                walk += eff;
            }
            // Three balance checks follow. The plan delta is compared against the original effect
            // and against the plan rows' own effect, and WalletAfter against WalletBefore plus the
            // delta.
            if (origEffect + plan.WalletDelta != 0m)
                problems.Add("حركة رصيد الطرف مابتصفّرش أثر المستند الأصلي.");
            if (planEffect != plan.WalletDelta)
                problems.Add("حركة رصيد الطرف مش مساوية لأثر القيود العكسية.");
            if (plan.WalletAfter != plan.WalletBefore + plan.WalletDelta)
                problems.Add("رصيد الطرف بعد الإلغاء مش مساوي للرصيد قبله + الحركة.");

            // Drawer: pairing + swapped signs + total.
            var drawerOrig = (s.Drawer ?? new List<VoidDrawerRow>()).Where(d => d != null).ToList();
            var drawerPlan = plan.Drawer.Where(d => d != null).ToList();
            foreach (var r in drawerOrig)
            {
                var pair = drawerPlan.Where(d => d.SourceId == r.Id).ToList();
                if (pair.Count != 1)
                {
                    problems.Add("صف الدرج " + r.Id + " له " + pair.Count + " صف عكسي (المفروض واحد).");
                    continue;
                }
                // Swapped means the contra Incoming equals the original Issued and the contra
                // Issued equals the original Incoming.
                if (pair[0].Incoming != r.Issued || pair[0].Issued != r.Incoming)
                    problems.Add("صف الدرج " + r.Id + ": الداخل والخارج في العكسي مش متبدّلين.");
            }
            foreach (var d in drawerPlan)
            {
                if (!drawerOrig.Any(r => r.Id == d.SourceId))
                    problems.Add("صف درج عكسي زيادة مالوش أصل (" + d.SourceId + ").");
            }
            // Original and contra drawer rows, netted together as incoming minus issued, must
            // total zero. DrawerLogDelta must equal the contra rows' net on their own.
            decimal drawerTotal = drawerOrig.Sum(d => d.Incoming - d.Issued)
                                  + drawerPlan.Sum(d => d.Incoming - d.Issued);
            if (drawerTotal != 0m)
                problems.Add("سجل الدرج مابيتصفّرش (الفرق " + drawerTotal + ").");
            if (plan.DrawerLogDelta != drawerPlan.Sum(d => d.Incoming - d.Issued))
                problems.Add("صافي حركة الدرج في الخطة مش مساوي لصفوفها.");

            return problems;
        }
    }
}
