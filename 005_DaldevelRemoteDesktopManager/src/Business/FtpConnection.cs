using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of ftp entries, kept on the entry.
    /// </summary>
    public class FtpConnection
    {
        public bool AllowCopy { get; set; }

        public FtpAllowedSuite AllowedSuite { get; set; }

        public bool AlwaysAskForPassword { get; set; }

        public bool Anonymous { get; set; }

        public FtpApplication Application { get; set; }

        public string CertificatePath { get; set; }

        public bool ClearCommandChannel { get; set; }

        public bool CommandReplyLogEnabled { get; set; }

        public string Directory { get; set; }

        public bool FtpSshAlwaysAskForPassword { get; set; }

        public string FtpSshHost { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string FtpSshPassword { get; set; }

        public int FtpSshPort { get; set; }

        public string FtpSshUserName { get; set; }

        public string Host { get; set; }

        public string LocalPath { get; set; }

        public string LogPath { get; set; }

        public bool LogToFile { get; set; }

        public FtpLoggingLevel LoggingLevel { get; set; }

        public int MaxDownloadSpeed { get; set; }

        public int MaxUploadSpeed { get; set; }

        public bool ModeZ { get; set; }

        public string OtherParams { get; set; }

        public bool PassiveMode { get; set; }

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

        public bool ProxyBypassOnLocal { get; set; }

        public string ProxyDomain { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public FtpProxyType ProxyType { get; set; }

        public string ProxyUrl { get; set; }

        public string ProxyUserName { get; set; }

        public bool SSL { get; set; }

        public int ScpPort { get; set; }

        public bool SecureTransfers { get; set; }

        public FtpSecurityType SecurityType { get; set; }

        public string SessionName { get; set; }

        public bool ShowFilesInTreeView { get; set; }

        public bool ShowLocalFiles { get; set; }

        public bool TLS { get; set; }

        public int Timeout { get; set; }

        public FtpTransferType TransferType { get; set; }

        public bool UseFtpOverSsh { get; set; }

        public bool UseLargeBuffers { get; set; }

        public bool UseProxy { get; set; }

        public bool UseSshAuthenticationAgent { get; set; }

        public string UserName { get; set; }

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

        public FtpConnection Clone()
        {
            return (FtpConnection)MemberwiseClone();
        }
    }
}
