using System;

namespace QuateFen.Domain.Contracting
{
    /// <summary>
    /// طريقة دفع ثمن الوحدة عند الاعتماد.
    /// </summary>
    public static class UnitPayMode
    {
        /// <summary>نقدي.</summary>
        public const int Cash = 0;

        /// <summary>آجل (شيكات).</summary>
        public const int Credit = 1;

        /// <summary>تقسيط.</summary>
        public const int Installment = 2;

        public static string Label(int mode)
        {
            switch (mode)
            {
                case Cash: return "نقدي";
                case Credit: return "آجل";
                case Installment: return "تقسيط";
                default: return "غير معروف";
            }
        }
    }

    /// <summary>
    /// نوع سطر جدول الاستحقاق.
    /// </summary>
    public static class ContractLineKind
    {
        public const int DownPayment = 0;
        public const int Installment = 1;
        public const int Handover = 2;
        public const int RentCycle = 3;
        public const int RentDeposit = 4;
        public const int MaintenanceDeposit = 5;

        /// <summary>الدفعة المحوّلة من حجز الوحدة.</summary>
        public const int ConvertedReservation = 6;

        /// <summary>
        /// السطور اللي بتكوّن ثمن العقد.
        /// تأمين الإيجار ما بيعدّش: مبلغ يُرد آخر العقد، مش جزء من ثمن الوحدة.
        /// </summary>
        public static bool IsPartOfSalePrice(int kind)
        {
            // RentCycle, RentDeposit and MaintenanceDeposit are excluded from the sale price, and
            // ValidateSaleLines sums only the kinds listed here.
            return kind == DownPayment || kind == Installment
                || kind == Handover || kind == ConvertedReservation;
        }

        public static string Label(int kind)
        {
            switch (kind)
            {
                case DownPayment: return "الدفعة المبدئية";
                case Installment: return "قسط";
                case Handover: return "دفعة استلام";
                case RentCycle: return "إيجار";
                case RentDeposit: return "تأمين";
                case MaintenanceDeposit: return "وديعة صيانة";
                case ConvertedReservation: return "مبلغ الحجز";
                default: return "غير معروف";
            }
        }
    }

    /// <summary>
    /// وسائل الدفع اللي بنعتمدها من ضمن عملية اعتماد/تحصيل العقود.
    /// </summary>
    public static class ContractPaymentMethods
    {
        public const string Cash = "cash";
        public const string Cheque = "cheque";

        public static bool IsSupported(string method)
        {
            if (string.IsNullOrWhiteSpace(method)) return false;
            // The comparison ignores case and surrounding whitespace.
            string m = method.Trim().ToLowerInvariant();
            return m == Cash || m == Cheque;
        }
    }

    /// <summary>
    /// حالة تحصيل دفعة: هل اتحصلت فعلًا ولا لسه.
    /// </summary>
    public static class ContractCollectionStatus
    {
        /// <summary>
        /// Only this status counts toward the collected and refunded totals in
        /// ProjectProfitability; pending cheques are excluded.
        /// </summary>
        public const int Collected = 0;        // اتحصلت بالفعل (نقدي أو شيك اتحصل)
        public const int ChequePending = 1;    // شيك تحت التحصيل
        public const int Cancelled = 2;        // ملغي

        public static string Label(int status)
        {
            switch (status)
            {
                case Collected: return "محصَّل";
                case ChequePending: return "شيك تحت التحصيل";
                case Cancelled: return "ملغي";
                default: return "غير معروف";
            }
        }
    }
}
