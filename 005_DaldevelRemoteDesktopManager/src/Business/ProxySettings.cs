/*
 * Holds proxy configuration for serialization, with constructor defaults that match each
 * DefaultValue attribute. The password is kept only in SafePassword, in a form produced by
 * UnsafeEncryptionService with the key from ProxyKey; the Password property converts on each get
 * and set and is excluded from XML.
 */
using System;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Kernel;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class ProxySettings
    {
        public ProxySettings()
        {
            ProxySettingType = ProxySettingType.InternetExplorerOptions;
            Address = string.Empty;
            Port = 0;
            BypassOnLocal = true;
            BypassList = string.Empty;
            Domain = string.Empty;
            UserName = string.Empty;

            SafePassword = string.Empty;
        }

        [DefaultValue("")]
        public string Address { get; set; }

        [DefaultValue("")]
        public string BypassList { get; set; }

        [DefaultValue(true)]
        public bool BypassOnLocal { get; set; }

        [DefaultValue("")]
        public string Domain { get; set; }

        /// <summary>
        /// XmlIgnore keeps the plain value out of serialized output; only SafePassword is written.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get
            {
                // Empty maps to empty in both directions, so no conversion runs on blank values.
                if (string.IsNullOrEmpty(this.SafePassword))
                {
                    return string.Empty;
                }

                return UnsafeEncryptionService.Deobfuscate(this.SafePassword, ProxyKey());
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafePassword = string.Empty;
                    return;
                }

                this.SafePassword = UnsafeEncryptionService.Obfuscate(value, ProxyKey());
            }
        }

        [DefaultValue(0)]
        public int Port { get; set; }

        [DefaultValue(ProxySettingType.InternetExplorerOptions)]
        public ProxySettingType ProxySettingType { get; set; }

        [DefaultValue("")]
        public string SafePassword { get; set; }

        /// <summary>
        /// Not set in the constructor; it starts false, matching its DefaultValue.
        /// </summary>
        [DefaultValue(false)]
        public bool UseSpecificCredential { get; set; }

        [DefaultValue("")]
        public string UserName { get; set; }

        private static string ProxyKey()
        {
            return "PROXY_OBFUSCATION_KEY_PLACEHOLDER";
        }
    }
}
