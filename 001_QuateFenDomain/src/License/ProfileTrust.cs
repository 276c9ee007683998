namespace QuateFen.Domain.License
{
    /// <summary>درجة الثقة في بيانات الترخيص المتخزنة؛ الرقم بيدخل في توقيع الكاش.</summary>
    public enum ProfileTrust
    {
        Unverified = 0,
        Verified = 1
    }
}
