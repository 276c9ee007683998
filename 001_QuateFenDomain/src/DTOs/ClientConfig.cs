/*
 * Holds connection and automatic-sync settings as plain get/set properties with no logic: an API
 * address and token, a Firebase address and secret, the customer's code and name, and six separate
 * switches, one per document kind synced automatically.
 */
namespace QuateFen.Domain.DTOs
{
    /// <summary>إعدادات الاتصال بالسيرفر والمزامنة التلقائية.</summary>
    public sealed class ClientConfig
    {
        public bool IsApiBackend { get; set; }
        public string ApiBaseUrl { get; set; }
        public string ApiToken { get; set; }
        public string FirebaseBaseUrl { get; set; }
        public string FirebaseAuthSecret { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public bool AutoSyncSalesInvoices { get; set; }
        public bool AutoSyncPurchases { get; set; }
        public bool AutoSyncPayments { get; set; }
        public bool AutoSyncNewProducts { get; set; }
        public bool AutoSyncInstallmentBills { get; set; }
        public bool AutoSyncInstallmentPayments { get; set; }
    }
}
