namespace QuateFen.Domain.Constants
{
    /// <summary>
    /// قيم الـ backendType الموحّدة اللي بيقارن بيها منطق الإرسال والتحميل بدل النصوص الخام.
    /// </summary>
    public static class BackendTypes
    {
        /// <summary>
        /// Stored lower-case; comparisons against these use these exact strings.
        /// </summary>
        public const string Firebase = "firebase";
        public const string Api = "api";
    }
}
