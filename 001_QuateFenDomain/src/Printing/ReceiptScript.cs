namespace QuateFen.Domain.Printing
{
    /// <summary>اتجاه كتابة النص في الإيصال.</summary>
    public enum ReceiptScript
    {
        Latin,
        Arabic
    }
}
