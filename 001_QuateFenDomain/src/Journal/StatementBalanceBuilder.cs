/*
 * Gives each statement row a balance before and after it, then derives the period balances and
 * whether the current wallet balance trails the rows. Build sorts rows by time then Id and marks
 * rows with saved balances as stamped. From the first stamped row onward it takes saved balances
 * and chains unstamped rows on their predecessor. Before that row, or from the wallet when nothing
 * is stamped, it walks backward. The resulting arrays fill the Before and After maps that Result
 * exposes and MovementOf reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// بناء الرصيد قبل/بعد لكل حركة في كشف الحساب:
    ///  • من أول حركة متختمة (رصيد قبل/بعد محفوظ) لقدّام: المحفوظ كما هو،
    ///    والحركات الغير متختمة بتتبني على اللي قبلها.
    ///  • قبل أول ستامب، أو لو مفيش ستامب خالص: استرجاعي —
    ///    بعد آخر حركة = الرصيد الحالي، قبلها = بعد − الأثر.
    /// </summary>
    public static class StatementBalanceBuilder
    {
        /// <summary>فرق الفلوس اللي بنعتبره صفر.</summary>
        private const decimal Eps = 0.005m;

        /// <summary>حد الـ lag: بندوّر في آخر 200 حركة كحد أقصى.</summary>
        private const int MaxLagRows = 200;

        /// <summary>
        /// One statement entry: Effect is its signed change, and StoredOld and StoredNew are its
        /// saved balances. Values below Eps count as not saved.
        /// </summary>
        public struct Row
        {
            public int Id;
            public DateTime Time;
            public decimal Effect;
            public decimal StoredOld;
            public decimal StoredNew;

            public Row(int id, DateTime time, decimal effect, decimal storedOld, decimal storedNew)
            {
                Id = id;
                Time = time;
                Effect = effect;
                StoredOld = storedOld;
                StoredNew = storedNew;
            }
        }

        /// <summary>الحركة متختمة لو الرصيد قبل أو بعد غير صفر، أو أثرها صفر.</summary>
        public static bool IsStamped(decimal storedOld, decimal storedNew, decimal effect)
        {
            // For example, old 0, new 0 and effect 20 is not stamped, while old 50, new 70 is
            // stamped. A zero-effect row is treated as stamped even with no saved balances, so its
            // before and after become its stored values.
            return Math.Abs(storedOld) >= Eps
                || Math.Abs(storedNew) >= Eps
                || Math.Abs(effect) < Eps;
        }

        /// <summary>
        /// wallet is the current balance. from and to bound the period inclusively at both ends.
        /// </summary>
        public static Result Build(IEnumerable<Row> rows, decimal wallet, DateTime from, DateTime to)
        {
            // Null rows give an empty list. Ties in Time are ordered by Id, so the chain does not
            // depend on input order.
            var sorted = (rows ?? Enumerable.Empty<Row>()).OrderBy(r => r.Time).ThenBy(r => r.Id).ToList();
            int count = sorted.Count;
            var before = new Dictionary<int, decimal>(count);
            var after = new Dictionary<int, decimal>(count);
            // With no rows, every balance equals wallet and the shift is zero.
            if (count == 0)
                return new Result(before, after, wallet, wallet, wallet, usedStored: false, walletBehind: false, effective: wallet, shift: 0m);

            var stamped = new bool[count];
            int firstStampedIdx = -1;
            for (int i = 0; i < count; i++)
            {
                stamped[i] = IsStamped(sorted[i].StoredOld, sorted[i].StoredNew, sorted[i].Effect);
                if (stamped[i] && firstStampedIdx < 0) firstStampedIdx = i;
            }

            var bArr = new decimal[count];
            var aArr = new decimal[count];

            if (firstStampedIdx < 0)
            {
                // مفيش ستامب خالص: استرجاعي من الرصيد الحالي.
                decimal balance = wallet;
                // With wallet 100 and effects +30 then −10: the last row gets after 100 and before
                // 110, and the first gets after 110 and before 80.
                for (int i = count - 1; i >= 0; i--)
                {
                    aArr[i] = balance;
                    balance -= sorted[i].Effect;
                    bArr[i] = balance;
                }
            }
            else
            {
                // من أول ستامب لقدّام من الأرصدة المحفوظة، وقبله استرجاعي.
                for (int i = firstStampedIdx; i < count; i++)
                {
                    // Rows [effect 20 unstamped, old 50/new 70, effect 5 unstamped] give the
                    // middle row 50→70 and the last row 70→75. The backward pass below then gives
                    // the first row 30→50.
                    if (stamped[i])
                    {
                        bArr[i] = sorted[i].StoredOld;
                        aArr[i] = sorted[i].StoredNew;
                    }
                    else
                    {
                        // i − 1 always exists here because index firstStampedIdx is stamped
                        // itself. An unstamped row therefore always follows an already filled one.
                        bArr[i] = aArr[i - 1];
                        aArr[i] = bArr[i] + sorted[i].Effect;
                    }
                }
                // Earlier rows end where the next row begins and start at that value minus their
                // own effect.
                for (int i = firstStampedIdx - 1; i >= 0; i--)
                {
                    aArr[i] = bArr[i + 1];
                    bArr[i] = aArr[i] - sorted[i].Effect;
                }
            }

            // Rows sharing an Id overwrite each other in the maps, and the later one in sorted
            // order wins.
            for (int i = 0; i < count; i++)
            {
                before[sorted[i].Id] = bArr[i];
                after[sorted[i].Id] = aArr[i];
            }

            // Closing is the after-balance of the last row, whatever the period.
            decimal closing = aArr[count - 1];

            var inRange = new List<int>();
            for (int i = 0; i < count; i++)
            {
                DateTime t = sorted[i].Time;
                if (t >= from && t <= to) inRange.Add(i);
            }
            decimal openingBal, finalBal;
            // With rows in the period, opening is the first one's before-balance and final is the
            // last one's after-balance.
            if (inRange.Count > 0)
            {
                openingBal = bArr[inRange[0]];
                finalBal = aArr[inRange[inRange.Count - 1]];
            }
            else
            {
                // Because rows are sorted, latestBefore ends on the last row before the period,
                // and earliestAfter stops at the first row after it.
                int latestBefore = -1, earliestAfter = -1;
                for (int i = 0; i < count; i++)
                {
                    DateTime ti = sorted[i].Time;
                    if (ti < from)
                        latestBefore = i;
                    else if (ti > to && earliestAfter < 0)
                        earliestAfter = i;
                }
                // An empty period takes the balance at its edge: after the last earlier row,
                // otherwise before the first later row, otherwise closing.
                if (latestBefore >= 0)
                    openingBal = finalBal = aArr[latestBefore];
                else if (earliestAfter >= 0)
                    openingBal = finalBal = bArr[earliestAfter];
                else
                    openingBal = finalBal = closing;
            }

            // Lag: الرصيد الحالي متأخر لو بيساوي رصيد حركة سابقة.
            bool walletBehind = false;
            // The lag search runs only when wallet and closing differ. With closing 75 and wallet
            // 70, matching an earlier after-balance of 70 marks the wallet as behind.
            if (Math.Abs(wallet - closing) >= Eps)
            {
                int lastIndex = count - 1;
                // The window covers at most MaxLagRows rows before the last one. The last row is
                // left out because its after-balance is closing, which the outer test already
                // ruled out.
                int searchFrom = Math.Max(0, lastIndex - MaxLagRows);
                for (int i = searchFrom; i <= lastIndex - 1 && !walletBehind; i++)
                {
                    if (Math.Abs(wallet - aArr[i]) < Eps) walletBehind = true;
                }
                // When the window reaches the first row, the balance before that row also counts
                // as a match.
                if (!walletBehind && searchFrom == 0 && Math.Abs(wallet - bArr[0]) < Eps)
                    walletBehind = true;
            }

            // When behind, closing is taken as current and PendingShift is the gap (75 − 70 = 5 in
            // the example). Otherwise the wallet stands and the shift is zero.
            decimal effective = walletBehind ? closing : wallet;
            decimal pendingShift = effective - wallet;
            return new Result(before, after, openingBal, closing, finalBal,
                usedStored: firstStampedIdx >= 0, walletBehind: walletBehind,
                effective: effective, shift: pendingShift);
        }

        /// <summary>
        /// Read-only outcome of Build. The maps are keyed by row Id.
        /// </summary>
        public sealed class Result
        {
            public IReadOnlyDictionary<int, decimal> Before { get; }
            public IReadOnlyDictionary<int, decimal> After { get; }
            public decimal OpeningBalance { get; }
            public decimal ClosingBalance { get; }
            public decimal FinalBalance { get; }
            public bool UsedStoredBalances { get; }
            public bool WalletBehindLedger { get; }
            public decimal EffectiveCurrentBalance { get; }
            public decimal PendingShift { get; }

            /// <summary>
            /// An unknown Id gives 0. Otherwise the result is after minus before: Effect for an
            /// unstamped row, and StoredNew − StoredOld for a stamped one.
            /// </summary>
            public decimal MovementOf(int id)
            {
                if (!After.TryGetValue(id, out var a) || !Before.TryGetValue(id, out var b)) return 0m;
                return a - b;
            }

            internal Result(
                Dictionary<int, decimal> before,
                Dictionary<int, decimal> after,
                decimal opening,
                decimal closing,
                decimal final,
                bool usedStored,
                bool walletBehind,
                decimal effective,
                decimal shift)
            {
                Before = before;
                After = after;
                OpeningBalance = opening;
                ClosingBalance = closing;
                FinalBalance = final;
                UsedStoredBalances = usedStored;
                WalletBehindLedger = walletBehind;
                EffectiveCurrentBalance = effective;
                PendingShift = shift;
            }
        }
    }
}
