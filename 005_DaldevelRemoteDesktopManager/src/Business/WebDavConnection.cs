using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of web dav entries, kept on the entry.
    /// </summary>
    public class WebDavConnection
    {
        public bool Anonymous { get; set; }

        public string Host { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SshPassword { get; set; }

        public string SshUserName { get; set; }

        public string UserName { get; set; }

        public string Directory { get; set; }

        public string ProxyHost { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public ProxyTunnelType ProxyType { get; set; }

        public string ProxyUserName { get; set; }

        public string SshHost { get; set; }

        public int SshPort { get; set; }

        public bool UseProxy { get; set; }

        public bool UseSshAuthenticationAgent { get; set; }

        public bool UseSsl { get; set; }

        public bool UseWebDavOverSsh { get; set; }

        public int VerboseLevel { get; set; }

        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyData = PrivateKeyData,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
                PrivateKeyType = PrivateKeyType
            };
        }

        public void SetPrivateKey(DataPrivateKey dataPrivateKey)
        {
            if (dataPrivateKey == null)
            {
                return;
            }

            PrivateKeyData = dataPrivateKey.PrivateKeyData;
            PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
            PrivateKeyType = dataPrivateKey.PrivateKeyType;
        }

        public WebDavConnection Clone()
        {
            return (WebDavConnection)MemberwiseClone();
        }
    }
}
