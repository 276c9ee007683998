namespace QuateFen.Domain.License
{
    /// <summary>المنصة اللي بتعرض قايمة الفروع.</summary>
    public enum BranchPickerPlatform
    {
        Mobile,
        Pc
    }
}
