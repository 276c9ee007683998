/*
 * Keeps the table of mobile screens, each with a route, menu group, permissions, admin flag and
 * module keys. From it, the code decides which screens, groups and routes a user may reach.
 * Callers supply a permission check, an admin flag and a module check. Module checks run first and
 * bind even admins; then admin status, the admin-only flag and permissions decide.
 * BlockedModuleForRoute cuts a full route to its last segment and names the first disabled module.
 * It consults SubRouteModules for pages without an entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Navigation;

public static class MobileScreenTable
{
    /// <summary>
    /// These permissions count only while the mapped module is enabled. Permissions absent from
    /// this map are not module-gated.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> PermissionModule =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Perm_billMand"] = "reps",
            ["Perm_Sales_Mand"] = "reps",
        };

    private const string CS = "customers_suppliers";
    private const string INV = "inventory";
    private const string MS = "multi_store";
    private const string EXP = "expenses";
    private const string INS = "installments";
    private const string REP = "advanced_reports";
    private const string RET = "returns";

    /// <summary>
    /// IsGroupVisible compares group names ordinally, so a caller's group name must match an
    /// entry's Group exactly, including case.
    /// </summary>
    public static readonly IReadOnlyList<string> Groups = new[]
    {
        "Sales", "Customers", "Purchases", "Suppliers",
        "Stores", "Expenses", "Installments", "Reports", "System",
    };

    /// <summary>
    /// Entries with an empty permission array pass the permission step for any non-admin. For
    /// SalesInvoicesPage either permission is enough, but Perm_billMand counts only while the reps
    /// module is allowed.
    /// </summary>
    public static readonly IReadOnlyList<MobileScreenEntry> Entries = new[]
    {
        new MobileScreenEntry("SalesPage", "Sales", new[] { "Perm_Sales" }, false),
        new MobileScreenEntry("SalesInvoicesPage", "Sales", new[] { "Perm_Bill_Sales", "Perm_billMand" }, false),
        new MobileScreenEntry("SalesReturnPage", "Sales", new[] { "Perm_Recall_Sales" }, false, RET),

        new MobileScreenEntry("AddCustomerPage", "Customers", new[] { "Perm_Add_Cust" }, false, CS),
        new MobileScreenEntry("CustomerStatementPage", "Customers", new[] { "Perm_K_Cust" }, false, CS),
        new MobileScreenEntry("PaymentCollectionPage", "Customers", new[] { "Perm_T_Cust" }, false, CS),

        new MobileScreenEntry("PurchasesPage", "Purchases", new[] { "Perm_Pu" }, false, CS),
        new MobileScreenEntry("PurchaseInvoicesPage", "Purchases", new[] { "Perm_Bill_Pu" }, false, CS),
        new MobileScreenEntry("PurchaseReturnPage", "Purchases", new[] { "Perm_Recall_Pu" }, false, CS, new[] { RET }),

        new MobileScreenEntry("AddSupplierPage", "Suppliers", new[] { "Perm_Add_Sup" }, false, CS),
        new MobileScreenEntry("SupplierStatementPage", "Suppliers", new[] { "Perm_K_Sup" }, false, CS),
        new MobileScreenEntry("SupplierPaymentPage", "Suppliers", new[] { "Perm_T_Sup" }, false, CS),
        new MobileScreenEntry("CollectChequePage", "Suppliers", new[] { "Perm_Add_RasedE" }, false, "checks"),

        new MobileScreenEntry("ProductsPage", "Stores", Array.Empty<string>(), false, INV),
        new MobileScreenEntry("AddProductPage", "Stores", new[] { "Perm_AddItem" }, false, INV),
        new MobileScreenEntry("StockCountPage", "Stores", new[] { "Prem_Inventory_settlement" }, false, INV),
        new MobileScreenEntry("StoresPage", "Stores", new[] { "Perm_M_Store" }, false, MS),
        new MobileScreenEntry("StoreTransferPage", "Stores", new[] { "Perm_M_Store" }, false, MS),

        new MobileScreenEntry("AddExpensePage", "Expenses", new[] { "Perm_Add_Exp" }, false, EXP),
        new MobileScreenEntry("ExpensesManagementPage", "Expenses", new[] { "Perm_Main_Exp" }, false, EXP),

        new MobileScreenEntry("InstallmentSalesPage", "Installments", new[] { "Perm_AddBillInstalment", "Perm_Bill_Sales" }, false, INS),
        new MobileScreenEntry("InstallmentBillsListPage", "Installments", new[] { "Perm_BillInstalment", "Perm_AddBillInstalment" }, false, INS),
        new MobileScreenEntry("InstallmentBillsPage", "Installments", new[] { "Perm_BillInstalment", "Perm_AddBillInstalment" }, false, INS),

        new MobileScreenEntry("JournalPage", "Reports", new[] { "Perm_Report_Dafter" }, false, REP),
        new MobileScreenEntry("PeriodReportPage", "Reports", new[] { "Perm_Report_Statiic" }, false, REP),

        new MobileScreenEntry("PendingPage", "System", Array.Empty<string>(), false),
        new MobileScreenEntry("CloseShiftPage", "System", Array.Empty<string>(), true),
        new MobileScreenEntry("SystemSetupPage", "System", Array.Empty<string>(), true),
        new MobileScreenEntry("BranchesPage", "System", Array.Empty<string>(), true),
    };

    /// <summary>
    /// Strips leading slashes and any query, then matches case-insensitively, so "//salespage?id=1"
    /// finds SalesPage. A route with inner segments such as "a/SalesPage" finds nothing, and null
    /// or empty input returns null.
    /// </summary>
    public static MobileScreenEntry Find(string route)
    {
        if (string.IsNullOrEmpty(route)) return null;
        string r = route.TrimStart('/');
        int q = r.IndexOf('?');
        if (q >= 0) r = r.Substring(0, q);
        return Entries.FirstOrDefault(e => string.Equals(e.Route, r, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Module gates for pages that have no entry of their own. Keys match case-insensitively.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> SubRouteModules =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["CustomerChequesPage"] = "checks",
            ["ProductMovementPage"] = INV,
            ["InstallmentScheduleDetailPage"] = INS,
            ["InstallmentBillContentsPage"] = INS,
        };

    /// <summary>
    /// Returns allowed for a null check, a null permission or a permission not in PermissionModule.
    /// Otherwise it returns the module check's answer for the mapped module.
    /// </summary>
    public static bool PermissionModuleAllowed(string permission, Func<string, bool> moduleAllowed)
    {
        if (moduleAllowed == null || permission == null) return true;
        return !PermissionModule.TryGetValue(permission, out var module) || moduleAllowed(module);
    }

    /// <summary>
    /// The order matters. Every module key must pass before the admin bypass, so an admin still
    /// cannot see a screen whose module is off. After that, admin-only screens are hidden from
    /// others and an empty permission list shows the screen. A null permission check hides it;
    /// otherwise one held permission whose module is allowed is enough.
    /// </summary>
    public static bool IsVisible(MobileScreenEntry e, Func<string, bool> has,
                                 bool isAdmin, Func<string, bool> moduleAllowed)
    {
        if (e == null) return false;
        if (moduleAllowed != null)
            foreach (string mod in e.ModuleKeys)
                if (!moduleAllowed(mod)) return false;
        if (isAdmin) return true;
        if (e.AdminOnly) return false;
        if (e.Permissions.Length == 0) return true;
        if (has == null) return false;
        return e.Permissions.Any(p => has(p) && PermissionModuleAllowed(p, moduleAllowed));
    }

    /// <summary>
    /// Returns null when the route is blank, the module check is null, the route is unknown or
    /// nothing is blocked. For example, "//home/SalesReturnPage/?x=1" loses its query, trailing
    /// slash and prefix to become "SalesReturnPage". If several of its modules are blocked, the
    /// first in ModuleKeys is returned.
    /// </summary>
    public static string BlockedModuleForRoute(string route, Func<string, bool> moduleAllowed)
    {
        if (string.IsNullOrWhiteSpace(route) || moduleAllowed == null) return null;

        string r = route.Trim();
        int q = r.IndexOf('?');
        if (q >= 0) r = r.Substring(0, q);
        r = r.TrimEnd('/');
        int slash = r.LastIndexOf('/');
        if (slash >= 0) r = r.Substring(slash + 1);
        if (r.Length == 0) return null;

        var entry = Find(r);
        if (entry != null)
        {
            foreach (string mod in entry.ModuleKeys)
                if (!moduleAllowed(mod)) return mod;
            return null;
        }

        // Reached only when the last segment is not a table entry; pages in neither table are
        // never blocked.
        if (!SubRouteModules.TryGetValue(r, out string subMod)) return null;
        return moduleAllowed(subMod) ? null : subMod;
    }

    /// <summary>
    /// A group is shown when at least one of its entries passes IsVisible.
    /// </summary>
    public static bool IsGroupVisible(string group, Func<string, bool> has,
                                      bool isAdmin, Func<string, bool> moduleAllowed)
        => Entries.Any(e => string.Equals(e.Group, group, StringComparison.Ordinal)
                          && IsVisible(e, has, isAdmin, moduleAllowed));
}
