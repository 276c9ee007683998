/*
 * Computes the expected cash in the cashier drawer from journal entries without touching a
 * database. ComputeShiftMovement sorts each entry into a bucket by its exact type text and
 * combines the buckets with fixed signs. ComputeSnapshot runs it twice: over every entry plus the
 * summed opening balances for the expected drawer, and over entries after the latest close
 * transfer for the current shift. EntryDrawerEffect reuses the same sum for one entry. The cheque
 * helpers decide whether a cheque moved drawer cash. The highest close-transfer Id is the boundary
 * shared by snapshots and the close idempotency key.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// Calculator المتوقع في درج الكاشير (pure — بدون ADO) من حركات اليومية.
    /// فرق الوردية = الفعلي في الدرج − المتوقع في الدرج.
    /// </summary>
    public static class ShiftDrawerCalculator
    {
        /// <summary>
        /// Entries of this type are subtracted from the movement. The highest Id among them marks
        /// where the current shift begins.
        /// </summary>
        public const string CLOSE_TRANSFER = "ترحيل الي الخزنة";
        /// <summary>
        /// Opening-balance entries match no case in ComputeShiftMovement's switch. Only
        /// ComputeSnapshot sums them into the expected drawer.
        /// </summary>
        public const string DRAWER_OPENING = "رصيد إفتتاحي لدرج النقدية";

        /// <summary>
        /// صافي تأثير الحركات على درج النقدية (بدون الرصيد الافتتاحي).
        /// </summary>
        public static decimal ComputeShiftMovement(IEnumerable<ShiftJournalEntry> entries)
        {
            // A null sequence yields zero movement.
            if (entries == null) return 0m;

            // Each bucket collects one group of entry types. Most read Amount, while the invoice
            // buckets and the shipment receivable read Paid.
            decimal salesPaid = 0m, salesWalletPaid = 0m, servicePaid = 0m;
            decimal returnAmount = 0m, arCollected = 0m, arAmountCollected = 0m;
            decimal arPaid = 0m, arCheque = 0m;
            decimal apPaid = 0m, apWalletPaid = 0m, apBankPaid = 0m;
            decimal apReturnAmount = 0m, apPaidAmt = 0m, apPaidCash = 0m;
            decimal apCollected = 0m, apCollectedCash = 0m, reserveToDrawer = 0m;
            decimal closeTransfer = 0m;
            decimal vouchers = 0m, sessions = 0m, shipReceivable = 0m;
            decimal shipCollected = 0m, shipPaid = 0m, investCapital = 0m, investPayout = 0m;
            decimal chequePayFromReserve = 0m;
            decimal contractingFlow = 0m;
            decimal fixedAssetFlow = 0m;

            foreach (var e in entries)
            {
                if (e == null) continue;
                // A null type becomes empty and matches no case, but it still reaches the
                // contracting and fixed-asset delta calls below.
                string type = e.TypeSand ?? "";
                switch (type)
                {
                    case "فاتورة مبيعات":
                        salesPaid += e.Paid;
                        break;
                    case "فاتورة مبيعات نقدي الدفع بواسطة محفظة الكترونية":
                        salesWalletPaid += e.Paid;
                        break;
                    case "تكاليف خدمة":
                        servicePaid += e.Paid;
                        break;
                    case "صرف مرتجع مبيعات":
                        // A sales-return refund counts only when ReturnRefundPolicy does not
                        // classify it as a wallet refund for this description.
                        if (!Returns.ReturnRefundPolicy.IsWalletRefund(type, e.Description))
                            returnAmount += e.Amount;
                        break;
                    case "تحصيل دفعة من عميل":
                        arAmountCollected += e.Amount;
                        // arAmountCollected takes every customer collection, and arCollected takes
                        // those that are neither the batch description nor an installment. The
                        // final sum adds the first and subtracts the second. For example, 100 with
                        // the batch description, 50 installment and 30 other give 180 − 30 = +150.
                        if (e.Description != "دفعات" && !IsCashInstallmentCollection(type, e.Description))
                            arCollected += e.Amount;
                        break;
                    case "تسديد دفعة للعميل":
                        arPaid += e.Amount;
                        break;
                    case "فاتورة مشتريات":
                        apPaid += e.Paid;
                        break;
                    case "فاتورة مشتريات نقدي الدفع بواسطة محفظة الكترونية":
                        apWalletPaid += e.Paid;
                        break;
                    case "فاتورة مشتريات الدفع بواسطة الحساب البنكي":
                        apBankPaid += e.Paid;
                        break;
                    case "صرف مرتجع مشتريات":
                        if (!Returns.ReturnRefundPolicy.IsWalletRefund(type, e.Description))
                            apReturnAmount += e.Amount;
                        break;
                    case "تسديد دفعة للمورد":
                        apPaidAmt += e.Amount;
                        // Every supplier payment is subtracted through supplierNet, and non-batch
                        // ones are added back through apPaidCash. So only batch-described payments
                        // lower the drawer: 80 batch plus 20 other give −100 + 20 = −80.
                        if (e.Description != "دفعات") apPaidCash += e.Amount;
                        break;
                    case "تحصيل دفعة من المورد":
                        apCollected += e.Amount;
                        // By the same pairing, supplier collections raise the drawer only when
                        // described as a batch, because apCollectedCash cancels the rest.
                        if (e.Description != "دفعات") apCollectedCash += e.Amount;
                        break;
                    case "رصيد مستلم من الخزنة":
                        reserveToDrawer += e.Amount;
                        break;
                    case "تحصيل شيك":
                    case "تحصيل دفعة من العميل بشيك":
                    case "تحصيل شيك من الخزنة":
                    case "تحصيل شيك من البنك":
                    case "رصيد مستلم من شيك":
                        // Only cheques whose location resolves to the cash drawer count. The
                        // explicit reserve and bank types never count. The explicit drawer type
                        // always counts. The two generic types count only when their description
                        // points to the drawer.
                        if (IsChequeCollection(type) &&
                            GetChequeLocation(type, e.Description) == ChequeLocation.CashDrawer)
                            arCheque += e.Amount;
                        break;
                    case "دفع شيك":
                    case "تسديد دفعة للمورد بشيك":
                    case "دفع شيك من الخزنة":
                    case "دفع شيك من البنك":
                        // Cheque payments reduce the drawer under the same location rule.
                        if (IsChequePayment(type) &&
                            GetChequeLocation(type, e.Description) == ChequeLocation.CashDrawer)
                            chequePayFromReserve += e.Amount;
                        break;
                    case CLOSE_TRANSFER:
                        closeTransfer += e.Amount;
                        break;
                    case "سند مصروفات":
                        vouchers += e.Amount;
                        break;
                    case "جلسات":
                        sessions += e.Amount;
                        break;
                    case "مستحق شحنة على شركة شحن":
                        // Shipment receivables read Paid, not Amount, and are subtracted in the
                        // final sum.
                        shipReceivable += e.Paid;
                        break;
                    case "تحصيل من شركة شحن":
                        shipCollected += e.Amount;
                        break;
                    case "تسديد لشركة شحن":
                        shipPaid += e.Amount;
                        break;
                    case "إيداع رأس مال مستثمر":
                        investCapital += e.Amount;
                        break;
                    case "صرف أرباح مستثمر":
                    case "سحب رأس مال مستثمر":
                        investPayout += e.Amount;
                        break;
                }
                // سحب/تأثير مقاول — بيتحسب على كل حركة.
                contractingFlow += Contracting.ContractingLedger.DrawerDeltaOf(
                    type, e.Amount);
                // موبيليا/معدات (شراء/بيع/تلف-فقد/قسط).
                fixedAssetFlow += Domain.FixedAssets.FixedAssetLedger.DrawerDeltaOf(
                    type, e.Amount);
            }

            // Paid sales plus all customer collections, less cash sales returns, payments to
            // customers and wallet-paid sales.
            decimal customerNet = salesPaid + arAmountCollected - returnAmount - arPaid - salesWalletPaid;
            // supplierNet is subtracted as a whole, so each sign here flips in the result. For
            // example, apPaid lowers the drawer and apReturnAmount raises it.
            decimal supplierNet = apPaid + apPaidAmt - apReturnAmount - apCollected - apBankPaid
                - apWalletPaid + apCollectedCash;
            // Assuming zero contracting and fixed-asset deltas: a sale with Paid 200, an expense
            // voucher of 50 and a transfer of 700 to the reserve give 200 − 50 − 700 = −550.
            return customerNet + reserveToDrawer + arCheque - chequePayFromReserve + sessions - supplierNet
                - vouchers - closeTransfer + servicePaid + apPaidCash - arCollected - shipReceivable
                + shipCollected - shipPaid + investCapital - investPayout + contractingFlow + fixedAssetFlow;
        }

        /// <summary>
        /// صورة كاملة للشفت — معيار واحد للموبايل والموقع.
        /// </summary>
        public static ShiftDrawerSnapshot ComputeSnapshot(IEnumerable<ShiftJournalEntry> storeEntries)
        {
            // Same as the two-argument overload with no unechoed cash.
            return ComputeSnapshot(storeEntries, 0m);
        }

        /// <summary>
        /// نفس الصورة + المقبوض من فواتير لسه ما انعكستش على القاعدة، بيتضاف للمتوقع
        /// ولحركة الوردية.
        /// </summary>
        public static ShiftDrawerSnapshot ComputeSnapshot(IEnumerable<ShiftJournalEntry> storeEntries, decimal unechoedDrawerIn)
        {
            // Null entries are dropped. With nothing left, the snapshot only has HasAnyEntries
            // false and its default totals.
            var all = new List<ShiftJournalEntry>();
            if (storeEntries != null) foreach (var e in storeEntries) if (e != null) all.Add(e);
            var snap = new ShiftDrawerSnapshot { HasAnyEntries = all.Count > 0 };
            if (all.Count == 0) return snap;
            int boundary = 0;
            decimal opening = 0m;
            foreach (var e in all)
            {
                // The boundary is the largest close-transfer Id, or 0 when there is none, so every
                // entry then belongs to the shift.
                if (e.TypeSand == CLOSE_TRANSFER && e.Id > boundary) boundary = e.Id;
                if (e.TypeSand == DRAWER_OPENING) opening += e.Amount;
            }
            snap.LastCloseBoundaryId = boundary;
            // Expected covers all history, including past close transfers. Assuming zero deltas:
            // opening 500 (Id 1), sale 200 (Id 2), close transfer 700 (Id 3) and sale 100 (Id 4)
            // give 500 + 200 − 700 + 100 = 100.
            snap.ExpectedDrawer = ComputeShiftMovement(all) + opening;
            var shiftRows = new List<ShiftJournalEntry>();
            // The close-transfer row has Id equal to the boundary and is excluded. In the example
            // above, only Id 4 remains, so ShiftMovement is 100.
            foreach (var e in all)
                if (e.Id > boundary) shiftRows.Add(e);
            snap.ShiftMovement = ComputeShiftMovement(shiftRows);
            // Only positive unechoed cash is added, and it goes to both totals.
            if (unechoedDrawerIn > 0m)
            {
                snap.ExpectedDrawer += unechoedDrawerIn;
                snap.ShiftMovement += unechoedDrawerIn;
            }
            return snap;
        }

        /// <summary>
        /// تحصيل قسط من العميل: "سداد جزء من القسط" أو "دفعات تقسيط".
        /// </summary>
        public static bool IsCashInstallmentCollection(string typeSand, string description)
        {
            // The type must match exactly. A null or empty description never counts.
            if (typeSand != "تحصيل دفعة من عميل") return false;
            if (string.IsNullOrEmpty(description)) return false;
            return description.StartsWith("سداد جزء من القسط", StringComparison.Ordinal)
                || description == "دفعات تقسيط";
        }

        /// <summary>
        /// التأثير الموجب/السالب لحركة واحدة على درج الوردية — نفس حسبة التجميع
        /// على حركة مفردة.
        /// </summary>
        public static decimal EntryDrawerEffect(
            string typeSand, string description, decimal amount, decimal paid)
        {
            // The Id does not matter here. The single entry goes through the same switch and the
            // same contracting and fixed-asset deltas, so its sign matches its share of the
            // aggregate.
            return ComputeShiftMovement(new[]
            {
                new ShiftJournalEntry { Id = 0, TypeSand = typeSand, Description = description,
                    Amount = amount, Paid = paid },
            });
        }

        /// <summary>
        /// المقبوض في الدرج (موجب فقط).
        /// </summary>
        public static decimal DrawerIncoming(decimal effect)
        {
            // An effect of −30 gives 0 incoming and 30 issued, and +30 the reverse.
            return effect > 0m ? effect : 0m;
        }

        /// <summary>
        /// المخرج من الدرج (موجب فقط).
        /// </summary>
        public static decimal DrawerIssued(decimal effect)
        {
            return effect < 0m ? -effect : 0m;
        }

        /// <summary>فرق الوردية = الفعلي في الدرج − المتوقع في الدرج (الختام).</summary>
        public static decimal ComputeDifference(decimal expected, decimal actualCounted)
        {
            // A positive value means more cash than expected. For example, expected 650 and
            // counted 640 give −10.
            return actualCounted - expected;
        }

        /// <summary>
        /// مفتاح idempotency لترحيل الختم للخزنة: مربوط بالمحل وبآخر حد ختم،
        /// فنفس الختم ما يترحّلش مرتين.
        /// </summary>
        public static string BuildCloseIdempotencyKey(
            int storeId, IEnumerable<ShiftJournalEntry> storeEntries)
        {
            // For store 3 with boundary 42 the key is "shiftclose-3-b42". Once a new close
            // transfer is posted, the boundary and so the key change. With none posted, the key
            // ends in "b0".
            int boundary = 0;
            if (storeEntries != null)
                foreach (var e in storeEntries)
                    if (e != null && e.TypeSand == CLOSE_TRANSFER && e.Id > boundary)
                        boundary = e.Id;
            return "shiftclose-" + storeId + "-b" + boundary;
        }

        /// <summary>شيك تحصيل.</summary>
        public static bool IsChequeCollection(string typeSand)
        {
            // A null or empty type is not a collection. Matching is exact, ordinal string
            // equality.
            if (string.IsNullOrEmpty(typeSand)) return false;
            return typeSand == "تحصيل شيك"
                || typeSand == "تحصيل دفعة من العميل بشيك"
                || typeSand == "تحصيل شيك من الخزنة"
                || typeSand == "تحصيل شيك من البنك"
                || typeSand == "رصيد مستلم من شيك";
        }

        /// <summary>شيك تسديد (عميل/مورد-فاتورة/مورد-حسابات).</summary>
        public static bool IsChequePayment(string typeSand)
        {
            // Matching is exact, ordinal string equality. A null or empty type returns false.
            if (string.IsNullOrEmpty(typeSand)) return false;
            return typeSand == "دفع شيك"
                || typeSand == "تسديد دفعة للمورد بشيك"
                || typeSand == "دفع شيك من الخزنة"
                || typeSand == "دفع شيك من البنك";
        }

        /// <summary>موقع الشيك: الخزنة/درج الكاشير/حساب بنكي.</summary>
        public static ChequeLocation GetChequeLocation(string typeSand, string description)
        {
            // Explicit types decide first, so the description is read only for the other types.
            // Keywords are tried in the order reserve, bank, drawer, so a description naming both
            // the reserve and the bank resolves to Reserve.
            if (typeSand == "تحصيل شيك من الخزنة" || typeSand == "دفع شيك من الخزنة")
                return ChequeLocation.Reserve;
            if (typeSand == "تحصيل شيك من البنك" || typeSand == "دفع شيك من البنك")
                return ChequeLocation.Bank;
            if (typeSand == "رصيد مستلم من شيك")
                return ChequeLocation.CashDrawer;
            // من غير نوع صريح: نستدل من الوصف، وإلا Unknown.
            if (!string.IsNullOrEmpty(description))
            {
                if (description.Contains("الخزنة") || description.Contains("← الخزنة"))
                    return ChequeLocation.Reserve;
                if (description.Contains("حساب بنكي") || description.Contains("البنك")
                    || description.Contains("بنك "))
                    return ChequeLocation.Bank;
                if (description.Contains("درج") || description.Contains("النقدية"))
                    return ChequeLocation.CashDrawer;
            }
            return ChequeLocation.Unknown;
        }

        /// <summary>
        /// Only CashDrawer makes a cheque count in ComputeShiftMovement.
        /// </summary>
        public enum ChequeLocation
        {
            /// <summary>الخزنة.</summary>
            Reserve,
            /// <summary>درج الكاشير.</summary>
            CashDrawer,
            /// <summary>حساب بنكي.</summary>
            Bank,
            /// <summary>موقع غير معروف.</summary>
            Unknown,
        }
    }
}
