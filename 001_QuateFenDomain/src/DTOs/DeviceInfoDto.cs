/*
 * Carries six free-text descriptions of the device and the app; nothing here fills, checks or
 * formats them.
 */
namespace QuateFen.Domain.DTOs
{
    /// <summary>بيانات الجهاز اللي بتتبعت مع طلب التفعيل.</summary>
    public sealed class DeviceInfoDto
    {
        public string DeviceName { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceModel { get; set; }
        public string Platform { get; set; }
        public string OsVersion { get; set; }
        public string AppVersion { get; set; }
    }
}
