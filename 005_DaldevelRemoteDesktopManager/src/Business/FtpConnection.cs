using System;
using System.Collections.Generic;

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

        public string Password { get; set; }

        public int Port { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public bool ProxyBypassOnLocal { get; set; }

        public string ProxyDomain { get; set; }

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
    }
}
