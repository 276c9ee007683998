using System;
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Domain.Permissions
{
    /// <summary>
    /// أدوار جاهزة: الدور يعبّي حقول الصلاحيات فقط، والمستخدم بعد كده مستقل
    /// (تعديل صلاحياته مش بيغيّر الدور، وإعادة اختيار الدور بتعيد تعبئة الحقول).
    /// </summary>
    public static class RoleTemplates
    {
        /// <summary>
        /// These role names are stored and compared ordinally, so changing a string breaks lookups
        /// on existing records and on Templates.
        /// </summary>
        public const string Manager   = "مدير";
        public const string Cashier   = "كاشير";
        public const string StoreKeeper = "أمين مخزن";
        public const string Accountant = "محاسب";
        public const string SalesRep  = "مندوب مبيعات";
        public const string Custom    = "مخصّص";

        /// <summary>
        /// RoleForLegacy treats any name not listed here as unknown and maps it to Manager or
        /// Custom.
        /// </summary>
        public static readonly IReadOnlyList<string> Roles = new[]
        {
            Manager, Cashier, StoreKeeper, Accountant, SalesRep, Custom
        };

        /// <summary>صلاحيات مش مناسبة لموظف الواجهة الأمامية (تسعير وتكلفة وإعدادات وإلغاء مستندات).</summary>
        public static readonly IReadOnlyList<string> NeverForFrontDesk = new[]
        {
            "Perm_SellWholesale", "Perm_SellAtCost", "Perm_ShowCostPrices",
            "Perm_EditPriceSales", "Perm_Setting", "Perm_Controller", "Perm_M_Remove",
            "Perm_ScreenSettings", "Perm_VoidDocument", "Perm_RestoreDocument"
        };

        /// <summary>
        /// Manager and Custom have no entry here on purpose. FieldsFor handles Manager separately
        /// and returns null for Custom or any role without a template.
        /// </summary>
        private static readonly Dictionary<string, string[]> Templates = new Dictionary<string, string[]>(StringComparer.Ordinal)
        {
            [Cashier] = new[]
            {
                "Perm_Sales", "Perm_Add_Bill_Wa", "Perm_Bill_Sales",
                "Perm_Recall_Sales", "Perm_Bill_Recall_Sales",
                "Perm_Add_Cust", "Perm_T_Cust", "Perm_K_Cust",
                "btnEndShift", "Perm_Print_Barcode"
            },
            [StoreKeeper] = new[]
            {
                "Perm_AddItem", "UpdateProduct", "Perm_Print_Barcode", "Perm_M_Group",
                "Perm_AddStore", "Perm_Edit_Store", "Perm_M_Store", "Perm_Convert_Items",
                "Perm_Tr_M_Store", "Prem_Inventory_settlement", "Perm_StoreExcelExport",
                "Perm_Scrap",
                "Perm_Pu", "Perm_Bill_Pu", "Perm_Recall_Pu", "Perm_Bill_Recall_Pu",
                "Perm_Add_Sup", "Perm_K_Sup", "Perm_ShowCostPrices"
            },
            [Accountant] = new[]
            {
                "Perm_Report_Dafter", "Perm_Report_Sales", "Perm_Report_Pu",
                "Perm_Report_Big_Sales", "Perm_Report_Sales_Group", "Perm_Report_All_Shift",
                "Perm_Report_Statiic", "Perm_Mezan", "Perm_B_Sales",
                "Perm_Tr_CashDrawer", "Perm_Add_RasedE", "Perm_Main_RasedE",
                "Perm_Add_User_Bank", "Perm_Main_Bank", "Add_E_Wallet", "E_Wallet_Tracking",
                "Perm_Checks", "Perm_Add_Exp", "Perm_Main_Exp",
                "Perm_T_Cust", "Perm_K_Cust", "Perm_Main_Cust",
                "Perm_T_Sup", "Perm_K_Sup", "Perm_Main_Sup",
                "Perm_Bill_Sales", "Perm_Bill_Pu", "Perm_Bill_Recall_Sales",
                "Perm_Bill_Recall_Pu", "Perm_BillInstalment", "Perm_ShowCostPrices",
                "Perm_fixedAsset"
            },
            [SalesRep] = new[]
            {
                "Perm_Sales_Mand", "Perm_billMand", "Perm_Sales",
                "Perm_Add_SalesPrice", "Perm_Add_Cust", "Perm_T_Cust", "Perm_K_Cust"
            }
        };

        /// <summary>مجموعة الصلاحيات اللي الدور ده بيفرضها — «null» معناها مفيش قالب (مخصّص:
        /// الإدمن بيختار بنفسه). النتيجة بتتقفل على الحقول الموجودة فعلاً في available.</summary>
        public static ISet<string> FieldsFor(string role, IEnumerable<string> available)
        {
            // A null available list becomes an empty set, so Manager gets an empty set and
            // template roles get nothing back.
            var av = new HashSet<string>(available ?? Enumerable.Empty<string>(), StringComparer.Ordinal);
            // Manager receives every available field. The result is the new set built above, so
            // the caller may change it.
            if (role == Manager)
                return av; // كل شيء
            string[] list;
            if (role == null || role == Custom || !Templates.TryGetValue(role, out list))
                return null;
            // Template fields missing from available are dropped. For example, if available lacks
            // "Perm_Scrap", StoreKeeper gets 18 fields instead of 19.
            return new HashSet<string>(list.Where(av.Contains), StringComparer.Ordinal);
        }

        /// <summary>النوع المُخزَّن للدور: المدير بس بياخد «مدير»، غير كده «مستخدم».</summary>
        public static string TypeUFor(string role)
        {
            // Any role other than Manager is stored as "مستخدم", so the specific role has to be
            // kept in a separate field.
            return role == Manager ? Manager : "مستخدم";
        }

        /// <summary>مين يقدر يعدّل مستخدم تاني: حساب المدير مايعدّلوش غير مدير.</summary>
        public static bool CanManageUser(string actorTypeU, string targetTypeU)
        {
            // A non-manager may edit any target except a manager. A null target type counts as
            // non-manager.
            return targetTypeU != Manager || actorTypeU == Manager;
        }

        /// <summary>دور العرض لسجل قديم (دور فاضي أو مش معروف): لو نوعه
        /// «مدير» يبقى مدير، غير كده «مخصّص».</summary>
        public static string RoleForLegacy(string typeU, string storedRole)
        {
            // Whitespace or an unknown stored role falls back to Manager or Custom based only on
            // typeU.
            if (string.IsNullOrWhiteSpace(storedRole) || !Roles.Contains(storedRole))
                return typeU == Manager ? Manager : Custom;
            return storedRole;
        }
    }
}
