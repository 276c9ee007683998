namespace QuateFen.Domain.FixedAssets
{
    /// <summary>أثر حركة أصل ثابت على الخزنة والبنك والمورد والأرباح.</summary>
    public sealed class FixedAssetTxEffect
    {
        public decimal DrawerDelta { get; set; }
        public decimal BankDelta { get; set; }
        public decimal SupplierWalletDelta { get; set; }
        public decimal ProfitDelta { get; set; }
        public decimal JournalPaid { get; set; }
    }
}
