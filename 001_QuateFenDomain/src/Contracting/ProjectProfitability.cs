using System;
using System.Collections.Generic;

namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// صف قيد: نوع المعاملة + المبلغ + الربح + ارتجاع.
    /// </summary>
    public sealed class ProjectProfitRow
    {
        public string TypeSand;
        public decimal Amount;
        public decimal Profit;
        public bool Refund;
    }

    /// <summary>صف وحدة في المشروع لحساب العدادات.</summary>
    public sealed class ProfitUnitRow
    {
        /// <summary>الحالة الرقمية للوحدة - 0 متاح، 1 محجوز، 2 متعاقد عليه، 3 مُسلَّم، 4 مؤجر، 9 مُعاد امتلاكها</summary>
        public int Status;
    }

    /// <summary>صف عقد لحساب ملخصات المشروع (مبيعات/إيجار).</summary>
    public sealed class ProfitContractRow
    {
        /// <summary>نوع العقد - 1 بيع، 2 إيجار</summary>
        public int Kind;

        /// <summary>حالة العقد - 0 ساري، 1 مستلم</summary>
        public int Status;

        /// <summary>ثمن العقد الكلي - بيدخل في قيمة عقود البيع</summary>
        public decimal TotalPrice;
    }

    /// <summary>
    /// صف سطر عقد - عشان نحسب إيراد الإيجار المرحَّل والمبالغ المعلقة على العقود النشطة.
    /// LineKind بقيم ContractLineKind، و LineStatus: 0 مفتوح، 2 ملغي.
    /// </summary>
    public sealed class ProfitLineRow
    {
        public int ContractKind;
        public int ContractStatus;
        public int LineKind;
        public int LineStatus;
        public decimal Amount;
        public decimal PaidAmount;
        public bool Posted;
    }

    /// <summary>صف تحصيل/استرداد داخل المشروع.</summary>
    public sealed class ProfitCollectionRow
    {
        /// <summary>الاتجاه - 0 تحصيل من العميل، 1 استرداد للعميل</summary>
        public int Direction;

        /// <summary>ContractCollectionStatus - 0 محصَّل، 1 شيك تحت التحصيل، 2 ملغي</summary>
        public int Status;

        /// <summary>نوع المعاملة - بيُستثنى منه تأمين الإيجار (التزام مش خزينة)</summary>
        public string Kind;

        public decimal Amount;
    }

    public sealed class ProjectProfitInput
    {
        public List<ProfitUnitRow> Units = new List<ProfitUnitRow>();
        public List<ProfitContractRow> Contracts = new List<ProfitContractRow>();
        public List<ProfitLineRow> Lines = new List<ProfitLineRow>();
        public List<ProfitCollectionRow> Collections = new List<ProfitCollectionRow>();
        public decimal Expenses;
        public decimal Purchases;
    }

    public sealed class ProjectProfitResult
    {
        public int UnitsTotal;
        public int Available;
        public int Reserved;      // محجوز
        public int Sold;          // متعاقد عليه + مسلم + مُعاد امتلاكها
        public int Rented;        // مؤجر

        /// <summary>نسبة الإشغال (0..100): (Sold + Rented) / UnitsTotal × 100.</summary>
        public decimal OccupancyPercent;

        /// <summary>عدد عقود البيع السارية أو المستلمة.</summary>
        public int SalesContractsCount;

        /// <summary>مجموع قيمة عقود البيع السارية أو المستلمة.</summary>
        public decimal SalesContractsValue;
        public decimal RentRevenue;

        /// <summary>إجمالي التحصيلات المحصَّلة (من غير تأمين الإيجار).</summary>
        public decimal Collected;

        /// <summary>إجمالي الاسترداد المحصَّل (من غير تأمين الإيجار).</summary>
        public decimal Refunded;

        /// <summary>المبالغ المعلقة - الباقي من كل سطر مفتوح في عقد نشط.</summary>
        public decimal Outstanding;

        /// <summary>المصاريف - بتيجي جاهزة في المدخلات.</summary>
        public decimal Expenses;

        /// <summary>المشتريات - بتيجي جاهزة في المدخلات.</summary>
        public decimal Purchases;

        /// <summary>الربح = قيمة عقود البيع + إيراد الإيجار - (المصاريف + المشتريات)، ممكن يطلع سالب.</summary>
        public decimal Profit;

        /// <summary>صافي التدفق النقدي = المتحصل - الاسترداد - التكاليف.</summary>
        public decimal NetCash;
    }

    /// <summary>
    /// حساب أداء المشروع - نسبة الإشغال، قيمة عقود البيع، إيراد الإيجار، التحصيل/الاسترداد،
    /// المبالغ المعلقة، التكاليف، والربح. حساب صافي بيستقبل الصفوف ويرجع النتيجة.
    /// </summary>
    public static class ProjectProfitability
    {
        /// <summary>
        /// A null input gives an all-zero result; null lists and null rows are skipped.
        /// </summary>
        public static ProjectProfitResult Compute(ProjectProfitInput input)
        {
            if (input == null) return new ProjectProfitResult();

            int total = 0;
            int available = 0;
            int reserved = 0;
            int sold = 0;
            int rented = 0;

            if (input.Units != null)
            {
                foreach (ProfitUnitRow u in input.Units)
                {
                    if (u == null) continue;
                    total++;
                    if (u.Status == 0) available++;          // متاح
                    else if (u.Status == 1) reserved++;      // محجوز
                    else if (u.Status == 4) rented++;        // مؤجر
                    else if (u.Status == 2 || u.Status == 3 || u.Status == 9) sold++; // متعاقد عليه / مسلم / مُعاد امتلاكها
                }
            }

            decimal occupancy = 0m;
            if (total > 0)
            {
                // For example, 3 sold or rented units out of 7 gives 42.857, which rounds to
                // 42.86.
                occupancy = Math.Round((decimal)(sold + rented) * 100m / (decimal)total, 2, MidpointRounding.AwayFromZero);
            }

            int salesCount = 0;
            decimal salesValue = 0m;

            if (input.Contracts != null)
            {
                foreach (ProfitContractRow c in input.Contracts)
                {
                    if (c == null) continue;
                    if (c.Kind != 1) continue;                       // بيع
                    if (c.Status != 0 && c.Status != 1) continue;    // ساري أو مستلم
                    salesCount++;
                    salesValue += c.TotalPrice;
                }
            }

            decimal rentRevenue = 0m;
            decimal outstanding = 0m;

            if (input.Lines != null)
            {
                foreach (ProfitLineRow ln in input.Lines)
                {
                    if (ln == null) continue;
                    // Only lines on active contracts, those with status 0 or 1, count toward
                    // revenue and outstanding amounts.
                    if (ln.ContractStatus != 0 && ln.ContractStatus != 1) continue;

                    if (ln.ContractKind == 2)   // إيجار
                    {
                        if (ln.LineKind != ContractLineKind.RentCycle) continue;
                        // Rent revenue counts only posted cycles that are not cancelled, including
                        // cycles already paid; only open cycles add to the outstanding amount.
                        if (!ln.Posted || ln.LineStatus == 2) continue;
                        rentRevenue += ln.Amount;
                        if (ln.LineStatus == 0)
                        {
                            // An overpaid line is clamped at zero so it cannot reduce the
                            // outstanding total.
                            outstanding += Math.Max(0m, ln.Amount - ln.PaidAmount);
                        }
                    }
                    else if (ln.ContractKind == 1)   // بيع
                    {
                        // Deposit lines are excluded from sale outstanding amounts because they
                        // are refundable and not part of the price.
                        if (ln.LineKind != ContractLineKind.RentDeposit && ln.LineKind != ContractLineKind.MaintenanceDeposit && ln.LineStatus == 0)
                        {
                            outstanding += Math.Max(0m, ln.Amount - ln.PaidAmount);
                        }
                    }
                }
            }

            decimal collected = 0m;
            decimal refunded = 0m;

            if (input.Collections != null)
            {
                foreach (ProfitCollectionRow cl in input.Collections)
                {
                    if (cl == null) continue;
                    if (cl.Status != ContractCollectionStatus.Collected) continue;
                    string k = cl.Kind == null ? "" : cl.Kind.Trim();
                    // Rent deposit collections and refunds are liabilities and stay out of cash
                    // flow; the kind is trimmed before it is compared.
                    if (k == ContractingTxKinds.RentDepositReceived || k == ContractingTxKinds.RentDepositRefund) continue;
                    if (cl.Direction == 0) collected += cl.Amount;
                    else if (cl.Direction == 1) refunded += cl.Amount;
                }
            }

            decimal expenses = input.Expenses;
            decimal purchases = input.Purchases;

            ProjectProfitResult r = new ProjectProfitResult();
            r.UnitsTotal = total;
            r.Available = available;
            r.Reserved = reserved;
            r.Sold = sold;
            r.Rented = rented;
            r.OccupancyPercent = occupancy;
            r.SalesContractsCount = salesCount;
            r.SalesContractsValue = salesValue;
            r.RentRevenue = rentRevenue;
            r.Collected = collected;
            r.Refunded = refunded;
            r.Outstanding = outstanding;
            r.Expenses = expenses;
            r.Purchases = purchases;
            // Profit counts the full contract value, not what has been collected, whereas NetCash
            // uses actual collections.
            r.Profit = (salesValue + rentRevenue) - (expenses + purchases);
            r.NetCash = collected - refunded - (expenses + purchases);
            return r;
        }
    }
}
