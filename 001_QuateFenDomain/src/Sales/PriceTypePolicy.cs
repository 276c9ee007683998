namespace QuateFen.Domain.Sales
{
    /// <summary>
    /// Which sale prices a user is allowed to use, and the price a line uses
    /// for each mode.
    /// </summary>
    public static class PriceTypePolicy
    {
        // Stored permission codes.
        public const string PermWholesale = "Perm_SellWholesale";
        public const string PermCost = "Perm_SellAtCost";

        /// <summary>The permission code a mode needs, or null when no
        /// special permission is required (plain retail).</summary>
        public static string RequiredPermission(SalePriceMode mode)
        {
            // Cash and WholesaleCredit share the wholesale permission, so a user without it cannot
            // pick either one to get a lower price than retail.
            switch (mode)
            {
                // Wholesale, wholesale credit and cash all require Perm_SellWholesale.
                case SalePriceMode.Wholesale:
                case SalePriceMode.WholesaleCredit:
                case SalePriceMode.Cash:
                    return PermWholesale;
                // Cost requires Perm_SellAtCost.
                case SalePriceMode.Cost:
                    return PermCost;
                // Retail and any mode not listed need no permission, so IsAllowed always lets them
                // through.
                default:
                    return null;
            }
        }

        public static bool IsAllowed(SalePriceMode mode, bool canWholesale, bool canCost)
        {
            var perm = RequiredPermission(mode);
            if (perm == null)
            {
                return true;
            }
            // Only codes RequiredPermission can return reach here, so anything that is not
            // PermWholesale is checked against canCost. A new permission code would be gated by
            // canCost unless this line changes.
            return perm == PermWholesale ? canWholesale : canCost;
        }

        /// <summary>
        /// `requested`, unless the user lacks the required permission — then
        /// <see cref="SalePriceMode.Retail"/>.
        /// </summary>
        public static SalePriceMode Effective(SalePriceMode requested, bool canWholesale, bool canCost)
        {
            bool downgraded;
            return Effective(requested, canWholesale, canCost, out downgraded);
        }

        /// <summary>
        /// Same as <see cref="Effective(SalePriceMode, bool, bool)"/> but also
        /// reports whether a downgrade actually happened. <c>downgraded</c> is
        /// true ONLY when a price type was requested but not permitted (→ Retail).
        /// Retail itself, or an already-permitted type, never downgrades.
        /// </summary>
        public static SalePriceMode Effective(SalePriceMode requested, bool canWholesale, bool canCost, out bool downgraded)
        {
            if (IsAllowed(requested, canWholesale, canCost))
            {
                downgraded = false;
                return requested;
            }
            downgraded = true;
            return SalePriceMode.Retail;
        }

        /// <summary>
        /// The price a line actually uses, given the (already validated)
        /// mode. `wholesaleCredit` is pre-resolved by the caller.
        /// </summary>
        public static decimal PriceFor(SalePriceMode mode, decimal retail, decimal wholesale, decimal cost, decimal wholesaleCredit)
        {
            switch (mode)
            {
                case SalePriceMode.Wholesale:
                    return wholesale;
                case SalePriceMode.Cost:
                    return cost;
                case SalePriceMode.WholesaleCredit:
                    return wholesaleCredit;
                // Cash is priced like Wholesale; it differs only in what the caller does with
                // payment.
                case SalePriceMode.Cash:
                    // Cash uses the wholesale price.
                    return wholesale;
                // Retail and any unlisted mode fall back to the retail price.
                default:
                    return retail;
            }
        }

        /// <summary>
        /// Price-type radios -> <see cref="SalePriceMode"/>, with the
        /// precedence gomla > fExport > gomlaAgel > cash, then Retail.
        /// </summary>
        public static SalePriceMode FromRadios(bool gomla, bool fExport, bool gomlaAgel, bool cash)
        {
            // The first checked radio wins, so if two flags are set together, gomla takes
            // precedence over the rest.
            if (gomla)
            {
                return SalePriceMode.Wholesale;
            }
            if (fExport)
            {
                return SalePriceMode.Cost;
            }
            if (gomlaAgel)
            {
                return SalePriceMode.WholesaleCredit;
            }
            if (cash)
            {
                return SalePriceMode.Cash;
            }
            return SalePriceMode.Retail;
        }
    }
}
