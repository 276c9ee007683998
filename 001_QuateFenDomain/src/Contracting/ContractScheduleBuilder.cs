/*
 * Builds and checks payment schedules for unit sale and rent contracts. Callers fill a
 * SaleScheduleRequest or RentScheduleRequest and can call the matching Validate method, which
 * returns an Arabic error message or null. Sale and Rent rerun that validation and throw
 * ArgumentException carrying the message on failure. Sale returns lines renumbered in due-date
 * order, while Rent returns the deposit first and then each cycle in order. After the user edits
 * amounts or dates, ValidateSaleLines checks that the sale-price lines still add up exactly to the
 * total.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// One schedule row. Kind holds a ContractLineKind value, and PeriodStart and PeriodEnd are set
    /// only on rent cycle rows.
    /// </summary>
    public sealed class ContractScheduleLine
    {
        public int SeqNo { get; set; }
        public int Kind { get; set; }
        public DateTime DueDate { get; set; }
        public decimal Amount { get; set; }
        public DateTime? PeriodStart { get; set; }
        public DateTime? PeriodEnd { get; set; }
    }

    public sealed class SaleScheduleRequest
    {
        public decimal Total { get; set; }
        public decimal ConvertedReservation { get; set; }
        public decimal DownPayment { get; set; }
        public DateTime ContractDate { get; set; }

        /// <summary>عدد الأقساط (0..). لو ثمن الوحدة كله هو دفعة مبدئية/استلام لازم يبقى 0.</summary>
        public int Periods { get; set; }

        /// <summary>أول استحقاق بعد العقد. العميل يعدل القيمة والتاريخ في الجدول لاحقًا.</summary>
        public DateTime FirstDue { get; set; }

        public decimal HandoverAmount { get; set; }
        /// <summary>
        /// When null, the handover line falls on the last installment date, or on the contract date
        /// if there are no installments.
        /// </summary>
        public DateTime? HandoverDate { get; set; }

        /// <summary>مسافة زمنية بين كل قسط بالشهر (1 = شهري, 3 = ربع سنوي، إلخ).</summary>
        public int EveryMonths { get; set; } = 1;
    }

    public sealed class RentScheduleRequest
    {
        /// <summary>تاريخ بداية أول قسط إيجار (والتأمين يتسجل فيه).</summary>
        public DateTime From { get; set; }

        /// <summary>تاريخ نهاية الإيجار (آخر يوم في العقد).</summary>
        public DateTime To { get; set; }

        public decimal RentPerCycle { get; set; }
        public decimal Deposit { get; set; }

        /// <summary>مسافة زمنية بين قسطي الإيجار بالشهر (1 = شهري).</summary>
        public int EveryMonths { get; set; } = 1;

        /// <summary>لو آخر دورة إيجار ناقصة، قسطها يتحسب بنسبة أيامها من الدورة الكاملة (الافتراضي = نعم).</summary>
        public bool ProrateLastCycle { get; set; } = true;
    }

    /// <summary>
    /// بناء جدول الاستحقاق في مكان واحد: العقد، الدفعة المبدئية، استلام الوحدة، والإيجار.
    /// البناء يرجع الأسطر الجاهزة للحفظ، والعميل يقدر يعدل قيمة أو تاريخ أي سطر قبل الاعتماد.
    /// </summary>
    public static class ContractScheduleBuilder
    {
        /// <summary>سقف عدد دورات الإيجار الممكنة (حماية من مدخل عجيب يفجّر الجدول - 600 دورة شهرية = حوالي 50 سنة).</summary>
        public const int MaxRentCycles = 600;

        /// <summary>
        /// The only cycle lengths, in months, that ValidateRentRequest accepts.
        /// </summary>
        public static readonly int[] RentPeriodicities = { 1, 3, 12 };

        /// <summary>
        /// Formats amounts for messages with up to two decimals in invariant culture and drops
        /// trailing zeros, so 1500.50 becomes 1500.5.
        /// </summary>
        private static string F(decimal d) { return d.ToString("0.##", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Returns null when the request is usable, otherwise the message of the first failed
        /// check, so the order of the checks decides which message the user sees.
        /// </summary>
        public static string ValidateSaleRequest(SaleScheduleRequest r)
        {
            if (r == null) return "بيانات العقد ناقصة.";
            if (r.Total <= 0) return "ثمن الوحدة لازم يكون أكبر من صفر.";
            if (r.ConvertedReservation < 0) return "مبلغ الحجز مينفعش يكون بالسالب.";
            if (r.DownPayment < 0) return "الدفعة المبدئية مينفعش تكون بالسالب.";
            if (r.HandoverAmount < 0) return "دفعة الاستلام مينفعش تكون بالسالب.";
            if (r.Periods < 0) return "عدد الأقساط مينفعش يكون بالسالب.";

            decimal firstSteps = r.ConvertedReservation + r.DownPayment + r.HandoverAmount;
            if (firstSteps > r.Total)
                return "مجموع مبلغ الحجز والدفعة المبدئية ودفعة الاستلام (" + F(firstSteps) +
                       ") أكبر من ثمن الوحدة (" + F(r.Total) + ").";

            if (r.HandoverAmount > 0 && r.HandoverDate.HasValue &&
                r.HandoverDate.Value.Date < r.ContractDate.Date)
                return "تاريخ دفعة الاستلام قبل تاريخ العقد.";

            decimal remaining = r.Total - firstSteps;
            // With no installments, the reservation, down payment and handover must cover the
            // total exactly.
            if (r.Periods == 0)
            {
                if (remaining != 0)
                    return "فيه متبقٍّ " + F(remaining) + " من غير أقساط - زوّد الدفعة المبدئية أو حدّد عدد الأقساط.";
                return null;
            }

            // The reverse also holds: installments with nothing left to spread are rejected, so
            // Sale never emits zero-amount installments.
            if (remaining == 0) return "مفيش متبقٍّ يتقسّط - خلّي عدد الأقساط صفر.";
            if (r.EveryMonths < 1) return "المدة بين الأقساط لازم تكون شهر على الأقل.";
            if (r.FirstDue.Date < r.ContractDate.Date) return "تاريخ أول قسط قبل تاريخ العقد.";

            // Mirrors Sale's split to reject any split that would leave a line under 0.01. For
            // example, 0.02 over 3 periods gives 0.01 each, leaving 0.00 for the last, so it
            // fails.
            decimal perPeriod = Math.Round(remaining / r.Periods, 2);
            decimal lastAmount = remaining - perPeriod * (r.Periods - 1);
            if (perPeriod < 0.01m || lastAmount < 0.01m)
                return "قيمة القسط أقل من قرش - قلّل عدد الأقساط.";
            return null;
        }

        public static List<ContractScheduleLine> Sale(SaleScheduleRequest r)
        {
            if (r == null) throw new ArgumentNullException("r");
            // Validation runs again here, so the later steps can assume non-negative parts whose
            // sum fits within the total.
            string err = ValidateSaleRequest(r);
            if (err != null) throw new ArgumentException(err, "r");

            List<ContractScheduleLine> lines = new List<ContractScheduleLine>();
            DateTime contractDate = r.ContractDate.Date;

            // A zero part produces no line. The reservation and the down payment are both due on
            // the contract date.
            if (r.ConvertedReservation > 0)
                lines.Add(new ContractScheduleLine
                {
                    Kind = ContractLineKind.ConvertedReservation,
                    DueDate = contractDate,
                    Amount = r.ConvertedReservation
                });
            if (r.DownPayment > 0)
                lines.Add(new ContractScheduleLine
                {
                    Kind = ContractLineKind.DownPayment,
                    DueDate = contractDate,
                    Amount = r.DownPayment
                });

            // Tracks the last installment date as the fallback handover date. It stays at the
            // contract date when Periods is 0.
            DateTime lastDate = contractDate;
            if (r.Periods > 0)
            {
                decimal toSpread = r.Total - r.ConvertedReservation - r.DownPayment - r.HandoverAmount;
                decimal perPeriod = Math.Round(toSpread / r.Periods, 2);
                DateTime firstDue = r.FirstDue.Date;

                for (int i = 0; i < r.Periods; i++)
                {
                    // Each date is offset from the first due date rather than from the previous
                    // one, so month-end clamping does not accumulate. A first due on day 31 gives
                    // a shorter month's last day, then returns to day 31 afterwards.
                    DateTime due = firstDue.AddMonths(i * r.EveryMonths);
                    // The last installment absorbs the rounding. For example, 1000 over 3 gives
                    // 333.33, 333.33 and 333.34, so the installments add up exactly to the
                    // remainder.
                    decimal amount = i == r.Periods - 1
                        ? toSpread - perPeriod * (r.Periods - 1)
                        : perPeriod;
                    lines.Add(new ContractScheduleLine
                    {
                        Kind = ContractLineKind.Installment,
                        DueDate = due,
                        Amount = amount
                    });
                    lastDate = due;
                }
            }

            // Added after the installments so that, when it shares the last installment's date,
            // the tie-break in Number keeps it after them.
            if (r.HandoverAmount > 0)
                lines.Add(new ContractScheduleLine
                {
                    Kind = ContractLineKind.Handover,
                    DueDate = (r.HandoverDate ?? lastDate).Date,
                    Amount = r.HandoverAmount
                });

            // Reorders the lines by due date and assigns SeqNo starting from 1.
            return Number(lines);
        }

        /// <summary>الأسطر اللي بتكوّن ثمن العقد فعلاً (مبدئية+استلام+أقساط) - عشان نتحقق من المجموع قبل الحفظ.</summary>
        public static decimal SalePriceTotal(IEnumerable<ContractScheduleLine> lines)
        {
            // Null input and null rows count as zero. Only kinds accepted by IsPartOfSalePrice are
            // summed, so rent and maintenance deposits are excluded.
            if (lines == null) return 0m;
            return lines.Where(l => l != null && ContractLineKind.IsPartOfSalePrice(l.Kind)).Sum(l => l.Amount);
        }

        /// <summary>
        /// اعتماد الجدول النهائي بعد تعديل العميل: لازم مجموع الأسطر اللي بتكون ثمن العقد
        /// (مبدئية + استلام + أقساط) يساوي الثمن بالقرش بالظبط.
        /// التأمين ما يعدّش (مبلغ يُرد آخر العقد مش جزء من الثمن).
        /// </summary>
        public static string ValidateSaleLines(decimal total, IEnumerable<ContractScheduleLine> lines)
        {
            if (lines == null) return "جدول الاستحقاق فاضي.";
            List<ContractScheduleLine> list = lines.ToList();
            if (list.Count == 0) return "جدول الاستحقاق فاضي.";
            // Every line must be positive, including deposits that do not count toward the price,
            // and a null line also fails here.
            if (list.Any(l => l == null || l.Amount <= 0)) return "فيه سطر في الجدول قيمته صفر أو بالسالب.";
            decimal sum = SalePriceTotal(list);
            // Uses an exact decimal comparison with no tolerance. The message shows the difference
            // that still needs to be placed.
            if (sum != total)
                return "مجموع الجدول (" + F(sum) + ") لازم يساوي ثمن الوحدة (" + F(total) + ") - الفرق " + F(total - sum) + ".";
            return null;
        }

        public static string ValidateRentRequest(RentScheduleRequest r)
        {
            if (r == null) return "بيانات عقد الإيجار ناقصة.";
            if (r.To.Date < r.From.Date) return "تاريخ نهاية الإيجار قبل تاريخ البداية.";
            if (r.RentPerCycle <= 0) return "قيمة الإيجار لازم تكون أكبر من صفر.";
            if (r.Deposit < 0) return "مبلغ التأمين مينفعش يكون بالسالب.";
            if (Array.IndexOf(RentPeriodicities, r.EveryMonths) < 0)
                return "دورية الإيجار لازم تكون شهري أو ربع سنوي أو سنوي."; // 1, 3, أو 12 بس

            DateTime from = r.From.Date;
            DateTime to = r.To.Date;
            int estimatedCycles = 0;
            // Counts cycle starts inside the range and stops one past MaxRentCycles, so a very
            // distant end date cannot loop for long. A From equal to To gives one cycle.
            while (estimatedCycles <= MaxRentCycles && from.AddMonths(estimatedCycles * r.EveryMonths) <= to)
                estimatedCycles++;
            if (estimatedCycles > MaxRentCycles)
                return "مدة العقد أطول من المسموح - راجع تاريخ النهاية.";
            return null;
        }

        public static List<ContractScheduleLine> Rent(RentScheduleRequest r)
        {
            if (r == null) throw new ArgumentNullException("r");
            string err = ValidateRentRequest(r);
            if (err != null) throw new ArgumentException(err, "r");

            List<ContractScheduleLine> lines = new List<ContractScheduleLine>();
            DateTime from = r.From.Date;
            DateTime to = r.To.Date;

            // The deposit shares the first cycle's start date and becomes the first line. It
            // carries no period.
            if (r.Deposit > 0)
                lines.Add(new ContractScheduleLine
                {
                    Kind = ContractLineKind.RentDeposit,
                    DueDate = from,
                    Amount = r.Deposit
                });

            int cycle = 0;
            while (true)
            {
                // Cycle starts are offsets from From rather than chained, so month-end dates do
                // not drift.
                DateTime start = from.AddMonths(cycle * r.EveryMonths);
                if (start > to) break;
                // A full cycle ends the day before the next cycle starts, and the last cycle is
                // clipped to To.
                DateTime natural = from.AddMonths((cycle + 1) * r.EveryMonths).AddDays(-1);
                DateTime end = natural <= to ? natural : to;

                decimal amount = r.RentPerCycle;
                // Only a clipped cycle is prorated, by days counted with both ends included. If
                // the full cycle spans 30 days and the contract ends on its 15th day, a rent of
                // 1000 becomes 500.00.
                if (end < natural && r.ProrateLastCycle)
                {
                    // دورة ناقصة: نسبة الأيام من القسط الطبيعي للدورة
                    int elapsed = (end - start).Days + 1;
                    int planned = (natural - start).Days + 1;
                    amount = Math.Round(r.RentPerCycle * elapsed / planned, 2);
                    // Keeps a very short final cycle from rounding down to a zero amount.
                    if (amount < 0.01m) amount = 0.01m;
                }

                lines.Add(new ContractScheduleLine
                {
                    Kind = ContractLineKind.RentCycle,
                    DueDate = start,
                    Amount = amount,
                    PeriodStart = start,
                    PeriodEnd = end
                });

                cycle++;
            }

            // ترقيم الأسطر بالترتيب، والتأمين (لو موجود) أول سطر
            for (int i = 0; i < lines.Count; i++) lines[i].SeqNo = i + 1;

            // Unlike Sale, these lines are not re-sorted, because insertion order is already by
            // date with the deposit first.
            return lines;
        }

        private static List<ContractScheduleLine> Number(List<ContractScheduleLine> lines)
        {
            // Sorts by due date and breaks ties by insertion position, so same-day lines keep the
            // order in which Sale added them.
            List<ContractScheduleLine> ordered = lines.Select((l, i) => new { Line = l, Index = i })
                .OrderBy(x => x.Line.DueDate)
                .ThenBy(x => x.Index)
                .Select(x => x.Line)
                .ToList();
            for (int i = 0; i < ordered.Count; i++) ordered[i].SeqNo = i + 1;
            return ordered;
        }
    }
}
