namespace QuateFen.Domain.Sync
{
    /// <summary>ترتيب تجربة السيرفر الأساسي والاحتياطي.</summary>
    public enum ApiHostRoute
    {
        PrimaryFirst,
        MirrorFirst,
        NeedProbe
    }
}
