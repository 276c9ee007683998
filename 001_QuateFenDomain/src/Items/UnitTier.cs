namespace QuateFen.Domain.Items
{
    /// <summary>مستوى وحدة الصنف: كبرى، وسطى، صغرى.</summary>
    public enum UnitTier
    {
        Big = 0,
        Mid,
        Small
    }
}
