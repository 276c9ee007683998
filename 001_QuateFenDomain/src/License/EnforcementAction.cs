namespace QuateFen.Domain.License
{
    /// <summary>قرار تطبيق الترخيص على الجهاز.</summary>
    public enum EnforcementAction
    {
        Allow,
        Warn,
        Lock
    }
}
