namespace QuateFen.Domain.Journal
{
    /// <summary>
    /// The ONE place a journal-entry type spells the balance effect it has on a
    /// customer or supplier. The string literals below are deliberately raw — every
    /// type name IS its stored wording and may never be normalized.
    /// </summary>
    /// <remarks>
    /// Types not listed here fall through to the contracting ledger's wallet delta.
    /// </remarks>
    public static class DaftarEffectCalculator
    {
        public static decimal ComputeUnifiedEffect(string typeSand, decimal amount, decimal paid, string? description)
        {
            switch (typeSand)
            {
                // Customer sales family: the unpaid part moves the balance.
                case "فاتورة مبيعات":
                    // Example: a sale of 1000 with 600 paid moves the customer's balance by −400;
                    // a fully paid sale moves it by 0.
                    return -(amount - paid);
                case "مرتجع مبيعات":
                    // This has the opposite sign to the sale, so a sale and its identical return
                    // net to zero.
                    return amount - paid;
                case "صرف مرتجع مبيعات":
                    return -amount;

                // Customer collections.
                case "تحصيل دفعة من عميل":
                case "تحصيل شيك من البنك":
                case "تحصيل دفعة من العميل فودافون كاش":
                case "تحصيل دفعة من العميل الي الحساب البنكي":
                case "تحصيل دفعة من العميل بشيك":
                case "تحصيل شيك":
                case "تحصيل شيك من الخزنة":
                case "رصيد مستلم من شيك":
                    return amount;

                // Payments to customers.
                case "تسديد دفعة لعميل":
                case "تسديد دفعة الي العميل من الحساب البنكي":
                case "تسديد دفعة للعميل":
                case "تسديد دفعة الي العميل فودافون كاش":
                    return -amount;

                // Supplier purchase/return family.
                case "شراء أصل ثابت آجل":
                case "فاتورة مشتريات":
                    return amount - paid;
                case "مرتجع مشتريات":
                    return -(amount - paid);
                case "صرف مرتجع مشتريات":
                    return amount;
                case "تحصيل دفعة من المورد":
                    return -amount;

                // Payments to suppliers.
                case "دفع شيك من البنك":
                case "تسديد دفعة للمورد":
                case "دفع شيك من الخزنة":
                case "تسديد دفعة للمورد بشيك":
                case "دفع شيك":
                    return amount;

                // Opening balance: the description says which side it is on.
                case "رصيد افتتاحي":
                case "رصيد أول المده":
                    // Only the exact wording "له" counts as positive; null or any other
                    // description is treated as the other side.
                    return description == "له" ? amount : -amount;

                default:
                    // Any type not matched above, including a misspelled known one, is routed here
                    // rather than returning 0.
                    return QuateFen.Domain.Contracting.ContractingLedger.WalletDeltaOf(typeSand, amount);
            }
        }
    }
}
