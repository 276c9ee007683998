using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Contracting;
using QuateFen.Domain.Journal;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// Shared ledger math for a party's wallet: the daftar and the wallet are recomputed
    /// from one formula over one chain.
    /// </summary>
    /// <remarks>
    /// Beyond the drift-vs-stored view (Scan), two more detectors, both pure:
    ///  - FindChainGaps: row i's redundant OldRased disagreeing with row i-1's RasedNow
    ///    (compared with a tolerance).
    ///  - FindRowMathErrors: row i's own OldRased+Effect != its own RasedNow — checked
    ///    only for the types whose effect is verifiable.
    /// </remarks>
    public static class AccountLedgerConsistency
    {
        /// <summary>
        /// The types that move a party's wallet on the given side. A type in neither set
        /// moves nothing (off-ledger movements and internal notes).
        /// </summary>
        public static bool IsInScope(bool isSupplier, string typeSand)
        {
            // A null or empty type moves nothing on either side.
            var t = typeSand ?? "";
            if (t.Length == 0) return false;
            // The opening types count on both sides, before the side-specific lists are checked.
            if (t == "رصيد أول المده" || t == "رصيد افتتاحي") return true;
            var supplierScope =
                t == "فاتورة مشتريات" || t == "مرتجع مشتريات" || t == "صرف مرتجع مشتريات" ||
                t == "تحصيل دفعة من المورد" || t == "تسديد دفعة للمورد" ||
                t == "تسديد دفعة للمورد بشيك" || t == "دفع شيك" || t == "دفع شيك من الخزنة" ||
                t == "دفع شيك من البنك" || t == "شراء أصل ثابت آجل";
            var customerScope =
                t == "فاتورة مبيعات" || t == "مرتجع مبيعات" || t == "صرف مرتجع مبيعات" ||
                t == "تحصيل دفعة من عميل" || t == "تحصيل دفعة من العميل فودافون كاش" ||
                t == "تحصيل دفعة من العميل الي الحساب البنكي" || t == "تحصيل دفعة من العميل بشيك" ||
                t == "تحصيل شيك" || t == "تحصيل شيك من الخزنة" || t == "تحصيل شيك من البنك" ||
                t == "رصيد مستلم من شيك" || t == "تسديد دفعة لعميل" || t == "تسديد دفعة للعميل" ||
                t == "تسديد دفعة الي العميل فودافون كاش" ||
                t == "تسديد دفعة الي العميل من الحساب البنكي" ||
                ContractingLedger.AffectsCustomerWallet(t);
            return isSupplier ? supplierScope : customerScope;
        }

        /// <summary>
        /// What ONE entry does to its party's wallet. Positive = the wallet RISES.
        /// The customer side takes the unified effect as is; the supplier side re-signs
        /// it per type.
        /// </summary>
        public static decimal ComputeEntryEffect(bool isSupplier, string typeSand, decimal amount,
            decimal paid, string description)
        {
            var t = typeSand ?? "";
            if (!IsInScope(isSupplier, t)) return 0m;
            // The unified effect is computed even for suppliers, because most supplier types reuse
            // it either as is or negated.
            var unified = DaftarEffectCalculator.ComputeUnifiedEffect(t, amount, paid, description ?? "");
            if (isSupplier)
            {
                // A purchase return uses the raw amount and never reaches the switch. Its case in
                // the negated group below can never be hit.
                if (t == "مرتجع مشتريات") return amount;
                switch (t)
                {
                    case "تسديد دفعة للمورد":
                    case "دفع شيك من الخزنة":
                    case "تسديد دفعة للمورد بشيك":
                    case "دفع شيك":
                    case "دفع شيك من البنك":
                    case "تحصيل دفعة من المورد":
                        return unified;
                    case "شراء أصل ثابت آجل":
                    case "صرف مرتجع مشتريات":
                    case "فاتورة مشتريات":
                    case "رصيد أول المده":
                    case "مرتجع مشتريات":
                    case "رصيد افتتاحي":
                        // These supplier types raise the debt, so the unified sign is flipped. For
                        // example, a unified -500 on a purchase bill becomes +500.
                        return -unified;
                    default:
                        // Only reachable if IsInScope accepts a supplier type that this switch
                        // does not list; such a type moves nothing.
                        return 0m;
                }
            }
            return unified;
        }

        /// <summary>The opening figure, then every entry's effect in order.</summary>
        public static decimal ComputeExpectedBalance(bool isSupplier, decimal initialWallet,
            IEnumerable<LedgerEntry> entries)
        {
            // Entries are summed in the order given. Null entries are skipped, and a null sequence
            // returns the opening figure unchanged.
            var v = initialWallet;
            if (entries == null) return v;
            foreach (var e in entries)
            {
                if (e == null) continue;
                v += ComputeEntryEffect(isSupplier, e.TypeSand, e.Amount, e.Paid, e.Description);
            }
            return v;
        }

        /// <summary>
        /// A row's OldRased disagreeing with the RasedNow of the previous balance-carrying
        /// row. Blank rows and opening rows are skipped. Returned in input order.
        /// </summary>
        public static List<ChainGap> FindChainGaps(IEnumerable<LedgerEntry> entries,
            decimal tolerance = 0.01m)
        {
            var gaps = new List<ChainGap>();
            if (entries == null) return gaps;
            LedgerEntry prev = null;
            foreach (var r in entries)
            {
                // Unstamped rows neither get checked nor become prev, so the chain links across
                // them. For example, rows stamped 100→150, then blank, then 150→170 give no gap.
                if (r == null || !CarriesBalance(r)) continue;
                // Opening rows are skipped and also do not become prev, so the row after an
                // opening is compared with the row before the opening, if any.
                if (IsOpeningBalanceType(r.TypeSand)) continue;
                if (prev != null)
                {
                    // The gap is signed: this row's OldRased minus the previous RasedNow. A row
                    // starting at 160 after one ending at 150 gives a gap of +10.
                    var gap = r.OldRased - prev.RasedNow;
                    if (Math.Abs(gap) > tolerance)
                        gaps.Add(new ChainGap
                        {
                            EntryId = r.Id,
                            Date = r.Date,
                            TypeSand = r.TypeSand,
                            PreviousRasedNow = prev.RasedNow,
                            ThisOldRased = r.OldRased,
                            Gap = gap
                        });
                }
                prev = r;
            }
            return gaps;
        }

        /// <summary>
        /// Only the (side, type) cells whose effect can be checked against the row's own
        /// balances; opening rows and reservation bills are excluded.
        /// </summary>
        public static bool IsRowMathVerifiable(bool isSupplier, string typeSand, string description)
        {
            var t = typeSand ?? "";
            if (!IsInScope(isSupplier, t)) return false;
            if (IsOpeningBalanceType(t)) return false;
            // Reservation bills are described as "حجز". They never count as verifiable, whatever
            // their type.
            if ((description ?? "") == "حجز") return false;
            return isSupplier
                ? (t == "فاتورة مشتريات" || t == "تسديد دفعة للمورد")
                : (t == "فاتورة مبيعات" ||
                   t == "تحصيل دفعة من عميل" ||
                   t == "تحصيل دفعة من العميل فودافون كاش" ||
                   t == "تسديد دفعة للعميل" ||
                   t == "تسديد دفعة الي العميل فودافون كاش" ||
                   ContractingLedger.AffectsCustomerWallet(t));
        }

        /// <summary>
        /// Each stamped, verifiable row is checked against itself. For example, OldRased 100,
        /// effect +50 and RasedNow 160 give a Delta of +10. Rows within the tolerance are not
        /// reported.
        /// </summary>
        public static List<RowMathError> FindRowMathErrors(bool isSupplier, IEnumerable<LedgerEntry> entries,
            decimal tolerance = 0.01m)
        {
            var errors = new List<RowMathError>();
            if (entries == null) return errors;
            foreach (var e in entries)
            {
                if (e == null || !CarriesBalance(e)) continue;
                if (!IsRowMathVerifiable(isSupplier, e.TypeSand, e.Description)) continue;
                var effect = ComputeEntryEffect(isSupplier, e.TypeSand, e.Amount, e.Paid, e.Description);
                var expected = e.OldRased + effect;
                var delta = e.RasedNow - expected;
                if (Math.Abs(delta) <= tolerance) continue;
                errors.Add(new RowMathError
                {
                    EntryId = e.Id,
                    Date = e.Date,
                    TypeSand = e.TypeSand,
                    Description = e.Description,
                    Amount = e.Amount,
                    Paid = e.Paid,
                    OldRased = e.OldRased,
                    Effect = effect,
                    ExpectedRasedNow = expected,
                    ActualRasedNow = e.RasedNow,
                    Delta = delta
                });
            }
            return errors;
        }

        /// <summary>The two opening-balance types.</summary>
        public static bool IsOpeningBalanceType(string typeSand)
        {
            return typeSand == "رصيد أول المده" || typeSand == "رصيد افتتاحي";
        }

        /// <summary>
        /// Carries a balance — OldRased or RasedNow non-zero. A row can have RasedNow == 0
        /// legitimately (a payment that exactly clears the balance); a row with both zero
        /// was never stamped.
        /// </summary>
        public static bool CarriesBalance(LedgerEntry e)
        {
            // Only both-zero counts as blank. A row that was genuinely stamped 0→0 is therefore
            // treated as blank as well.
            return e != null && (e.OldRased != 0m || e.RasedNow != 0m);
        }

        /// <summary>Scan one party's entries against one stored wallet figure.</summary>
        public static AccountDrift Scan(
            int partyId, string partyName, bool isSupplier,
            decimal initialWallet, decimal storedBalance,
            IEnumerable<LedgerEntry> entries,
            decimal tolerance = 0.01m)
        {
            // In-scope rows only, in the order given.
            var ledger = (entries ?? Enumerable.Empty<LedgerEntry>())
                .Where(x => x != null && IsInScope(isSupplier, x.TypeSand))
                .ToList();
            // Any opening row anywhere in the scoped list switches the basis to 0.
            var hasOpening = ledger.Any(x => x.TypeSand == "رصيد أول المده" || x.TypeSand == "رصيد افتتاحي");
            // The opening row seeds its own first balance, so initialWallet is not added again.
            var basis = hasOpening ? 0m : initialWallet;
            var expected = ComputeExpectedBalance(isSupplier, basis, ledger);
            var drift = expected - storedBalance;

            // The wallet-mechanics check: does the wallet agree with its last entry?
            // The newest balance-carrying, non-opening row heads the chain.
            int start = -1;
            // The search runs backwards for the newest stamped, non-opening row. Rows after it are
            // unstamped, apart from purchase returns handled below.
            for (var i = ledger.Count - 1; i >= 0; i--)
                if (CarriesBalance(ledger[i]) && !IsOpeningBalanceType(ledger[i].TypeSand)) { start = i; break; }

            decimal chainEnd;
            if (start < 0)
            {
                // No numeric history: the wallet stands as-is.
                chainEnd = storedBalance;
            }
            else
            {
                chainEnd = ledger[start].RasedNow;
                for (var j = start + 1; j < ledger.Count; j++)
                {
                    var e = ledger[j];
                    // A purchase return right after a payout of the same amount is a pair;
                    // any other purchase return is applied even without a stamped balance.
                    bool pairedBankingOutflow = isSupplier && e.TypeSand == "مرتجع مشتريات" && j > 0
                        && ledger[j - 1].TypeSand == "صرف مرتجع مشتريات"
                        && ledger[j - 1].Amount == e.Amount;
                    bool contractingBankOutflow = isSupplier && e.TypeSand == "مرتجع مشتريات" && !pairedBankingOutflow;

                    // Unstamped rows after the chain head add nothing, except unpaired supplier
                    // purchase returns, which still add their amount.
                    if (CarriesBalance(e) || contractingBankOutflow)
                        chainEnd += ComputeEntryEffect(isSupplier, e.TypeSand, e.Amount, e.Paid, e.Description);
                }
            }
            // Positive means the stored wallet is above where the chain ends.
            var walletDrift = storedBalance - chainEnd;

            var gaps = FindChainGaps(ledger, tolerance);
            var errors = FindRowMathErrors(isSupplier, ledger, tolerance);

            // The distinct types are computed first so the count query can be skipped when the
            // list is empty. Both apply the same filter.
            var unverifiedTypes = ledger
                .Where(x => CarriesBalance(x) && !IsRowMathVerifiable(isSupplier, x.TypeSand, x.Description))
                .Select(x => x.TypeSand)
                .Distinct()
                .ToList();

            var drifts = new AccountDrift
            {
                PartyId = partyId,
                PartyName = partyName ?? "",
                IsSupplier = isSupplier,
                StoredBalance = storedBalance,
                ChainEndBalance = chainEnd,
                WalletDrift = walletDrift,
                HasWalletDrift = Math.Abs(walletDrift) > tolerance,
                RepairDelta = ComputeRepairDelta(storedBalance, chainEnd),
                ExpectedBalance = expected,
                Drift = drift,
                HasDrift = Math.Abs(drift) > tolerance,
                EntriesScanned = ledger.Count,
                BlankBalanceEntryIds = ledger
                    .Where(x => !CarriesBalance(x))
                    .Select(x => x.Id)
                    .ToList(),
                ChainGaps = gaps,
                TotalChainGap = gaps.Sum(g => Math.Abs(g.Gap)),
                RowMathErrors = errors,
                TotalRowMathAbs = errors.Sum(x => Math.Abs(x.Delta)),
                UnverifiedEntryCount = unverifiedTypes.Count == 0 ? 0 : ledger.Count(x =>
                    CarriesBalance(x) && !IsRowMathVerifiable(isSupplier, x.TypeSand, x.Description)),
                UnverifiedTypes = unverifiedTypes
            };
            // Wallet drift or row math errors are a money error; chain gaps alone are forensic only.
            drifts.Severity =
                drifts.HasWalletDrift || drifts.RowMathErrors.Count > 0 ? AccountIssueSeverity.MoneyError
                : drifts.ChainGaps.Count > 0 ? AccountIssueSeverity.ForensicOnly
                : AccountIssueSeverity.Healthy;
            // The diagnosis is built last because it reads Severity inputs and totals already set
            // on drifts.
            drifts.Diagnosis = BuildDiagnosis(drifts);
            return drifts;
        }

        public static decimal ComputeRepairDelta(decimal storedBalance, decimal chainEndBalance)
        {
            return chainEndBalance - storedBalance;
        }

        private static string BuildDiagnosis(AccountDrift d)
        {
            // Returning here also hides a row-level Drift, or unverified rows, when the chain and
            // wallet agree.
            if (!d.HasWalletDrift && d.ChainGaps.Count == 0 && d.RowMathErrors.Count == 0)
                return "سليم — المحفظة مطابقة لنهاية سلسلة الدفتر والسلسلة متصلة.";

            var parts = new List<string>();
            if (d.RowMathErrors.Count > 0)
            {
                var w = d.RowMathErrors[0];
                parts.Add($"🔴 {d.RowMathErrors.Count} قيد فيه خطأ حسابي بإجمالي {d.TotalRowMathAbs:N2} " +
                          $"(أولها القيد #{w.EntryId} «{w.TypeSand}»: المفروض {w.ExpectedRasedNow:N2} " +
                          $"والمسجَّل {w.ActualRasedNow:N2} — فرق {w.Delta:N2}).");
            }
            if (d.HasWalletDrift)
            {
                var direction = d.WalletDrift > 0 ? "أعلى" : "أقل";
                parts.Add($"🔴 المحفظة {direction} من آخر رصيد في الدفتر بـ{Math.Abs(d.WalletDrift):N2} — " +
                          "يعني قيد اتسجّل والمحفظة ما اتحدّثتش (أو العكس).");
            }
            if (d.ChainGaps.Count > 0)
            {
                var w = d.ChainGaps[0];
                parts.Add($"{d.ChainGaps.Count} انقطاع في سلسلة الرصيد " +
                          $"(أولها القيد #{w.EntryId} «{w.TypeSand}»: " +
                          $"السابق انتهى بـ{w.PreviousRasedNow:N2} وده بادئ بـ{w.ThisOldRased:N2}).");
            }
            // The recomputed Drift is shown only when it differs from WalletDrift by more than
            // 0.01, since otherwise it repeats the wallet line.
            if (d.HasDrift && Math.Abs(d.Drift - d.WalletDrift) > 0.01m)
                parts.Add($"(استرشادي: إعادة الحساب الموحَّد بتدّي فرقاً {d.Drift:N2} — " +
                          "بتختلف بالتصميم لو الطرف عميل ومورد معاً)");
            if (d.UnverifiedEntryCount > 0)
                parts.Add($"(⚪ {d.UnverifiedEntryCount} قيد نوعه مش متحقَّق منه في الفحص ده: " +
                          string.Join("، ", d.UnverifiedTypes) + " — مش متقال عنه صح ولا غلط)");
            // An empty list here would give an empty string, but any path that reaches this point
            // has already added at least one part.
            return string.Join(" · ", parts);
        }

        // ------------------------------------- PURE DATA TYPES (no model coupling) -------------------------------------

        public sealed class LedgerEntry
        {
            public int Id;
            public DateTime Date;
            public string TypeSand;
            public string Description;
            public decimal Amount;
            public decimal Paid;
            public decimal OldRased;
            public decimal RasedNow;
        }

        /// <summary>
        /// One chain jump: the row's OldRased disagreed with the previous row's RasedNow
        /// by Gap.
        /// </summary>
        public sealed class ChainGap
        {
            public int EntryId;
            public DateTime Date;
            public string TypeSand;
            public decimal PreviousRasedNow;
            public decimal ThisOldRased;
            public decimal Gap;
        }

        /// <summary>
        /// One per-row math mismatch: OldRased + Effect != RasedNow by Delta, on a
        /// verifiable type only.
        /// </summary>
        public sealed class RowMathError
        {
            public int EntryId;
            public DateTime Date;
            public string TypeSand;
            public string Description;
            public decimal Amount;
            public decimal Paid;
            public decimal OldRased;
            public decimal Effect;
            public decimal ExpectedRasedNow;
            public decimal ActualRasedNow;
            public decimal Delta;
        }

        /// <summary>One party's scan result.</summary>
        public sealed class AccountDrift
        {
            public int PartyId;
            public string PartyName;
            public bool IsSupplier;
            public decimal StoredBalance;
            /// <summary>
            /// For a ledger with no stamped row this equals StoredBalance, so WalletDrift is 0.
            /// </summary>
            public decimal ChainEndBalance;       // the wallet the ledger says it should be
            public decimal WalletDrift;           // stored - ChainEnd
            public bool HasWalletDrift;
            /// <summary>
            /// Equals ChainEndBalance - StoredBalance, the negation of WalletDrift.
            /// </summary>
            public decimal RepairDelta;
            public decimal ExpectedBalance;       // recomputed from the opening figure
            /// <summary>
            /// ExpectedBalance minus StoredBalance.
            /// </summary>
            public decimal Drift;
            public bool HasDrift;
            public int EntriesScanned;
            public List<int> BlankBalanceEntryIds = new List<int>();
            public List<ChainGap> ChainGaps = new List<ChainGap>();
            public decimal TotalChainGap;
            public List<RowMathError> RowMathErrors = new List<RowMathError>();
            public decimal TotalRowMathAbs;
            /// <summary>
            /// Counts stamped rows rather than types, so two rows of the same unverified type count
            /// as 2.
            /// </summary>
            public int UnverifiedEntryCount;
            public List<string> UnverifiedTypes = new List<string>();
            public AccountIssueSeverity Severity;
            public string Diagnosis = "";
        }
    }
}
