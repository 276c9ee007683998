/*
 * ForceAutomatic turns on all six auto-sync flags and returns the same object, creating a default
 * ClientConfig when given null. IsFullyAutomatic is true only when the config exists and all six
 * flags are on. So IsFullyAutomatic holds for anything ForceAutomatic returns.
 */
using QuateFen.Domain.DTOs;

namespace QuateFen.Domain.Sync
{
    public static class SyncAutoPolicy
    {
        public static ClientConfig ForceAutomatic(ClientConfig? config)
        {
            // A non-null config is changed in place, so the caller's object also ends up with
            // every flag set.
            if (config == null) config = new ClientConfig();
            config.AutoSyncSalesInvoices = true;
            config.AutoSyncPurchases = true;
            config.AutoSyncPayments = true;
            config.AutoSyncNewProducts = true;
            config.AutoSyncInstallmentBills = true;
            config.AutoSyncInstallmentPayments = true;
            return config;
        }

        public static bool IsFullyAutomatic(ClientConfig? config)
        {
            return config != null
                && config.AutoSyncSalesInvoices
                && config.AutoSyncPurchases
                && config.AutoSyncPayments
                && config.AutoSyncNewProducts
                && config.AutoSyncInstallmentBills
                && config.AutoSyncInstallmentPayments;
        }
    }
}
