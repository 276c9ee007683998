/*
 * Resolves a bill number typed on the returns screen into a Result, using only the journal rows,
 * cached lines and cached parties that the caller passes in. Resolve first parses the number. It
 * then picks the first journal row with that BillId whose type matches the requested Kind. It
 * stops early with BadNumber, NotFound, WrongType or ItemsPending before it can reach Found. Only
 * when the bill's lines are cached does it match the party by code and then by name, and decide
 * whether a sales return must be forced to cash. SeedQuantity and ShouldForceCash are standalone
 * helpers that the caller can also apply per line or per party.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.Journal;

namespace QuateFen.Domain.Returns
{
    /// <summary>
    /// Pure resolution layer for the returns screen. It searches a cached
    /// journal window and item cache; the caller feeds it the window/cache,
    /// shows its messages, and executes the outcome. Nothing here touches
    /// storage.
    /// </summary>
    public static class ReturnBillLookup
    {
        /// <summary>
        /// Selects which classifier check picks the journal row, and whether cash forcing and
        /// quantity seeding from the original bill apply, since both only act for Sales.
        /// </summary>
        public enum Kind
        {
            Sales,
            Purchase,
        }

        public enum Status
        {
            BadNumber,
            NotFound,
            WrongType,
            ItemsPending,
            Found,
        }

        public const string CashCustomerName = "عميل نقدي";

        /// <summary>عميل Id==1 / الاسم «عميل نقدي» → force cash.</summary>
        public static bool ShouldForceCash(int partyId, string partyName)
            => partyId == 1 || (partyName != null && partyName.Trim() == CashCustomerName);

        /// <summary>For sales returns the quantity seeds from the original bill
        /// quantity for that product when positive; otherwise 1.</summary>
        public static decimal SeedQuantity(Kind kind, decimal originalQty)
            => kind == Kind.Sales && originalQty > 0m ? originalQty : 1m;

        /// <summary>
        /// Resolve reads only BillId, TypeSand, PartyName, PartyCode, Total and DiscountLE from
        /// each row, and reads TypeSand only through JournalEntryClassifier.
        /// </summary>
        public sealed class JournalRow
        {
            public int BillId { get; set; }
            public string TypeSand { get; set; }
            public string PartyName { get; set; }
            public string PartyCode { get; set; }
            public decimal Total { get; set; }
            public decimal DiscountLE { get; set; }
        }

        public sealed class Line
        {
            public int ProductId { get; set; }
            public string Name { get; set; }
            public string Barcode { get; set; }
            public string Unit { get; set; }
            public decimal Quantity { get; set; }
            public decimal Price { get; set; }
            public int StoreId { get; set; }
        }

        public sealed class Party
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Code { get; set; }
        }

        /// <summary>
        /// journalRowsForNumber — the journal rows to search; only those whose
        /// BillId equals the number are used. cachedLines — the bill's cached
        /// items (may be empty → ItemsPending). knownParties — cached parties
        /// matched on Code, then Name.
        /// </summary>
        public static Result Resolve(
            Kind kind,
            string typedText,
            IEnumerable<JournalRow> journalRowsForNumber,
            IReadOnlyList<Line> cachedLines,
            IEnumerable<Party> knownParties,
            int windowDays = 30)
        {
            var text = (typedText ?? "").Trim();
            // Surrounding spaces are ignored, so " 42 " gives bill 42, while empty text,
            // non-numeric text, "0" and negative numbers all end as BadNumber with BillId left at
            // 0.
            if (text.Length == 0 || !int.TryParse(text, out var billId) || billId <= 0)
            {
                return new Result { Status = Status.BadNumber, Message = "⚠ برجاء إدخال رقم الفاتورة بشكل صحيح" };
            }

            // Null rows and rows for other bill numbers are dropped, so the caller may pass a
            // wider journal window than this one number.
            var rows = (journalRowsForNumber ?? Enumerable.Empty<JournalRow>()).Where(r => r != null && r.BillId == billId).ToList();
            // When several rows share the number, the first one of the wanted type wins, and rows
            // of other types are kept only for the WrongType explanation.
            var row = rows.FirstOrDefault(r => kind == Kind.Sales
                ? JournalEntryClassifier.IsSale(r.TypeSand)
                : JournalEntryClassifier.IsPurchase(r.TypeSand));

            if (row == null)
            {
                // No row at all for the number gives NotFound, with a message that quotes
                // windowDays. Rows that exist but are all of another type give WrongType instead.
                if (rows.Count == 0)
                    return new Result
                    {
                        Status = Status.NotFound,
                        BillId = billId,
                        Message = "عفونا لا يوجد فاتورة بهذا الرقم!!\n" + $"(الموبايل بيحتفظ بفواتير آخر {windowDays} يوم — تقدر تكمّل مرتجع بدون رقم فاتورة)",
                    };
                return new Result { Status = Status.WrongType, BillId = billId, Message = WrongTypeMessage(kind, rows) };
            }

            var name = (row.PartyName ?? "").Trim();
            var code = (row.PartyCode ?? "").Trim();
            var lines = cachedLines ?? Array.Empty<Line>();
            // With no cached lines, the result still carries the party text and the original
            // totals from the journal row, but party matching and cash forcing are skipped, so
            // ResolvedParty stays null and ForceCash false.
            if (lines.Count == 0)
                return new Result
                {
                    Status = Status.ItemsPending,
                    BillId = billId,
                    PartyName = name,
                    PartyCode = code,
                    OriginalTotal = row.Total,
                    OriginalDiscountLE = row.DiscountLE,
                    Message = "📦 بنود الفاتورة لسه ماتزامنتش على الموبايل — استنى المزامنة أو كمّل مرتجع بدون تحميل",
                };

            // Matching compares trimmed strings exactly. Code is tried before name, and the first
            // match wins when duplicates exist. An empty code or name from the row is never used
            // as a key.
            var parties = (knownParties ?? Enumerable.Empty<Party>()).Where(p => p != null).ToList();
            Party resolved = null;
            if (code.Length > 0)
                resolved = parties.FirstOrDefault(p => (p.Code ?? "").Trim() == code);
            if (resolved == null && name.Length > 0)
                resolved = parties.FirstOrDefault(p => (p.Name ?? "").Trim() == name);
            // Purchases never force cash. For sales with no matched party, the id passed is 0, so
            // only the trimmed name can trigger the cash-customer rule.
            var forceCash = kind == Kind.Sales && (resolved != null ? ShouldForceCash(resolved.Id, resolved.Name) : ShouldForceCash(0, name));

            // Unresolved party — advisory text only.
            var advisory = "";
            // An unresolved party that was forced to cash gets no advisory. For purchases
            // forceCash is always false, so every unresolved supplier produces one.
            if (resolved == null && !forceCash)
                advisory = kind == Kind.Sales
                    ? "⚠ العميل «" + name + "» مش موجود في بيانات الموبايل — النقدي شغّال، والآجل محتاج عميلاً مسجَّلاً"
                    : "⚠ المورد «" + name + "» مش موجود في بيانات الموبايل — اختر المورد يدوياً قبل الحفظ";

            return new Result
            {
                Status = Status.Found,
                BillId = billId,
                PartyName = name,
                PartyCode = code,
                OriginalTotal = row.Total,
                OriginalDiscountLE = row.DiscountLE,
                Lines = lines,
                ResolvedParty = resolved,
                PartyAdvisory = advisory,
                ForceCash = forceCash,
            };
        }

        /// <summary>
        /// Checks run in order: any return row first, then a bill of the opposite type, then a
        /// generic text. So for a Sales lookup whose rows hold both a purchase and a sales return,
        /// the return message is chosen.
        /// </summary>
        static string WrongTypeMessage(Kind kind, List<JournalRow> rows)
        {
            var wanted = kind == Kind.Sales ? "مبيعات" : "مشتريات";
            if (rows.Any(r => JournalEntryClassifier.IsSalesReturn(r.TypeSand) || JournalEntryClassifier.IsPurchaseReturn(r.TypeSand)))
                return "⚠ الرقم ده مرتجع مش فاتورة " + wanted;
            if (kind == Kind.Sales && rows.Any(r => JournalEntryClassifier.IsPurchase(r.TypeSand)))
                return "⚠ الرقم ده فاتورة مشتريات — استخدم شاشة مرتجع المشتريات";
            if (kind == Kind.Purchase && rows.Any(r => JournalEntryClassifier.IsSale(r.TypeSand)))
                return "⚠ الرقم ده فاتورة مبيعات — استخدم شاشة مرتجع المبيعات";
            return "⚠ الرقم ده مش فاتورة " + wanted;
        }

        /// <summary>
        /// Which fields are filled depends on Status. BadNumber sets only the message, and NotFound
        /// or WrongType add BillId. ItemsPending also adds the party text and totals, and only
        /// Found sets Lines, ResolvedParty, PartyAdvisory and ForceCash.
        /// </summary>
        public sealed class Result
        {
            public Status Status { get; set; }
            public string Message { get; set; } = "";
            public int BillId { get; set; }
            public string PartyName { get; set; } = "";
            public string PartyCode { get; set; } = "";
            public decimal OriginalTotal { get; set; }
            public decimal OriginalDiscountLE { get; set; }
            public IReadOnlyList<Line> Lines { get; set; } = Array.Empty<Line>();
            /// <summary>Resolved party row (null = not found in the cached
            /// parties; see <see cref="PartyAdvisory"/>).</summary>
            public Party ResolvedParty { get; set; }
            public string PartyAdvisory { get; set; } = "";
            public bool PartyResolved => ResolvedParty != null;
            public bool ForceCash { get; set; }
        }
    }
}
