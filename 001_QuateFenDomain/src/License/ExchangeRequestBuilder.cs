/*
 * Builds the JSON bodies for the license requests. Build makes the exchange body: a trimmed
 * serial, the fingerprint, a fixed "mobile" platform, an optional trimmed PIN and optional device
 * details. BuildLicenseRequest makes a smaller body with the device id and app version. Optional
 * fields go through Put, so blank values leave the key out instead of sending an empty string.
 */
using QuateFen.Domain.DTOs;
using Newtonsoft.Json.Linq;

namespace QuateFen.Domain.License
{
    public static class ExchangeRequestBuilder
    {
        public static JObject Build(string serial, string deviceFingerprint, string pin, DeviceInfoDto info)
        {
            // A null serial becomes "", so the serial and deviceFingerprint keys are always
            // present; the fingerprint is not trimmed.
            var body = new JObject
            {
                ["serial"] = (serial ?? string.Empty).Trim(),
                ["deviceFingerprint"] = deviceFingerprint ?? string.Empty,
                ["platform"] = "mobile"
            };
            if (!string.IsNullOrWhiteSpace(pin)) body["pin"] = pin.Trim();

            if (info != null)
            {
                Put(body, "deviceName", info.DeviceName);
                Put(body, "deviceBrand", info.Manufacturer);
                Put(body, "deviceModel", info.DeviceModel);
                Put(body, "osName", info.Platform);
                Put(body, "osVersion", info.OsVersion);
                Put(body, "appVersion", info.AppVersion);
            }
            return body;
        }

        public static JObject BuildLicenseRequest(string serial, string deviceId, string appVersion)
        {
            var body = new JObject
            {
                ["serial"] = (serial ?? string.Empty).Trim(),
                ["platform"] = "mobile"
            };
            Put(body, "deviceId", deviceId);
            Put(body, "appVersion", appVersion);
            return body;
        }

        private static void Put(JObject o, string key, string value)
        {
            // A null or whitespace value adds nothing. Otherwise the value is trimmed, so " 1.2 "
            // is stored as "1.2".
            if (!string.IsNullOrWhiteSpace(value)) o[key] = value.Trim();
        }
    }
}
