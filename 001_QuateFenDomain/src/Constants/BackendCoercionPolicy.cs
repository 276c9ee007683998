namespace QuateFen.Domain.Constants
{
    using System;

    /// <summary>
    /// سياسة ترقية العميل للـ API: لو عنوان الـ API والتوكن موجودين والنوع الحالي مش "api"
    /// بيترقى لوحده. منطق صافي من غير قاعدة بيانات عشان يتختبر مباشرة.
    /// </summary>
    public static class BackendCoercionPolicy
    {
        public static bool ShouldCoerceToApi(string backendType, string apiBaseUrl, string apiToken)
        {
            if (string.IsNullOrWhiteSpace(apiBaseUrl)) return false;
            if (string.IsNullOrWhiteSpace(apiToken)) return false;
            // When the type is already "api" in any case, nothing changes. A blank type is
            // coerced.
            if (!string.IsNullOrWhiteSpace(backendType) && string.Equals(backendType.Trim(), "api", StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }
    }
}
