/*
 * Groups permission field identifiers by screen or section so they can be shown together, each
 * group holding its key, a symbol, Arabic and English titles, and a field array. AllFields
 * flattens the groups in declaration order. GroupOf scans the same list to find the group that
 * owns a given field. Groups is the only state here, built once when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Permissions
{
    /// <summary>
    /// خريطة الصلاحيات للاستخدام داخل البرنامج: كل مجموعة بتجمع حقول صلاحيات شاشة
    /// أو قسم واحد عشان نعرضها مع بعض.
    /// </summary>
    public static class PermissionCatalog
    {
        /// <summary>
        /// The literal arrays hold 90 identifiers across 20 groups, and every spelling counts, such
        /// as Prem_Inventory_settlement or Perm_Report_Statiic. Lookups use ordinal comparison, so
        /// an identifier only matches when its case and characters are exactly as written here. The
        /// groups maintenance and system, for example, are distinct entries even though some of
        /// their field names look alike, such as Perm_Add_Syana and Perm_AddSyana.
        /// </summary>
        public static readonly IReadOnlyList<PermissionGroup> Groups = new[]
        {
            new PermissionGroup("sales", "🛒", "شاشة المبيعات", "Sales screen", new[]
            {
                "Perm_Sales", "Perm_Add_Bill_Wa", "Perm_Bill_Sales",
                "Perm_EditPriceSales", "Perm_ShowCostPrices", "Perm_SellWholesale", "Perm_SellAtCost",
                "Perm_ScreenSettings", "Perm_AssembledSale"
            }),
            new PermissionGroup("returns", "↩", "المرتجعات", "Returns", new[]
            {
                "Perm_Recall_Sales", "Perm_Bill_Recall_Sales", "Perm_Recall_Pu", "Perm_Bill_Recall_Pu"
            }),
            new PermissionGroup("customers", "👥", "العملاء", "Customers", new[]
            {
                "Perm_Add_Cust", "Perm_T_Cust", "Perm_K_Cust", "Perm_Main_Cust"
            }),
            new PermissionGroup("purchases", "📥", "المشتريات", "Purchases", new[]
            {
                "Perm_Pu", "Perm_Bill_Pu"
            }),
            new PermissionGroup("suppliers", "🏭", "الموردين", "Suppliers", new[]
            {
                "Perm_Add_Sup", "Perm_T_Sup", "Perm_K_Sup", "Perm_Main_Sup"
            }),
            new PermissionGroup("items", "📦", "الأصناف والمخازن", "Items and stores", new[]
            {
                "Perm_AddItem", "UpdateProduct", "Perm_RemoveItems", "Perm_Print_Barcode", "Perm_M_Group",
                "Perm_AddStore", "Perm_Edit_Store", "Perm_RemoveStore", "Perm_M_Store", "Perm_Convert_Items",
                "Perm_Tr_M_Store", "Prem_Inventory_settlement", "Perm_StoreExcelExport", "Perm_Scrap"
            }),
            new PermissionGroup("cash", "💵", "الخزنة والدرج والشيفت", "Safe, drawer and shift", new[]
            {
                "btnEndShift", "Perm_Tr_CashDrawer", "Perm_Add_RasedE", "Perm_Main_RasedE"
            }),
            new PermissionGroup("banks", "🏦", "البنوك والمحافظ والشيكات", "Banks, wallets and cheques", new[]
            {
                "Perm_Add_User_Bank", "Perm_Main_Bank", "Add_E_Wallet", "E_Wallet_Tracking",
                "Perm_Checks", "Perm_Add_Kard_Bank", "Perm_Main_Kard_Bank"
            }),
            new PermissionGroup("expenses", "🧾", "المصروفات", "Expenses", new[]
            {
                "Perm_Add_Exp", "Perm_Main_Exp"
            }),
            new PermissionGroup("reports", "📊", "التقارير ودفتر اليومية", "Reports and day book", new[]
            {
                "Perm_Report_Dafter", "Perm_Report_Sales", "Perm_Report_Pu", "Perm_Report_Big_Sales",
                "Perm_Report_Sales_Group", "Perm_Report_All_Shift", "Perm_Report_Statiic", "Perm_Mezan", "Perm_B_Sales"
            }),
            new PermissionGroup("employees", "👷", "الموظفين", "Employees", new[]
            {
                "Perm_Add_U_work", "Perm_Sarf_U_work", "Perm_Main_U_work", "Perm_Report_U_work"
            }),
            new PermissionGroup("maintenance", "🔧", "الصيانة", "Maintenance", new[]
            {
                "Perm_Add_Syana", "Perm_Main_Syana", "Perm_AddSyana", "Perm_MainSyana"
            }),
            new PermissionGroup("manufacturing", "🏗", "التصنيع", "Manufacturing", new[]
            {
                "Perm_Order_Tasne3", "Perm_Detils_Tasne3", "Perm_Tak"
            }),
            new PermissionGroup("reps", "🚶", "المناديب", "Sales reps", new[]
            {
                "Perm_AddMandoub", "Perm_MainMandoub", "Perm_Sales_Mand", "Perm_billMand"
            }),
            new PermissionGroup("instalment", "📅", "التقسيط وعرض السعر", "Instalments and quotes", new[]
            {
                "Perm_AddBillInstalment", "Perm_BillInstalment", "Perm_Add_SalesPrice", "Perm_Bill_SalesPrice"
            }),
            new PermissionGroup("investors", "💼", "المستثمرين والأصول", "Investors and assets", new[]
            {
                "Perm_Investors", "Perm_fixedAsset"
            }),
            new PermissionGroup("shipping", "🚚", "الشحن", "Shipping", new[]
            {
                "Perm_Shipping"
            }),
            new PermissionGroup("contracting", "🏢", "المقاولات", "Contracting", new[]
            {
                "Perm_Contracting", "Perm_UnitContracts", "Perm_UnitCollect", "Perm_ContractingCancel"
            }),
            new PermissionGroup("documents", "🧾", "إلغاء واسترجاع المستندات", "Void and restore documents", new[]
            {
                "Perm_VoidDocument", "Perm_RestoreDocument"
            }),
            new PermissionGroup("system", "⚙", "النظام", "System", new[]
            {
                "Perm_Controller", "Perm_Setting", "Perm_M_Remove"
            })
        };

        public static IEnumerable<string> AllFields
        {
            // The result is lazy: SelectMany re-walks Groups on every enumeration, yielding each
            // group's fields in declaration order, group by group. Nothing is deduplicated here,
            // so a field placed in two groups would appear twice.
            get { return Groups.SelectMany(g => g.Fields); }
        }

        public static PermissionGroup GroupOf(string field)
        {
            // This is a linear, case-sensitive ordinal scan in declaration order. It returns the
            // first group whose fields contain the identifier, and null when no group has it. For
            // example, "perm_sales" in lower case finds nothing and returns null, while
            // "Perm_Sales" returns the sales group.
            return Groups.FirstOrDefault(g => g.Fields.Contains(field, StringComparer.Ordinal));
        }
    }
}
