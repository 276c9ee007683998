using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using QuateFen.Domain.License;
using Newtonsoft.Json;

namespace QuateFen.Domain.Mobile
{
    /// <summary>
    /// Tenant isolation on one mobile device: each paying serial gets its own
    /// DB file, keyed by an opaque serial-derived slot id (so the file name
    /// never shows the serial), and its own preference/secure-storage keys
    /// prefixed "s.&lt;slotId&gt;.". Everything here is pure, so it is
    /// unit-testable without the platform.
    /// </summary>
    public static class TenantSlotPolicy
    {
        /// <summary>
        /// Legacy tenant: "" maps to the existing file name and the existing
        /// un-prefixed key names, so an older install is read unchanged.
        /// </summary>
        public const string LegacySlotId = "";

        /// <summary>
        /// Only the legacy slot uses this name; every other slot gets the slot id inserted before
        /// the extension.
        /// </summary>
        public const string LegacyDbFileName = "QuateFen_offline.db3";

        public const string ActiveSlotPrefKey = "slots.active";
        public const string RegistryPrefKey = "slots.registry";

        /// <summary>
        /// Opaque, deterministic, not reversible: 12 lowercase hex chars of
        /// SHA256 over the normalized serial. Deterministic so re-entering the
        /// same key finds the same slot; opaque so nothing branch-revealing
        /// leaks into a file listing or a key name.
        /// </summary>
        public static string SlotIdFor(string serial)
        {
            // Normalizing before hashing makes a serial typed with Eastern-Arabic digits, spaces
            // or invisible marks land in the same slot as its ASCII form.
            string s = ActivationFlowPolicy.NormalizeSerial(serial);
            using (SHA256 sha = SHA256.Create())
            {
                // The hash is taken over UTF-8 bytes, so the slot id depends only on the
                // normalized characters.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
                var sb = new StringBuilder(12);
                // Six bytes give 12 hex chars; two different serials could in principle share a
                // slot id, and Find would then treat them as one slot.
                for (int i = 0; i < 6; i++) sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>Per-tenant db file name; legacy slot keeps the exact old name.</summary>
        public static string DbFileName(string slotId)
        {
            // Null and empty both map to the legacy file, so a null slot id never produces a
            // separate file.
            return string.IsNullOrEmpty(slotId)
                ? LegacyDbFileName
                : "QuateFen_offline_" + slotId + ".db3";
        }

        /// <summary>
        /// Prefixed storage key for a tenant. The legacy id returns the key
        /// unchanged; every other slot gets a distinct prefix.
        /// </summary>
        public static string Key(string slotId, string key)
        {
            // Example: slot "a1b2c3d4e5f6" and key "store_id" give "s.a1b2c3d4e5f6.store_id"; the
            // legacy slot reads "store_id" as is.
            return string.IsNullOrEmpty(slotId) ? key : "s." + slotId + "." + key;
        }

        /// <summary>
        /// Whether a newly typed serial belongs to the same tenant as the one
        /// already stored (compared after normalization).
        /// </summary>
        public static bool IsSameTenant(string storedSerial, string newSerial)
        {
            // Two empty or null serials normalize to the same empty string and so count as the
            // same tenant; callers that need a real serial check for it first.
            return string.Equals(
                ActivationFlowPolicy.NormalizeSerial(storedSerial),
                ActivationFlowPolicy.NormalizeSerial(newSerial),
                StringComparison.Ordinal);
        }

        /// <summary>
        /// Preferences that follow the active tenant.
        /// </summary>
        public static readonly IReadOnlyList<string> TenantScopedPreferenceKeys = new string[]
        {
            "cfg_schema_version",
            "cfg_firebase_base_url",
            "cfg_customer_code",
            "cfg_customer_name",
            "cfg_is_activated",
            "cfg_activated_at_ticks",
            "cfg_app_version",
            "cfg_backend_type",
            "cfg_api_base_url",
            "store_id",
            "store_name",
            "store_override_id",
            "accountant_username",
            "is_setup_done",
            "contracting_enabled",
            "direct_product_add",
            "last_products_sync_utc",
            "last_customers_sync_utc",
            "last_daftar_sync_utc",
            "last_full_sync_utc",
            "last_installment_bills_sync_utc",
            "last_installment_schedule_sync_utc",
            "last_installment_items_sync_utc",
            "last_daftar_id",
            "last_applied_daftar_seq",
            "lic.type",
            "lic.endUtcTicks",
            "lic.mobileOnly",
            "lic.customer",
            "lic.checkedAtUtcTicks",
            "lic.moduleFlags",
            "lic.maxTransactions",
            "lic.cycleDays",
            "lic.serialType",
            "lic.deviceStatus",
            "lic.trust",
            "lic.sigContract",
            "lic.deviceLabel",
            "lic.cacheMac",
        };

        /// <summary>
        /// The encrypted half: the API bearer token and the Firebase auth secret.
        /// </summary>
        public static readonly IReadOnlyList<string> TenantScopedSecureKeys = new string[]
        {
            "cfg_api_token",
            "cfg_firebase_auth_secret",
        };
    }
}
