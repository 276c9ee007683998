namespace QuateFen.Domain.Printing
{
    /// <summary>لغة الإيصال؛ بتتخزن كرقم.</summary>
    public enum ReceiptLanguage
    {
        Auto = 0,
        Arabic = 1,
        English = 2,
        Bilingual = 3
    }
}
