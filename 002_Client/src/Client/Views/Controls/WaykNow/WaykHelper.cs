/*
 * Static helpers for the native Wayk integration: reading the registration serial from the Wayk
 * JSON config in the user's application-data folder, loading the native library with dlopen, and
 * mapping GTK mouse buttons to Wayk buttons.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json.Linq;

namespace Client.Views.Controls.WaykNow
{
    public class WaykHelper
    {
        private const string DLL = "lib/DaldevelWayk.so";

        [DllImport("libdl.so")]
        private static extern IntPtr dlopen(string filename, int flags);

        public static string GetRegistrationSerial()
        {
            var serial = string.Empty;
            var wayk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Wayk/WaykNow.cfg");

            // With no config file the result is an empty string.
            if (!File.Exists(wayk))
                return serial;

            using (var streamReader = new StreamReader(wayk))
            {
                var jObject = JObject.Parse(streamReader.ReadToEnd());

                // If the key is absent, the cast yields null, not an empty string.
                serial = (string)jObject["RegistrationSerial"];
            }

            return serial;
        }

        public static void LoadLibrary()
        {
            // The path is relative, and the returned handle is discarded.
            dlopen(DLL, 2);
        }

        public static WaykMouseButtons GetWaykMouseButton(GtkMouseButtons button)
        {
            switch (button)
            {
                case GtkMouseButtons.Middle:
                    return WaykMouseButtons.Middle;
                case GtkMouseButtons.Right:
                    return WaykMouseButtons.Right;
                // Left and any unlisted button both map to Left.
                default:
                    return WaykMouseButtons.Left;
            }
        }
    }
}
