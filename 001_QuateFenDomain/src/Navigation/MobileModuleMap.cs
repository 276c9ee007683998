using System.Collections.Generic;

namespace QuateFen.Domain.Navigation
{
    /// <summary>
    /// خريطة وحدات الموبايل: كل وحدة وطريقة ظهورها (شاشة، طريقة دفع، حقل، أو معطّلة).
    /// </summary>
    public static class MobileModuleMap
    {
        /// <summary>
        /// Keys are matched ordinally and case-sensitively. A module with no entry here has no
        /// defined surface.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, MobileSurface> Surfaces
            = new Dictionary<string, MobileSurface>(System.StringComparer.Ordinal)
        {
            ["customers_suppliers"] = MobileSurface.Screen,
            ["inventory"] = MobileSurface.Screen,
            ["multi_store"] = MobileSurface.Screen,
            ["expenses"] = MobileSurface.Screen,
            ["installments"] = MobileSurface.Screen,
            ["advanced_reports"] = MobileSurface.Screen,
            ["checks"] = MobileSurface.Screen | MobileSurface.PayMethod,
            ["returns"] = MobileSurface.Screen,
            ["ewallets"] = MobileSurface.PayMethod,
            ["banks"] = MobileSurface.PayMethod,
            ["discounts"] = MobileSurface.Field,
            ["printing"] = MobileSurface.Field,
            ["edit_settings"] = MobileSurface.Field,
            ["reps"] = MobileSurface.Field,
            ["employees"] = MobileSurface.None,
            ["manufacturing"] = MobileSurface.None,
            ["fixed_assets"] = MobileSurface.None,
            ["maintenance"] = MobileSurface.None,
            ["advanced_delete"] = MobileSurface.None,
            ["customization"] = MobileSurface.None,
            ["multi_user"] = MobileSurface.None,
            ["backup"] = MobileSurface.None,
            ["email_reports"] = MobileSurface.None,
            ["whatsapp"] = MobileSurface.None,
            ["control_panel"] = MobileSurface.None,
            ["ecommerce"] = MobileSurface.None,
        };
    }

    /// <summary>
    /// طرق الدفع على الموبايل: كل طريقة غير الكاش مربوطة بوحدة لازم تكون مسموحة.
    /// </summary>
    public static class PayMethodPolicy
    {
        public const string Cash = "cash";
        public const string Vodafone = "vodafone";
        public const string Bank = "bank";
        public const string Cheque = "cheque";

        /// <summary>الوحدة اللي بتقفل الطريقة دي — فاضي معناه إن الطريقة مفتوحة دايماً.</summary>
        public static string ModuleFor(string method)
        {
            // Input is trimmed and lower-cased, so " Bank " maps to banks. Unknown methods and
            // null map to an empty module.
            switch ((method ?? string.Empty).Trim().ToLowerInvariant())
            {
                case Vodafone: return "ewallets";
                case Bank: return "banks";
                case Cheque: return "checks";
                default: return string.Empty;
            }
        }

        public static bool Allowed(string method, System.Func<string, bool> moduleAllowed)
        {
            var module = ModuleFor(method);
            // An empty module, such as cash or an unknown method, is always allowed. A null
            // moduleAllowed also allows every method.
            return module.Length == 0 || moduleAllowed == null || moduleAllowed(module);
        }

        /// <summary>الطريقة اللي تتنفذ فعلاً: لو المختارة مقفولة تبقى كاش.</summary>
        public static string FallbackMethod(string selected, System.Func<string, bool> moduleAllowed)
            => Allowed(selected, moduleAllowed) ? selected : Cash;
    }

    public sealed class MobileScreenEntry
    {
        /// <summary>Shell route. User input is never inserted into this value.</summary>
        public string Route { get; }

        /// <summary>Stable group key; rendering mode and tenant policy are resolved elsewhere.</summary>
        public string Group { get; }

        /// <summary>
        /// Stock-desktop field identifiers from codomenu/login XML.
        /// A manager is allowed unconditionally by the session gate.
        /// </summary>
        public string[] Permissions { get; }

        public bool AdminOnly { get; }

        /// <summary>أول وحدة لازم تتفعّل عشان الشاشة دي تظهر (مثلاً multi_store لتحويل المخازن) — فاضي = مفيش وحدة.</summary>
        public string ModuleKey { get; }
        /// <summary>Bundle list (any one enables the screen). Backwards compatible:
        /// the singular `ModuleKey` argument populates this array when only it is given.</summary>
        public string[] ModuleKeys { get; }

        public MobileScreenEntry(string route, string group, string[] permissions, bool adminOnly = false, string moduleKey = "", string[] moduleKeys = null)
        {
            Route = route;
            Group = group;
            // A null permissions list becomes an empty array.
            Permissions = permissions ?? System.Array.Empty<string>();
            AdminOnly = adminOnly;

            // Build the unified bundle array: singular wins, plural extends.
            var bundles = new System.Collections.Generic.List<string>();
            // The singular key is added first, so ModuleKey always equals ModuleKeys[0] when any
            // key is present.
            if (!string.IsNullOrEmpty(moduleKey)) bundles.Add(moduleKey);
            if (moduleKeys != null)
            {
                foreach (var k in moduleKeys)
                    if (!string.IsNullOrEmpty(k) && !bundles.Contains(k)) bundles.Add(k);
            }
            ModuleKeys = bundles.ToArray();
            // ModuleKey is empty when no bundle key was given.
            ModuleKey = bundles.Count > 0 ? bundles[0] : string.Empty;
        }
    }
}
