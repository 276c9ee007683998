/*
 * Lists entry categories; Other is 0, so a default value reads as Other, the rest take 1 to 16 in
 * listed order, and inserting a member shifts every later number.
 */
namespace QuateFen.Domain.Journal
{
    /// <summary>تصنيف قيد دفتر اليومية؛ Other يعني مش متصنّف.</summary>
    public enum JournalCategory
    {
        Other = 0,
        Sale,
        Quotation,
        SalesReturn,
        SalesReturnDisbursement,
        Purchase,
        PurchaseReturn,
        PurchaseReturnDisbursement,
        CustomerCollection,
        CustomerPayout,
        SupplierPayment,
        SupplierRefund,
        ChequeCollection,
        ChequePayment,
        TreasuryMovement,
        Expense,
        ShippingCompany
    }
}
