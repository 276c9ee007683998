using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Accounts
{
    /// <summary>
    /// صف في كارت المورد: نوع الحركة، المبلغ، والمدفوع.
    /// <para>رصيد المورد = <c>Σشراء − المدفوع على الفواتير − التسديدات − الشيكات
    /// − مرتجع + صرف مرتجع + Σأصل ثابت آجل</c>.</para>
    /// </summary>
    public struct SupplierStatementRow
    {
        public string Type;
        public decimal Amount;
        public decimal Paid;
        public SupplierStatementRow(string type, decimal amount, decimal paid)
        { Type = type; Amount = amount; Paid = paid; }
    }

    public static class SupplierStatementCards
    {
        /// <summary>المستحق للمورد وفق المعادلة.
        /// <paramref name="isChequePayment"/> بيحدد أنواع حركات الشيكات.</summary>
        public static decimal RemainingOwed(IEnumerable<SupplierStatementRow> rows, Func<string, bool> isChequePayment)
        {
            if (rows == null) return 0m;
            // Materialised once because the input is enumerated seven times.
            var list = rows.ToList();
            // A null cheque predicate counts no cheque rows.
            var chequeLabel = isChequePayment ?? (_ => false);
            // Example: purchases 1000 with 200 paid, payments 300, return 100, return payout 50
            // gives 1000 - 200 - 300 - 100 + 50 = 450.
            return list.Where(x => x.Type == "فاتورة مشتريات").Sum(x => x.Amount)
                 - list.Where(x => x.Type == "فاتورة مشتريات").Sum(x => x.Paid)
                 - list.Where(x => x.Type == "تسديد دفعة للمورد").Sum(x => x.Amount)
                 - list.Where(x => chequeLabel(x.Type)).Sum(x => x.Amount)
                 - list.Where(x => x.Type == "مرتجع مشتريات").Sum(x => x.Amount)
                 + list.Where(x => x.Type == "صرف مرتجع مشتريات").Sum(x => x.Amount)
                 + FixedAssetCreditOwed(list);
        }

        /// <summary>المستحق على «شراء أصل ثابت آجل»: السعر ناقص المدفوع نقدًا وقتها.</summary>
        public static decimal FixedAssetCreditOwed(IEnumerable<SupplierStatementRow> rows)
        {
            if (rows == null) return 0m;
            // Each asset contributes its price minus the cash paid at purchase; a row with Paid
            // above Amount lowers the total.
            return rows.Where(x => x.Type == "شراء أصل ثابت آجل")
                       .Sum(x => x.Amount - x.Paid);
        }
    }
}
