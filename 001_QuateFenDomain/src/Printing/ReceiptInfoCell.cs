namespace QuateFen.Domain.Printing
{
    /// <summary>
    /// One label/value cell of a receipt info block.
    /// </summary>
    public sealed class ReceiptInfoCell
    {
        /// <summary>
        /// Label and value of one info cell as shown on the receipt.
        /// </summary>
        public string Label;
        public string Value;
        public bool Bold;
        public bool Wide;
    }
}
