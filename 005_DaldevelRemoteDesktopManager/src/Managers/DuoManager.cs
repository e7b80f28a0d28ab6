using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Client of the Duo Auth API (v2) of one integration: requests are signed with the
    /// integration's secret key (HMAC-SHA1 of the canonical request) as Duo documents it.
    /// </summary>
    public static class DuoManager
    {
        private static string integrationKey;
        private static string secretKey;
        private static string apiHostname;

        public static void SetSettings(string duoIntegrationKey, string duoSecretKey, string duoApiHostname)
        {
            integrationKey = duoIntegrationKey;
            secretKey = duoSecretKey;
            apiHostname = duoApiHostname?.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Asks whether the user may log in and on which devices. A failed call gives Deny.
        /// </summary>
        public static DuoPreAuthResponse Preauthentication(string userName, string ipAddress, string trustedDeviceToken)
        {
            var parameters = new Dictionary<string, string> { { "username", userName } };
            if (!string.IsNullOrEmpty(ipAddress))
            {
                parameters.Add("ipaddr", ipAddress);
            }

            if (!string.IsNullOrEmpty(trustedDeviceToken))
            {
                parameters.Add("trusted_device_token", trustedDeviceToken);
            }

            var result = new DuoPreAuthResponse { DuoPreAuthResult = DuoPreAuthResult.Deny };
            try
            {
                var response = Call("POST", "/auth/v2/preauth", parameters);
                result.StatusMessage = (string)response["status_msg"];
                switch ((string)response["result"])
                {
                    case "auth":
                        result.DuoPreAuthResult = DuoPreAuthResult.Auth;
                        break;
                    case "allow":
                        result.DuoPreAuthResult = DuoPreAuthResult.Allow;
                        break;
                    case "enroll":
                        result.DuoPreAuthResult = DuoPreAuthResult.Enroll;
                        break;
                }

                foreach (var device in response["devices"] ?? new JArray())
                {
                    result.Devices.Add(new DuoDevice
                    {
                        Device = (string)device["device"],
                        DisplayName = (string)device["display_name"],
                        Capabilities = (device["capabilities"] ?? new JArray()).Select(c => ToCapability((string)c)).Where(c => c.HasValue).Select(c => c.Value).ToArray()
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }

            return result;
        }

        private static DuoCapability? ToCapability(string capability)
        {
            switch (capability)
            {
                case "auto":
                    return DuoCapability.Auto;
                case "push":
                    return DuoCapability.Push;
                case "phone":
                    return DuoCapability.Phone;
                case "sms":
                    return DuoCapability.Sms;
                case "mobile_otp":
                    return DuoCapability.MobileOtp;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sends a signed request and returns the "response" member; throws when Duo answers
        /// with a failure.
        /// </summary>
        private static JToken Call(string method, string path, IDictionary<string, string> parameters)
        {
            var date = DateTime.UtcNow.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture);
            var body = string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            var canonical = string.Join("\n", date, method.ToUpperInvariant(), apiHostname, path, body);

            string signature;
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretKey ?? string.Empty)))
            {
                signature = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical))).Replace("-", string.Empty).ToLowerInvariant();
            }

            using (var client = new WebClient())
            {
                client.Headers["Date"] = date;
                client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(integrationKey + ":" + signature));
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

                string text;
                try
                {
                    text = client.UploadString("https://" + apiHostname + path, method, body);
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    using (var reader = new System.IO.StreamReader(ex.Response.GetResponseStream()))
                    {
                        text = reader.ReadToEnd();
                    }
                }

                var json = JObject.Parse(text);
                if ((string)json["stat"] != "OK")
                {
                    throw new WebException("Duo error " + (string)json["code"] + ": " + (string)json["message"]);
                }

                return json["response"];
            }
        }
    }
}
