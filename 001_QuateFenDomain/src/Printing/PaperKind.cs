namespace QuateFen.Domain.Printing
{
    /// <summary>مقاس الورق؛ Roll80 هو الافتراضي.</summary>
    public enum PaperKind
    {
        Roll80 = 0,
        A5,
        A4
    }
}
