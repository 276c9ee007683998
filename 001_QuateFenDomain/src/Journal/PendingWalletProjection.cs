/*
 * Computes a running balance for each party across pending journal rows. PartyKindOf decides
 * whether a row's type belongs to a customer or a supplier. WalletDelta turns the type, bill type,
 * amount and paid value into a signed change. Project walks the rows in the given order, seeds
 * each party from the caller's opening balance and reports before and after values through a
 * callback; labels missing from the switches give no kind and no change.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    public static class PendingWalletProjection
    {
        public const string BILL_CASH_AR = "نقدي";
        public const string BILL_CREDIT_AR = "آجل";
        public const string MOBILE_COLLECT = "تحصيل دفعة";
        public const string MOBILE_COLLECT_INSTALLMENT = "تحصيل قسط";

        /// <summary>
        /// Matches by substring: Cash anywhere in the text, ignoring case, or BILL_CASH_AR anywhere
        /// as exact text. Null or blank input counts as non-cash.
        /// </summary>
        public static bool IsCashCode(string billTypeArabicOrCode)
        {
            if (string.IsNullOrWhiteSpace(billTypeArabicOrCode)) return false;
            var t = billTypeArabicOrCode.Trim();
            if (t.IndexOf("Cash", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return t.IndexOf(BILL_CASH_AR, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// The two switches must be kept in step: a label added to WalletDelta but not here never
        /// reaches WalletDelta from Project, because Project skips rows whose kind is None.
        /// </summary>
        public static PendingPartyKind PartyKindOf(string typeSand)
        {
            if (string.IsNullOrEmpty(typeSand)) return PendingPartyKind.None;
            switch (typeSand)
            {
                case JournalEntryClassifier.SALE:
                case JournalEntryClassifier.COLLECT_CUSTOMER_SHORT:
                case JournalEntryClassifier.SALE_INSTALLMENT:
                case JournalEntryClassifier.SALES_RETURN:
                case JournalEntryClassifier.SALE_LEGACY_ALT:
                case MOBILE_COLLECT:
                case JournalEntryClassifier.SALES_RETURN_ALT:
                case JournalEntryClassifier.CHEQUE_COLLECT:
                case MOBILE_COLLECT_INSTALLMENT:
                case JournalEntryClassifier.SALES_RETURN_DISBURSE:
                case JournalEntryClassifier.PAYOUT_CUSTOMER:
                case JournalEntryClassifier.COLLECT_CUSTOMER:
                case JournalEntryClassifier.COLLECT_CUSTOMER_VCASH:
                case JournalEntryClassifier.COLLECT_CUSTOMER_BANK:
                case JournalEntryClassifier.PAYOUT_CUSTOMER_BANK:
                case JournalEntryClassifier.CHEQUE_COLLECT_POS:
                case JournalEntryClassifier.PAYOUT_CUSTOMER_2:
                case JournalEntryClassifier.PAYOUT_CUSTOMER_VCASH:
                    return PendingPartyKind.Customer;
                case JournalEntryClassifier.PURCHASE_RETURN:
                case JournalEntryClassifier.PURCHASE_RETURN_DISBURSE:
                case JournalEntryClassifier.PAY_SUPPLIER:
                case JournalEntryClassifier.PURCHASE:
                case JournalEntryClassifier.PAY_SUPPLIERS:
                case JournalEntryClassifier.CHEQUE_PAY_POS:
                case JournalEntryClassifier.REFUND_FROM_SUPPLIER:
                    return PendingPartyKind.Supplier;
                default: return PendingPartyKind.None;
            }
        }

        public static decimal WalletDelta(
            string typeSand,
            string billTypeArabicOrCode,
            decimal amount,
            decimal paid)
        {
            if (string.IsNullOrEmpty(typeSand)) return 0m;
            // toWallet is the unpaid part, clamped at zero. Example: a SALE with amount 1000 and
            // paid 400 gives toWallet 600 and a delta of -600; if paid exceeds amount, the delta
            // is 0.
            var toWallet = Math.Max(amount - paid, 0m);
            var isCash = IsCashCode(billTypeArabicOrCode);
            switch (typeSand)
            {
                case JournalEntryClassifier.SALE:
                case JournalEntryClassifier.SALE_INSTALLMENT:
                case JournalEntryClassifier.SALE_LEGACY_ALT:
                    return -toWallet;
                case JournalEntryClassifier.SALES_RETURN:
                case JournalEntryClassifier.SALES_RETURN_ALT:
                    // Returns on cash bills move nothing; on other bills the unpaid part is added
                    // back.
                    return isCash ? 0m : toWallet;
                case JournalEntryClassifier.SALES_RETURN_DISBURSE:
                    return 0m;
                // Collections and payments use the full amount and ignore paid: customer
                // collections and supplier payments add it, while customer payouts and supplier
                // refunds subtract it.
                case JournalEntryClassifier.COLLECT_CUSTOMER_SHORT:
                case MOBILE_COLLECT:
                case JournalEntryClassifier.CHEQUE_COLLECT:
                case MOBILE_COLLECT_INSTALLMENT:
                case JournalEntryClassifier.COLLECT_CUSTOMER:
                case JournalEntryClassifier.COLLECT_CUSTOMER_VCASH:
                case JournalEntryClassifier.COLLECT_CUSTOMER_BANK:
                case JournalEntryClassifier.CHEQUE_COLLECT_POS:
                    return amount;
                case JournalEntryClassifier.PAYOUT_CUSTOMER:
                case JournalEntryClassifier.PAYOUT_CUSTOMER_BANK:
                case JournalEntryClassifier.PAYOUT_CUSTOMER_2:
                case JournalEntryClassifier.PAYOUT_CUSTOMER_VCASH:
                    return -amount;
                case JournalEntryClassifier.PURCHASE:
                    return -toWallet;
                case JournalEntryClassifier.PURCHASE_RETURN:
                    return isCash ? 0m : toWallet;
                case JournalEntryClassifier.PURCHASE_RETURN_DISBURSE:
                    return 0m;
                case JournalEntryClassifier.PAY_SUPPLIER:
                case JournalEntryClassifier.PAY_SUPPLIERS:
                case JournalEntryClassifier.CHEQUE_PAY_POS:
                    return amount;
                case JournalEntryClassifier.REFUND_FROM_SUPPLIER:
                    return -amount;
                default:
                    return 0m;
            }
        }

        /// <summary>
        /// Rows are processed in list order, so the caller must pass them chronologically. A null
        /// or empty list, or any null required delegate, returns 0 without calling anything; only
        /// billType may be null. The result counts the rows passed to applyBalances.
        /// </summary>
        public static int Project<T>(
            IReadOnlyList<T> pendingRowsChronological,
            Func<string, decimal> openingBalanceForParty,
            Func<T, string> partyKey,
            Func<T, string> typeSand,
            Func<T, string> billType,
            Func<T, decimal> amount,
            Func<T, decimal> paid,
            Action<T, decimal, decimal> applyBalances)
        {
            if (pendingRowsChronological == null || pendingRowsChronological.Count == 0) return 0;
            if (openingBalanceForParty == null || partyKey == null || typeSand == null ||
                amount == null || paid == null || applyBalances == null) return 0;

            var running = new Dictionary<string, decimal>(StringComparer.Ordinal);
            int applied = 0;

            for (int i = 0; i < pendingRowsChronological.Count; i++)
            {
                var row = pendingRowsChronological[i];
                if (row == null) continue;
                try
                {
                    var key = partyKey(row);
                    // Keys are compared ordinally and are not trimmed, so names that differ in
                    // spacing or case are separate parties. Blank keys are skipped.
                    if (string.IsNullOrWhiteSpace(key)) continue;

                    var ts = typeSand(row);
                    var kind = PartyKindOf(ts);
                    if (kind == PendingPartyKind.None) continue;

                    decimal prev;
                    // The opening balance is read only the first time a party appears, and after
                    // that the running value carries on. Example: opening 100, then a SALE of 1000
                    // with 400 paid gives 100 then -500, and a later COLLECT_CUSTOMER of 300 gives
                    // -500 then -200.
                    if (!running.TryGetValue(key, out prev))
                    {
                        prev = openingBalanceForParty(key);
                        running[key] = prev;
                    }

                    var delta = WalletDelta(ts, billType == null ? null : billType(row), amount(row), paid(row));
                    var walletBefore = prev;
                    var walletAfter = prev + delta;
                    // The running value is stored before applyBalances runs, so if that callback
                    // throws, the party's balance still advances while the row is not counted.
                    running[key] = walletAfter;

                    applyBalances(row, walletBefore, walletAfter);
                    applied++;
                }
                catch
                {
                }
            }

            return applied;
        }
    }
}
