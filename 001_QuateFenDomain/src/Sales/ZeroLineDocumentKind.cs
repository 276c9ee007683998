namespace QuateFen.Domain.Sales
{
    /// <summary>نوع المستند اللي فيه السطر الصفري.</summary>
    public enum ZeroLineDocumentKind
    {
        Sales,
        Purchases
    }
}
