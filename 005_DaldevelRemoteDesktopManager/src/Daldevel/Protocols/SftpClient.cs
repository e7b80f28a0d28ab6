using System;
using System.IO;
using System.Linq;
using Sftp = Renci.SshNet.SftpClient;

namespace Daldevel.Protocols
{
    /// <summary>
    /// SFTP client (SSH.NET), directly or through an HTTP or SOCKS proxy.
    /// </summary>
    public class SftpClient : FileTransferClient<SftpResult>
    {
        private Sftp sftp;

        protected override bool IsOpen => sftp != null && sftp.IsConnected;

        protected override void Close()
        {
            sftp?.Dispose();
            sftp = null;
        }

        protected override void DeleteFile(string path)
        {
            sftp.DeleteFile(path);
        }

        protected override void DeleteFolder(string path)
        {
            sftp.DeleteDirectory(path);
        }

        protected override TransferResult.ListItem? GetItem(string path)
        {
            if (!sftp.Exists(path))
            {
                return null;
            }

            var attributes = sftp.GetAttributes(path);
            return new TransferResult.ListItem { Name = path, IsDirectory = attributes.IsDirectory, Size = attributes.Size, LastModified = attributes.LastWriteTime };
        }

        protected override TransferResult.ListItem[] ListFolder(string path)
        {
            return sftp.ListDirectory(path)
                .Select(x => new TransferResult.ListItem
                {
                    Name = x.Name,
                    IsDirectory = x.IsDirectory,
                    Size = x.Length,
                    LastModified = x.LastWriteTime
                })
                .ToArray();
        }

        protected override void MakeFolder(string path)
        {
            sftp.CreateDirectory(path);
        }

        protected override void Open()
        {
            var port = Port == 0 ? 22 : Port;
            var password = AskPassword();
            sftp = new Sftp(CreateSshConnectionInfo(Host, port, User, () => password, true));
            sftp.HostKeyReceived += (sender, e) => VerifyHostKey(Host, port, e);
            sftp.Connect();
            HomeDir = sftp.WorkingDirectory;
        }

        protected override Stream OpenRead(string path, TransferMode mode)
        {
            return sftp.OpenRead(path);
        }

        protected override Stream OpenWrite(string path, long length, TransferMode mode)
        {
            return sftp.Open(path, FileMode.Create, FileAccess.Write);
        }

        protected override void RenameItem(string path, string newPath)
        {
            sftp.RenameFile(path, newPath);
        }
    }
}
