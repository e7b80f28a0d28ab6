using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Daldevel.RemoteDesktopManager.Business;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Base of the FTP, SFTP and WebDAV clients. Commands are queued and run one after the other on
    /// the client's own thread once Connect succeeds; each returns an id at once, and its result is
    /// found in CompletedTransfers (by that id) when Completed is raised.
    /// </summary>
    public abstract class FileTransferClient<TResult> where TResult : TransferResult, new()
    {
        #region Private Fields

        private readonly BlockingCollection<Command> commands = new BlockingCollection<Command>();
        private readonly ConcurrentQueue<TResult> completedTransfers = new ConcurrentQueue<TResult>();
        private readonly ConcurrentDictionary<IntPtr, Command> pending = new ConcurrentDictionary<IntPtr, Command>();
        private long lastId;
        private Thread worker;

        #endregion

        #region Events

        public event EventHandler Completed;

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        public event FileExistEventHandler FileExist;

        public event LogEventHandler Log;

        public event NeedPasswordEventHandler NeedKeyPassword;

        public event NeedPasswordEventHandler NeedPassword;

        public event NeedPasswordEventHandler NeedProxyPassword;

        public event TransferProgressEventHandler Progress;

        public event SshServerAuthenticationEventHandler SshServerAuthentication;

        public event SslCertificateVerifyEventHandler SslCertificateVerify;

        #endregion

        #region Properties

        /// <summary>
        /// The results completed since the last read; reading takes them.
        /// </summary>
        public TResult[] CompletedTransfers
        {
            get
            {
                var results = new List<TResult>();
                while (completedTransfers.TryDequeue(out var result))
                {
                    results.Add(result);
                }

                return results.ToArray();
            }
        }

        public CompletionCode DisconnectionReason { get; private set; }

        public string HomeDir { get; protected set; }

        public string Host { get; set; }

        public bool IsCommandReplyLogEnabled { get; set; }

        public SecretString Password { get; set; }

        public int Port { get; set; }

        public string ProxyHost { get; set; }

        public SecretString ProxyPassword { get; set; }

        public int ProxyPort { get; set; }

        public ProxyType ProxyType { get; set; }

        public string ProxyUser { get; set; }

        public string SshKeyData { get; set; }

        public SecretString SshKeyPassword { get; set; }

        public string SshKeyPath { get; set; }

        public int TransferBufferSize { get; set; } = 32768;

        public bool UseAgent { get; set; }

        public string User { get; set; }

        public short VerboseLevel { get; set; }

        protected abstract bool IsOpen { get; }

        #endregion

        #region Public Methods

        public void Abort(IntPtr id)
        {
            if (pending.TryGetValue(id, out var command))
            {
                command.Cancel.Cancel();
            }
        }

        public void AbortAll()
        {
            foreach (var command in pending.Values)
            {
                command.Cancel.Cancel();
            }
        }

        /// <summary>
        /// Starts connecting and returns at once; Connected or Disconnected tells the outcome.
        /// </summary>
        public CompletionCode Connect()
        {
            if (worker != null)
            {
                return CompletionCode.Error;
            }

            worker = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            worker.Start();
            return CompletionCode.Success;
        }

        public IntPtr Delete(string[] paths)
        {
            return Queue(ResultType.Delete, (command, result) =>
            {
                foreach (var path in paths)
                {
                    var isDirectory = path.EndsWith("/") || (GetItem(path)?.IsDirectory ?? false);
                    DeleteItem(path.TrimEnd('/'), isDirectory, command);
                }
            });
        }

        public void Disconnect()
        {
            if (!commands.IsAddingCompleted)
            {
                commands.CompleteAdding();
            }
        }

        /// <summary>
        /// Downloads a remote file or folder into the local folder.
        /// </summary>
        public IntPtr Download(string remotePath, string localDirectory)
        {
            return Queue(ResultType.Download, (command, result) =>
            {
                var item = GetItem(remotePath) ?? throw new FileNotFoundException(remotePath);
                DownloadItem(remotePath.TrimEnd('/'), item, Path.Combine(localDirectory, RemoteName(remotePath)), command);
            });
        }

        /// <summary>
        /// Downloads a remote file into the buffer, as many bytes as it holds.
        /// </summary>
        public IntPtr Download(string remotePath, byte[] buffer)
        {
            return Queue(ResultType.Download, (command, result) =>
            {
                using (var source = OpenRead(remotePath, TransferMode.Binary))
                using (var target = new MemoryStream(buffer))
                {
                    Copy(source, target, buffer.Length, command);
                }

                FinishTransfer();
            });
        }

        public IntPtr List(string path)
        {
            return Queue(ResultType.List, (command, result) => result.List = ListFolder(path));
        }

        /// <summary>
        /// Moves each item (folders end with a slash) into the destination folder.
        /// </summary>
        public IntPtr Move(string[] paths, string destinationDirectory)
        {
            return Queue(ResultType.Move, (command, result) =>
            {
                foreach (var path in paths)
                {
                    RenameItem(path.TrimEnd('/'), CombineRemote(destinationDirectory, RemoteName(path)));
                }
            });
        }

        public IntPtr NewDir(string path)
        {
            return Queue(ResultType.NewDir, (command, result) => MakeFolder(path.TrimEnd('/')));
        }

        public void PauseTransfer(IntPtr id)
        {
            if (pending.TryGetValue(id, out var command))
            {
                command.Running.Reset();
            }
        }

        public IntPtr Rename(string path, string newName)
        {
            // It completes as a Stat of the renamed item, so that the views relist its folder.
            return Queue(ResultType.Stat, (command, result) =>
            {
                var trimmed = path.TrimEnd('/');
                var index = trimmed.LastIndexOf('/');
                var renamed = (index < 0 ? string.Empty : trimmed.Substring(0, index + 1)) + newName;
                RenameItem(trimmed, renamed);
                result.Details = new[] { new TransferResult.ListItem { Name = renamed, IsDirectory = trimmed != path } };
            });
        }

        public void UnpauseTransfer(IntPtr id)
        {
            if (pending.TryGetValue(id, out var command))
            {
                command.Running.Set();
            }
        }

        /// <summary>
        /// Uploads a local file, or a local folder when the path ends with a slash, into the remote
        /// folder.
        /// </summary>
        public IntPtr Upload(string localPath, string remoteDirectory, TransferMode mode = TransferMode.Binary)
        {
            return Queue(ResultType.Upload, (command, result) =>
            {
                var trimmed = localPath.TrimEnd('/', Path.DirectorySeparatorChar);
                UploadItem(trimmed, localPath != trimmed || Directory.Exists(trimmed), CombineRemote(remoteDirectory, Path.GetFileName(trimmed)), mode, command);
            });
        }

        /// <summary>
        /// Writes the bytes as the remote file.
        /// </summary>
        public IntPtr Upload(byte[] data, string remotePath)
        {
            return Queue(ResultType.Upload, (command, result) =>
            {
                using (var source = new MemoryStream(data))
                using (var target = OpenWrite(remotePath, data.Length, TransferMode.Binary))
                {
                    Copy(source, target, data.Length, command);
                }

                FinishTransfer();
            });
        }

        #endregion

        #region Protected Methods

        protected static string CombineRemote(string directory, string name)
        {
            return (directory ?? string.Empty).TrimEnd('/') + "/" + name;
        }

        protected abstract void Close();

        protected abstract void DeleteFile(string path);

        protected abstract void DeleteFolder(string path);

        /// <summary>
        /// Called once a stream from OpenRead or OpenWrite is closed.
        /// </summary>
        protected virtual void FinishTransfer()
        {
        }

        /// <summary>
        /// The file or folder at the path, or null when there is none.
        /// </summary>
        protected abstract TransferResult.ListItem? GetItem(string path);

        protected abstract TransferResult.ListItem[] ListFolder(string path);

        protected void LogMessage(LogType type, string message)
        {
            if (type != LogType.Debug || VerboseLevel > 0 || IsCommandReplyLogEnabled)
            {
                Log?.Invoke(this, type, message);
            }
        }

        protected abstract void MakeFolder(string path);

        /// <summary>
        /// Connects and signs in; sets HomeDir.
        /// </summary>
        protected abstract void Open();

        protected abstract Stream OpenRead(string path, TransferMode mode);

        protected abstract Stream OpenWrite(string path, long length, TransferMode mode);

        protected abstract void RenameItem(string path, string newPath);

        /// <summary>
        /// Asks the user (through the password events) for a secret that was not given.
        /// </summary>
        protected string Ask(SecretString value, NeedPasswordEventHandler prompt)
        {
            return (value ?? prompt?.Invoke(this))?.Reveal();
        }

        protected string AskPassword() => Ask(Password, NeedPassword);

        protected string AskProxyPassword() => Ask(ProxyPassword, NeedProxyPassword);

        /// <summary>
        /// Connection settings for an SSH server: the private key (file or data) when one is set,
        /// then the password, asked for when missing, also for keyboard-interactive logins. The
        /// proxy settings apply when withProxy is set.
        /// </summary>
        protected ConnectionInfo CreateSshConnectionInfo(string host, int port, string user, Func<string> password, bool withProxy)
        {
            var methods = new List<AuthenticationMethod>();
            if (UseAgent)
            {
                LogMessage(LogType.Message, "The SSH agent is not used; signing in with the key or password.");
            }

            if (!string.IsNullOrEmpty(SshKeyPath) || !string.IsNullOrEmpty(SshKeyData))
            {
                methods.Add(new PrivateKeyAuthenticationMethod(user, LoadPrivateKey()));
            }

            var passwordMethod = new PasswordAuthenticationMethod(user, password() ?? string.Empty);
            methods.Add(passwordMethod);
            var interactive = new KeyboardInteractiveAuthenticationMethod(user);
            interactive.AuthenticationPrompt += (sender, e) =>
            {
                foreach (var prompt in e.Prompts)
                {
                    prompt.Response = password() ?? string.Empty;
                }
            };
            methods.Add(interactive);

            var proxyTypes = withProxy ? SshProxies.ToProxyTypes(ProxyType) : ProxyTypes.None;
            if (proxyTypes == ProxyTypes.None)
            {
                return new ConnectionInfo(host, port, user, methods.ToArray());
            }

            return new ConnectionInfo(host, port, user, proxyTypes, ProxyHost, ProxyPort, ProxyUser, AskProxyPassword(), methods.ToArray());
        }

        /// <summary>
        /// Signs in to the SSH server of the proxy settings and forwards a local port to Host:Port.
        /// </summary>
        protected SshClient OpenSshTunnel(out uint localPort)
        {
            var port = ProxyPort == 0 ? 22 : ProxyPort;
            var password = AskProxyPassword();
            var ssh = new SshClient(CreateSshConnectionInfo(ProxyHost, port, ProxyUser, () => password, false));
            ssh.HostKeyReceived += (sender, e) => VerifyHostKey(ProxyHost, port, e);
            ssh.Connect();
            var forward = new ForwardedPortLocal("127.0.0.1", 0, Host, (uint)Port);
            ssh.AddForwardedPort(forward);
            forward.Start();
            localPort = forward.BoundPort;
            LogMessage(LogType.Debug, "Tunnel through " + ProxyHost + " on local port " + localPort);
            return ssh;
        }

        /// <summary>
        /// Checks a server's host key against the remembered ones; an unknown or changed key is put
        /// to the user, and remembered when the user says so.
        /// </summary>
        protected void VerifyHostKey(string host, int port, HostKeyEventArgs e)
        {
            var key = "ssh " + host + ":" + port;
            var known = KnownHosts.Read(key);
            if (known == e.FingerPrintSHA256)
            {
                e.CanTrust = true;
                return;
            }

            var code = known == null ? SshServerAuthenticationCode.UnknownHost : SshServerAuthenticationCode.HostKeyChanged;
            var response = SshServerAuthentication?.Invoke(this, code, e.FingerPrintSHA256) ?? SshServerAuthenticationResponse.Cancel;
            switch (response)
            {
                case SshServerAuthenticationResponse.Persistent:
                case SshServerAuthenticationResponse.AcceptAlways:
                case SshServerAuthenticationResponse.ContinueAndSave:
                    KnownHosts.Write(key, e.FingerPrintSHA256);
                    e.CanTrust = true;
                    break;

                case SshServerAuthenticationResponse.Cancel:
                case SshServerAuthenticationResponse.Decline:
                    e.CanTrust = false;
                    break;

                default:
                    e.CanTrust = true;
                    break;
            }
        }

        /// <summary>
        /// Accepts a valid TLS certificate; an invalid one is accepted when the user remembered it
        /// before or accepts it now.
        /// </summary>
        protected bool VerifyCertificate(X509Certificate certificate, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }

            if (certificate == null)
            {
                return false;
            }

            var key = "tls " + Host + ":" + Port;
            var thumbprint = certificate.GetCertHashString();
            if (KnownHosts.Read(key) == thumbprint)
            {
                return true;
            }

            var code = errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch) ? SslCertificateVerifyCode.NameMismatch : SslCertificateVerifyCode.ChainError;
            var response = SslCertificateVerify?.Invoke(this, code, certificate) ?? SslCertificateVerifyResponse.Cancel;
            if (response == SslCertificateVerifyResponse.Persistent || response == SslCertificateVerifyResponse.ContinueAndSave)
            {
                KnownHosts.Write(key, thumbprint);
            }

            return response != SslCertificateVerifyResponse.Cancel;
        }

        #endregion

        #region Private Methods

        private static string RemoteName(string path)
        {
            var trimmed = path.TrimEnd('/');
            return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
        }

        private void Copy(Stream source, Stream target, long size, Command command)
        {
            var buffer = new byte[Math.Max(TransferBufferSize, 1024)];
            ulong done = 0;
            int read;
            while ((size < 0 || (long)done < size) && (read = source.Read(buffer, 0, size < 0 ? buffer.Length : (int)Math.Min(buffer.Length, size - (long)done))) > 0)
            {
                command.Running.Wait(command.Cancel.Token);
                command.Cancel.Token.ThrowIfCancellationRequested();
                target.Write(buffer, 0, read);
                done += (ulong)read;
                Progress?.Invoke(this, command.Id, done, size < 0 ? done : (ulong)size);
            }
        }

        private void DeleteItem(string path, bool isDirectory, Command command)
        {
            command.Cancel.Token.ThrowIfCancellationRequested();
            if (!isDirectory)
            {
                DeleteFile(path);
                return;
            }

            foreach (var item in ListFolder(path).Where(x => x.Name != "." && x.Name != ".."))
            {
                DeleteItem(CombineRemote(path, item.Name), item.IsDirectory, command);
            }

            DeleteFolder(path);
        }

        private void DownloadItem(string remotePath, TransferResult.ListItem item, string localPath, Command command)
        {
            command.Cancel.Token.ThrowIfCancellationRequested();
            if (item.IsDirectory)
            {
                Directory.CreateDirectory(localPath);
                foreach (var child in ListFolder(remotePath).Where(x => x.Name != "." && x.Name != ".."))
                {
                    DownloadItem(CombineRemote(remotePath, child.Name), child, Path.Combine(localPath, child.Name), command);
                }

                return;
            }

            if (File.Exists(localPath) && !Overwrite(localPath, command))
            {
                return;
            }

            LogMessage(LogType.Debug, "Download " + remotePath + " -> " + localPath);
            using (var source = OpenRead(remotePath, TransferMode.Binary))
            using (var target = new FileStream(localPath, FileMode.Create))
            {
                Copy(source, target, item.Size > 0 ? item.Size : -1, command);
            }

            FinishTransfer();
        }

        private IPrivateKeySource LoadPrivateKey()
        {
            var passphrase = SshKeyPassword?.Reveal();
            var data = !string.IsNullOrEmpty(SshKeyData) ? SshKeyData : File.ReadAllText(SshKeyPath);
            try
            {
                return new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(data)), passphrase);
            }
            catch (SshPassPhraseNullOrEmptyException)
            {
                passphrase = NeedKeyPassword?.Invoke(this)?.Reveal();
                return new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(data)), passphrase);
            }
        }

        /// <summary>
        /// Asks whether an existing file is replaced (a given "all" answer holds for the rest of
        /// the command); Cancel aborts the command.
        /// </summary>
        private bool Overwrite(string path, Command command)
        {
            var answer = command.AllAnswer ?? FileExist?.Invoke(this, path) ?? FileExistsResponse.Overwrite;
            if (answer == FileExistsResponse.OverwriteAll || answer == FileExistsResponse.SkipAll)
            {
                command.AllAnswer = answer;
            }

            if (answer == FileExistsResponse.Cancel)
            {
                throw new OperationCanceledException();
            }

            return answer == FileExistsResponse.Overwrite || answer == FileExistsResponse.OverwriteAll;
        }

        private IntPtr Queue(ResultType type, Action<Command, TResult> action)
        {
            if (commands.IsAddingCompleted)
            {
                return IntPtr.Zero;
            }

            var command = new Command((IntPtr)Interlocked.Increment(ref lastId), type, action);
            pending[command.Id] = command;
            commands.Add(command);
            return command.Id;
        }

        private void Run()
        {
            try
            {
                LogMessage(LogType.Debug, "Connecting to " + Host + ":" + Port);
                Open();
            }
            catch (Exception e)
            {
                LogMessage(LogType.Error, e.Message);
                DisconnectionReason = CompletionCode.ConnectionFailed;
                CloseQuietly();
                Disconnected?.Invoke(this, EventArgs.Empty);
                return;
            }

            Connected?.Invoke(this, EventArgs.Empty);
            DisconnectionReason = CompletionCode.Success;
            foreach (var command in commands.GetConsumingEnumerable())
            {
                var result = new TResult { Id = command.Id, CommandType = command.Type, Result = CompletionCode.Success };
                try
                {
                    command.Cancel.Token.ThrowIfCancellationRequested();
                    command.Action(command, result);
                }
                catch (OperationCanceledException)
                {
                    result.Result = CompletionCode.Aborted;
                }
                catch (Exception e)
                {
                    LogMessage(LogType.Error, e.Message);
                    result.Result = CompletionCode.Error;
                }

                pending.TryRemove(command.Id, out _);
                completedTransfers.Enqueue(result);
                Completed?.Invoke(this, EventArgs.Empty);
                if (!IsOpen)
                {
                    DisconnectionReason = CompletionCode.ConnectionFailed;
                    break;
                }
            }

            CloseQuietly();
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private void CloseQuietly()
        {
            try
            {
                Close();
            }
            catch (Exception e)
            {
                LogMessage(LogType.Debug, e.Message);
            }
        }

        private void UploadItem(string localPath, bool isDirectory, string remotePath, TransferMode mode, Command command)
        {
            command.Cancel.Token.ThrowIfCancellationRequested();
            if (isDirectory)
            {
                if (GetItem(remotePath) == null)
                {
                    MakeFolder(remotePath);
                }

                foreach (var entry in new DirectoryInfo(localPath).EnumerateFileSystemInfos())
                {
                    UploadItem(entry.FullName, entry is DirectoryInfo, CombineRemote(remotePath, entry.Name), mode, command);
                }

                return;
            }

            if (GetItem(remotePath) != null && !Overwrite(remotePath, command))
            {
                return;
            }

            LogMessage(LogType.Debug, "Upload " + localPath + " -> " + remotePath);
            using (var source = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var target = OpenWrite(remotePath, source.Length, mode))
            {
                Copy(source, target, source.Length, command);
            }

            FinishTransfer();
        }

        #endregion

        #region Nested Types

        private class Command
        {
            public Command(IntPtr id, ResultType type, Action<Command, TResult> action)
            {
                Id = id;
                Type = type;
                Action = action;
            }

            public Action<Command, TResult> Action { get; }

            public FileExistsResponse? AllAnswer { get; set; }

            public CancellationTokenSource Cancel { get; } = new CancellationTokenSource();

            public IntPtr Id { get; }

            public ManualResetEventSlim Running { get; } = new ManualResetEventSlim(true);

            public ResultType Type { get; }
        }

        #endregion
    }
}
