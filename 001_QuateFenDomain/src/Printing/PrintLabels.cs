/*
 * Maps each PrintLabel to an Arabic and English pair and picks the text for a ReceiptLanguage. T
 * joins the two languages with a newline for block rows. Inline joins them with " / " for narrow
 * cells. Page builds page-number text in the same way. In every bilingual form the Arabic comes
 * first. Any language value other than English or Bilingual gets Arabic.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace QuateFen.Domain.Printing
{
    /// <summary>
    /// Bilingual label catalogue. Rendering follows ReceiptLanguage: Arabic-only, English-only,
    /// or Arabic + English.
    /// </summary>
    public static class PrintLabels
    {
        /// <summary>
        /// Filled once when the type is initialized. A duplicate key makes the initializer's Add
        /// throw, which breaks type initialization and every later use of PrintLabels. Trailing
        /// colons are stored in the text itself, because T and Inline add no punctuation.
        /// </summary>
        static readonly Dictionary<PrintLabel, (string ar, string en)> Map = new Dictionary<PrintLabel, (string, string)>
        {
            { PrintLabel.SaleCash, ("فاتورة مبيعات نقدي", "Cash Sales Invoice") },
            { PrintLabel.SaleCredit, ("فاتورة مبيعات أجل", "Credit Sales Invoice") },
            { PrintLabel.SaleCheck, ("فاتورة مبيعات شيك", "Cheque Sales Invoice") },
            { PrintLabel.SaleReturn, ("مرتجع مبيعات", "Sales Return") },
            { PrintLabel.PurchaseCash, ("فاتورة مشتريات نقدي", "Cash Purchase Invoice") },
            { PrintLabel.PurchaseCredit, ("فاتورة مشتريات أجل", "Credit Purchase Invoice") },
            { PrintLabel.StockTransfer, ("إذن تحويل بين المخازن", "Stock Transfer") },
            { PrintLabel.DayBook, ("دفتر اليومية", "Day Book") },
            { PrintLabel.Subtotal, ("الإجمالي الفرعي", "Subtotal") },
            { PrintLabel.Discount, ("الخصم", "Discount") },
            { PrintLabel.Shipping, ("الشحن", "Shipping") },
            { PrintLabel.Vat, ("الضريبة", "VAT") },
            { PrintLabel.NetDue, ("الصافي المطلوب سداده", "Net Due") },
            { PrintLabel.Net, ("الصافي", "Net") },
            { PrintLabel.ReturnTotal, ("إجمالي المرتجع", "Return Total") },
            { PrintLabel.ReturnNet, ("صافي المرتجع", "Net Return") },
            { PrintLabel.Refunded, ("المردود للعميل", "Refunded") },
            { PrintLabel.OnAccount, ("على الحساب", "On Account") },
            { PrintLabel.ItemsCount, ("عدد الأصناف", "Items") },
            { PrintLabel.TotalQty, ("إجمالي الكميات", "Total Qty") },
            { PrintLabel.TotalCount, ("إجمالي العدد", "Total Qty") },
            { PrintLabel.Customer, ("العميل:", "Customer:") },
            { PrintLabel.Supplier, ("المورد:", "Supplier:") },
            { PrintLabel.SupplierCode, ("كود المورد:", "Supplier Code:") },
            { PrintLabel.CustomerCode, ("كود العميل", "Customer Code") },
            { PrintLabel.CustomerAddress, ("العنوان", "Address") },
            { PrintLabel.CustomerPhone, ("تليفون العميل:", "Phone:") },
            { PrintLabel.FromStore, ("من مخزن", "From Store") },
            { PrintLabel.ToStore, ("إلى مخزن", "To Store") },
            { PrintLabel.User, ("المستخدم", "User") },
            { PrintLabel.Mandob, ("المندوب:", "Sales Rep:") },
            { PrintLabel.BillNo, ("رقم الفاتورة:", "Invoice No:") },
            { PrintLabel.ReturnNo, ("رقم المرتجع:", "Return No:") },
            { PrintLabel.TransferNo, ("رقم التحويل:", "Transfer No:") },
            { PrintLabel.Date, ("التاريخ:", "Date:") },
            { PrintLabel.Time, ("الوقت:", "Time:") },
            { PrintLabel.ColIndex, ("م", "#") },
            { PrintLabel.ColCode, ("الكود", "Code") },
            { PrintLabel.ColItem, ("الصنف", "Item") },
            { PrintLabel.ColUnit, ("الوحدة", "Unit") },
            { PrintLabel.ColQty, ("الكمية", "Qty") },
            { PrintLabel.ColCount, ("العدد", "Count") },
            { PrintLabel.ColPrice, ("السعر", "Price") },
            { PrintLabel.ColTotal, ("الإجمالي", "Total") },
            { PrintLabel.ColType, ("النوع", "Type") },
            { PrintLabel.ColDescription, ("البيان", "Description") },
            { PrintLabel.ColAmount, ("المبلغ", "Amount") },
            { PrintLabel.Paid, ("مدفوع", "Paid") },
            { PrintLabel.Remaining, ("متبقي", "Remaining") },
            { PrintLabel.PreviousBalance, ("رصيد سابق", "Previous Balance") },
            { PrintLabel.CurrentBalance, ("رصيد حالي", "Current Balance") },
            { PrintLabel.Debit, ("عليه", "Dr") },
            { PrintLabel.Credit, ("له", "Cr") },
            { PrintLabel.ThankYou, ("شكراً لزيارتكم", "Thank you for your visit") },
            { PrintLabel.Printed, ("طُبع", "Printed") },
            { PrintLabel.Signature, ("توقيع المحل", "Signature") },
        };

        /// <summary>
        /// A label missing from Map prints its enum name, for example "ThankYou", in place of
        /// Arabic text.
        /// </summary>
        public static string Arabic(PrintLabel k) { (string ar, string en) d; return Map.TryGetValue(k, out d) ? d.ar : k.ToString(); }
        /// <summary>
        /// Uses the same fallback: a missing key yields the enum identifier, not an empty string.
        /// </summary>
        public static string English(PrintLabel k) { (string ar, string en) d; return Map.TryGetValue(k, out d) ? d.en : k.ToString(); }

        /// <summary>Block (two-line) form used for header/totals rows.</summary>
        public static string T(PrintLabel k, ReceiptLanguage lang)
        {
            switch (lang)
            {
                case ReceiptLanguage.English: return English(k);
                // Arabic goes on the first line and English on the second, so the renderer must
                // allow the cell to wrap onto two lines.
                case ReceiptLanguage.Bilingual: return Arabic(k) + "\n" + English(k);
                default: return Arabic(k);
            }
        }

        /// <summary>Inline (single-line) form for small cells.</summary>
        public static string Inline(PrintLabel k, ReceiptLanguage lang)
        {
            switch (lang)
            {
                case ReceiptLanguage.English: return English(k);
                // Stays on one line: for example, the debit label prints as the Arabic word
                // followed by " / Dr".
                case ReceiptLanguage.Bilingual: return Arabic(k) + " / " + English(k);
                default: return Arabic(k);
            }
        }

        /// <summary>
        /// The numbers use invariant culture, so Western digits appear even inside the Arabic text.
        /// Page 2 of 5 in English gives "Page 2 of 5". In Bilingual mode the Arabic line comes
        /// first, then that English line.
        /// </summary>
        public static string Page(int page, int count, ReceiptLanguage lang)
        {
            var a = page.ToString(CultureInfo.InvariantCulture);
            var b = count.ToString(CultureInfo.InvariantCulture);
            var ar = "صفحة " + a + " من " + b;
            var en = "Page " + a + " of " + b;
            switch (lang)
            {
                case ReceiptLanguage.Bilingual: return ar + "\n" + en;
                case ReceiptLanguage.English: return en;
                default: return ar;
            }
        }
    }
}
