using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;
using Renci.SshNet;
using Ftp = FluentFTP.FtpClient;

namespace Daldevel.Protocols
{
    /// <summary>
    /// FTP and FTPS client (FluentFTP), directly, through an HTTP, SOCKS or Wingate proxy, or
    /// through an SSH tunnel.
    /// </summary>
    public class FtpClient : FileTransferClient<FtpResult>
    {
        public enum SecurityType
        {
            None,
            Explicit,
            Implicit
        }

        private Ftp ftp;
        private SshClient tunnel;

        public bool IsControlChannelClear { get; set; }

        public bool IsDataChannelSecure { get; set; } = true;

        public bool IsPassive { get; set; } = true;

        public bool IsSslEnabled { get; set; }

        public bool IsTlsEnabled { get; set; } = true;

        public SecurityType Security { get; set; }

        protected override bool IsOpen => ftp != null && ftp.IsConnected;

        protected override void Close()
        {
            ftp?.Disconnect();
            ftp?.Dispose();
            ftp = null;
            tunnel?.Dispose();
            tunnel = null;
        }

        protected override void DeleteFile(string path)
        {
            ftp.DeleteFile(path);
        }

        protected override void DeleteFolder(string path)
        {
            ftp.DeleteDirectory(path);
        }

        protected override void FinishTransfer()
        {
            var reply = ftp.GetReply();
            if (!reply.Success)
            {
                throw new IOException(reply.ErrorMessage);
            }
        }

        protected override TransferResult.ListItem? GetItem(string path)
        {
            if (path.TrimEnd('/').Length == 0 || ftp.DirectoryExists(path))
            {
                return new TransferResult.ListItem { Name = path, IsDirectory = true };
            }

            if (!ftp.FileExists(path))
            {
                return null;
            }

            return new TransferResult.ListItem { Name = path, Size = ftp.GetFileSize(path) };
        }

        protected override TransferResult.ListItem[] ListFolder(string path)
        {
            return ftp.GetListing(path)
                .Select(x => new TransferResult.ListItem
                {
                    Name = x.Name,
                    IsDirectory = x.Type == FtpObjectType.Directory,
                    Size = x.Size < 0 ? 0 : x.Size,
                    LastModified = x.Modified == DateTime.MinValue ? null : x.Modified
                })
                .ToArray();
        }

        protected override void MakeFolder(string path)
        {
            ftp.CreateDirectory(path);
        }

        protected override void Open()
        {
            var host = Host;
            var port = Port == 0 ? 21 : Port;
            if (ProxyType == ProxyType.Ssh)
            {
                tunnel = OpenSshTunnel(out var localPort);
                host = "127.0.0.1";
                port = (int)localPort;
            }

            var credentials = new NetworkCredential(string.IsNullOrEmpty(User) ? "anonymous" : User, AskPassword() ?? string.Empty);
            ftp = CreateClient(host, port, credentials);
            ftp.Config.EncryptionMode = Security == SecurityType.Implicit ? FtpEncryptionMode.Implicit : Security == SecurityType.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None;
            ftp.Config.SslProtocols = (IsTlsEnabled ? SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 : SslProtocols.None) | (IsSslEnabled ? SslProtocols.Default : SslProtocols.None);
            ftp.Config.DataConnectionEncryption = IsDataChannelSecure;
            ftp.Config.DataConnectionType = IsPassive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            ftp.ValidateCertificate += (control, e) => e.Accept = VerifyCertificate(e.Certificate, e.PolicyErrors);
            if (IsCommandReplyLogEnabled || VerboseLevel > 0)
            {
                ftp.LegacyLogger = (level, message) => LogMessage(level == FtpTraceLevel.Error ? LogType.Error : LogType.Debug, message);
            }

            if (IsControlChannelClear)
            {
                LogMessage(LogType.Message, "The command channel stays encrypted.");
            }

            ftp.Connect();
            HomeDir = ftp.GetWorkingDirectory();
        }

        protected override Stream OpenRead(string path, TransferMode mode)
        {
            return ftp.OpenRead(path, mode == TransferMode.Ascii ? FtpDataType.ASCII : FtpDataType.Binary, 0, false);
        }

        protected override Stream OpenWrite(string path, long length, TransferMode mode)
        {
            return ftp.OpenWrite(path, mode == TransferMode.Ascii ? FtpDataType.ASCII : FtpDataType.Binary, false);
        }

        protected override void RenameItem(string path, string newPath)
        {
            ftp.Rename(path, newPath);
        }

        private Ftp CreateClient(string host, int port, NetworkCredential credentials)
        {
            if (ProxyType == ProxyType.None || ProxyType == ProxyType.Ssh || string.IsNullOrEmpty(ProxyHost))
            {
                return new Ftp(host, credentials, port, null, null);
            }

            var profile = new FtpProxyProfile
            {
                ProxyHost = ProxyHost,
                ProxyPort = ProxyPort,
                ProxyCredentials = string.IsNullOrEmpty(ProxyUser) ? null : new NetworkCredential(ProxyUser, AskProxyPassword() ?? string.Empty),
                FtpHost = host,
                FtpPort = port,
                FtpCredentials = credentials
            };

            switch (ProxyType)
            {
                case ProxyType.Socks4:
                    return new FtpClientSocks4Proxy(profile);

                case ProxyType.Socks4A:
                    return new FtpClientSocks4aProxy(profile);

                case ProxyType.Http:
                case ProxyType.HttpTunnel10:
                case ProxyType.HttpTunnel11:
                case ProxyType.TunnelingHttp:
                    return new FtpClientHttp11Proxy(profile);

                case ProxyType.Wingate:
                    return new FtpClientUserAtHostProxy(profile);

                default:
                    return new FtpClientSocks5Proxy(profile);
            }
        }
    }
}
