/*
 * Stores the connection list as one XML file on an FTP server, reached directly, through an HTTP
 * or SOCKS proxy, or tunnelled over SSH. Initialize builds the FtpClient from FtpConnection and
 * waits until the client reports Connected or Disconnected. After that, reads list the remote
 * directory to learn the file size, download that many bytes and parse them. Writes re-read the
 * file, edit the list in memory and upload the whole XML again. Each client call returns a handle
 * that WaitUntilActionCompleted registers in currentActions and polls until OnCompleted stores the
 * matching transfer result.
 */
using Core.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using Core;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using DialogResult = System.Windows.Forms.DialogResult;
using IImage = Core.Graphics.IImage;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    [Serializable]
    public class FtpConnectionDataSource : BaseXmlConnectionDataSource
    {
        /// <summary>
        /// Created anew by each Connect call and signalled by a temporary handler on Connected or
        /// Disconnected. The prompt callbacks skip prompting while it is still null.
        /// </summary>
        private InterruptibleResetEvent resetEvent;
        /// <summary>
        /// Built by InitializeClient only when FtpConnection is set. Once it is non-null,
        /// Initialize skips connecting again.
        /// </summary>
        private FtpClient client;
        /// <summary>
        /// Last list read by GetConnections. SaveConnection and DeleteConnection overwrite it
        /// before editing a copy.
        /// </summary>
        private Connection[] connections;
        /// <summary>
        /// Set only by OnConnected and OnDisconnected. Connect reads it after its wait to choose
        /// between a timeout and the client's own result, and GetFileDirectory changes path format
        /// on it.
        /// </summary>
        private bool isConnected;

        /// <summary>
        /// Pairs a client action handle with the transfer result that OnCompleted assigns; Result
        /// stays null until that happens.
        /// </summary>
        private class FTPAction
        {
            public FTPAction(IntPtr action)
            {
                Id = action;
            }

            public IntPtr Id { get; private set; }
            public FtpResult Result { get; set; }
        }

        /// <summary>
        /// Actions currently awaited by WaitUntilActionCompleted; adds and removes take
        /// currentActionsLock.
        /// </summary>
        private readonly List<FTPAction> currentActions = new List<FTPAction>();
        private readonly object currentActionsLock = new object();

        #region Properties

        public FtpConnectionDataSource()
        {
            // Defaults to port 21, the standard FTP control port.
            FtpConnection = new FtpConnection
            {
                Port = 21,
            };
        }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.File;

        public override IImage DashboardImageLarge => ImageResources.DashboardFtpLarge;

        public override DataSourceType DataSourceType => DataSourceType.FTP;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.ReadWrite;

        public string Filename { get; set; }

        public FtpConnection FtpConnection { get; set; }

        /// <summary>
        /// Builds the remote directory part of Filename with forward slashes. Before connecting it
        /// returns the bare trimmed path. Once connected, an empty path yields the server home
        /// directory, and any other path gets a leading slash (unless it starts with a dot) and a
        /// trailing slash. Example: Filename "data\\rdm.xml" gives "data", then "/data/" when
        /// connected.
        /// </summary>
        private string GetFileDirectory
        {
            get
            {
                var directoryPath = StringUtils.NullToEmpty(Path.GetDirectoryName(Filename)).Trim('/', '\\').Replace('\\', '/');
                if (!this.isConnected)
                {
                    return directoryPath;
                }
                if (string.IsNullOrWhiteSpace(directoryPath))
                {
                    return this.client.HomeDir;
                }
                return StringUtils.EnsureTraillingSlash(StringUtils.EnsureLeadingString(directoryPath, directoryPath[0] == '.' ? string.Empty : "/")).Replace("\\", "/");
            }
        }

        public override IImage ImageLarge => ImageResources.DataSourceFtpLarge;

        public override IImage ImageSmall => ImageResources.DataSourceFtpSmall;

        public override bool IsDeprecated => true;

        public bool LogEnabled { get; set; }

        public string LogPath { get; set; }

        public override bool SupportMasterKey => true;

        public override string SvgName
        {
            get { return SvgNames.Ftp; }
        }

        public override string TypeName => BusinessResources.DataSourceType_FTP;

        public int Verbose { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Copies this instance's FTP settings onto the given data source, giving it a clone of
        /// FtpConnection. A data source of another type gets only what base.Assign copies.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var ftpDataSource = dataSource as FtpConnectionDataSource;
            if (ftpDataSource == null)
            {
                return;
            }

            ftpDataSource.Filename = Filename;
            ftpDataSource.LogEnabled = LogEnabled;
            ftpDataSource.LogPath = LogPath;
            ftpDataSource.Verbose = Verbose;
            ftpDataSource.FtpConnection = FtpConnection.Clone();

        }

        /// <summary>
        /// Reads the current file, drops every entry whose ID matches, then uploads the whole list
        /// again. Returns false if the list cannot be read or serialized, or the upload does not
        /// report Ok.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            // Re-reads the remote file so the delete applies to the server's current content
            // rather than the cached array.
            connections = GetConnections();
            if (connections == null)
            {
                return false;
            }

            var indexToRemove = new List<int>();

            var connectionsList = connections.ToList();

            foreach (var conn in connectionsList)
            {
                var index = -1;

                if (connection.ID == conn.ID)
                {
                    index = connectionsList.IndexOf(conn);
                }
                if (index != -1)
                {
                    indexToRemove.Add(index);
                }
            }

            foreach (var i in indexToRemove)
            {
                connectionsList.RemoveAt(i);
            }

            var strXml = WriteXml(connectionsList.ToArray());

            if (string.IsNullOrEmpty(strXml))
            {
                return false;
            }

            // When connected, GetFileDirectory already ends with a slash, so the file name is
            // appended directly.
            var path = GetFileDirectory + Path.GetFileName(Filename);
            var action = client.Upload(Encoding.UTF8.GetBytes(strXml), path);
            // WaitUntilActionCompleted gives null for a zero handle, and an action whose Result is
            // null if no completion arrived within its 10 second wait.
            var result = WaitUntilActionCompleted(action);

            return result?.Result != null && result.Result.Result == CompletionCode.Ok;
        }

        /// <summary>
        /// Returns null when there is no connection or the listing or download fails. Returns an
        /// empty array when the file yields nothing.
        /// </summary>
        public override Connection[] GetConnections()
        {
            // Without a live connection this returns null, which SaveConnection and
            // DeleteConnection turn into false.
            if (client == null || !isConnected) { return null; }
            var listAction = client.List(GetFileDirectory);
            var listResult = WaitUntilActionCompleted(listAction);
            if (listResult?.Result?.List == null) { return null; }

            // The directory listing supplies the file size, so the download buffer can be sized to
            // match.
            var entry = listResult.Result.List.FirstOrDefault(x => x.Name == Path.GetFileName(Filename));

            // A zero-length file counts as an empty list, and no download is made.
            if (entry.Size == 0)
            {
                return new Connection[0];
            }

            var data = new byte[entry.Size];
            var path = GetFileDirectory + Path.GetFileName(Filename);
            var downloadAction = client.Download(path, data);
            var downloadResult = WaitUntilActionCompleted(downloadAction);
            // Any completion code other than Ok discards the buffer and returns null.
            if (downloadResult?.Result == null || downloadResult.Result.Result != CompletionCode.Ok) { return null; }

            // A received buffer of all zeros is treated as an empty list rather than parsed as XML.
            if (data.Any() && !data.All(x => x == 0)) // check if the array is empty
            {
                // The parsed list is cached in connections as well as returned.
                connections = ReadXml(Encoding.UTF8.GetString(data));

                return connections;
            }
            return new Connection[0];
        }

        /// <summary>
        /// Connects only on the first call: once client exists, later calls return true without
        /// checking isConnected. With a null FtpConnection no client is built, the connect attempt
        /// throws inside Connect, and the method returns false.
        /// </summary>
        public override bool Initialize()
        {
            LoadLibrary();

            if (client == null)
            {
                InitializeClient();
                if (Connect() != CompletionCode.Ok) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Re-reads the remote list, replaces or adds the given connection through
        /// ManageConnections, and uploads the full XML. A null connection re-uploads the list
        /// unchanged. Read, serialize or upload failures all return false, never null.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            connections = GetConnections();
            if (connections == null)
            {
                return false;
            }

            var connectionsList = connections.ToList();

            if (connection != null)
            {
                ManageConnections(connectionsList, connection);
            }

            var strXml = WriteXml(connectionsList.ToArray());

            if (string.IsNullOrEmpty(strXml))
            {
                return false;
            }

            var path = GetFileDirectory + Path.GetFileName(Filename);
            var action = client.Upload(Encoding.UTF8.GetBytes(strXml), path);
            var result = WaitUntilActionCompleted(action);

            return result?.Result != null && result.Result.Result == CompletionCode.Ok;
        }

        /// <summary>
        /// Starts the client connection and blocks for up to 60 seconds (60000 ms), under a
        /// progress indicator, until Connected or Disconnected fires. The temporary handler is
        /// detached afterwards so later events do not signal this event object. If isConnected is
        /// still false after the wait, the result is ClientTimeout; otherwise it is the code from
        /// client.Connect. Any exception yields ExceptionOccurred.
        /// </summary>
        private CompletionCode Connect()
        {
            try
            {
                if (this.isConnected) { return CompletionCode.Ok; }
                resetEvent = new InterruptibleResetEvent();

                var action = new EventHandler((sender, e) =>
                {
                    resetEvent.Set();
                });

                client.Connected += action;
                client.Disconnected += action;

                var connectResult = client.Connect();

                // The progress message uses the name of ConnectionManager.DataSource, not a
                // property of this instance.
                using (new WaitProgressHandler(string.Format(MsgResources.ConnectingToX, ConnectionManager.DataSource.Name)))
                {
                    resetEvent.WaitOne(60000);
                }

                client.Connected -= action;
                client.Disconnected -= action;

                if (!this.isConnected)
                {
                    return CompletionCode.ClientTimeout;
                }

                return connectResult;
            }
            catch
            {
                return CompletionCode.ExceptionOccurred;
            }
        }

        private void LoadLibrary()
        {
        }

        /// <summary>
        /// Copies FtpConnection into a new FtpClient and subscribes every handler; this must run
        /// before Connect. When UseFtpOverSsh is set, the SSH tunnel settings are used and the
        /// proxy settings are ignored.
        /// </summary>
        private void InitializeClient()
        {
            if (this.FtpConnection == null) { return; }

            client = new FtpClient();
            client.Completed += OnCompleted;
            client.Connected += OnConnected;
            client.Disconnected += OnDisconnected;
            client.SshServerAuthentication += OnSshServerAuthentication;
            client.NeedKeyPassword += OnNeedKeyPassword;
            client.NeedProxyPassword += OnNeedProxyPassword;
            client.NeedPassword += OnNeedPassword;

            // Command/reply logging and the Log handler are wired only when LogEnabled is set.
            // VerboseLevel is set again below from FtpConnection.VerboseLevel, and that later
            // value is the one that stays.
            if (LogEnabled)
            {
                client.IsCommandReplyLogEnabled = LogEnabled;
                client.VerboseLevel = (short)Verbose;
                client.Log += OnLog;
            }

            client.Host = this.FtpConnection.Host;
            client.Port = this.FtpConnection.Port;
            client.User = this.FtpConnection.UserName;
            // An empty or whitespace password leaves client.Password unset.
            if (!string.IsNullOrWhiteSpace(this.FtpConnection.Password))
            {
                client.Password = SecretStringUtils.FromString(this.FtpConnection.Password);
            }
            client.VerboseLevel = (short)this.FtpConnection.VerboseLevel;

            if (this.FtpConnection.UseFtpOverSsh)
            {
                client.ProxyHost = this.FtpConnection.FtpSshHost;
                client.ProxyUser = this.FtpConnection.FtpSshUserName;
                var secretString = SecretStringUtils.FromString(this.FtpConnection.FtpSshPassword);
                client.ProxyPassword = secretString;
                // An SSH port of 0 falls back to 22, the standard SSH port.
                client.ProxyPort = this.FtpConnection.FtpSshPort == 0 ? 22 : this.FtpConnection.FtpSshPort;
                client.ProxyType = ProxyType.Ssh;
                SetPrivateKey();
            }
            else
            {
                if (this.FtpConnection.UseProxy)
                {
                    client.ProxyHost = this.FtpConnection.ProxyUrl;
                    client.ProxyPort = this.FtpConnection.ProxyPort;
                    client.ProxyUser = this.FtpConnection.ProxyUserName;
                    if (!string.IsNullOrWhiteSpace(this.FtpConnection.ProxyPassword))
                    {
                        client.ProxyPassword = SecretStringUtils.FromString(this.FtpConnection.ProxyPassword);
                    }

                    // All four proxy types fall back to port 80 when ProxyPort is 0. Any other
                    // ProxyType value leaves the client's ProxyType unchanged.
                    switch (this.FtpConnection.ProxyType)
                    {
                        case FtpProxyType.Http10:
                            client.ProxyType = ProxyType.HttpTunnel10;
                            client.ProxyPort = this.FtpConnection.ProxyPort == 0 ? 80 : this.FtpConnection.ProxyPort;
                            break;
                        case FtpProxyType.Http11:
                            client.ProxyType = ProxyType.HttpTunnel11;
                            client.ProxyPort = this.FtpConnection.ProxyPort == 0 ? 80 : this.FtpConnection.ProxyPort;
                            break;
                        case FtpProxyType.Socks4:
                            client.ProxyType = ProxyType.Socks4;
                            client.ProxyPort = this.FtpConnection.ProxyPort == 0 ? 80 : this.FtpConnection.ProxyPort;
                            break;
                        case FtpProxyType.Socks5:
                            client.ProxyType = ProxyType.Socks5;
                            client.ProxyPort = this.FtpConnection.ProxyPort == 0 ? 80 : this.FtpConnection.ProxyPort;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each completed transfer's result onto every waiting FTPAction with the same
        /// handle, which ends that action's polling loop. Results for handles nobody is waiting on
        /// are dropped. Non-Ok codes are logged silently.
        /// </summary>
        private void OnCompleted(object sender, EventArgs e)
        {
            foreach (var result in client.CompletedTransfers)
            {
                var matchingActions = currentActions.Where(x => x.Id == result.Id);
                matchingActions.ForEach(x => x.Result = result);

                if (result.Result != CompletionCode.Ok)
                {
                    LogManager.LogSilentError("FTP Error - " + result.Result, true);
                }
            }
        }

        /// <summary>
        /// Asks for the key passphrase inside resetEvent.Interrupt. Returns null if Connect has not
        /// yet created resetEvent or the dialog is cancelled.
        /// </summary>
        private SecretString OnNeedKeyPassword(object sender)
        {
            SecretString password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var obj = UIService.ShowPrivateKeyPassphrase();
                    if (!obj.Canceled)
                    {
                        password = SecretStringUtils.FromString(obj.Passphrase);
                    }
                });
            }

            return password;
        }

        /// <summary>
        /// Returns null if nothing was entered, or if Connect has not yet created resetEvent.
        /// </summary>
        private SecretString OnNeedPassword(object sender)
        {
            SecretString password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var pwd = UIService.ShowLoginPassword();
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        password = SecretStringUtils.FromString(pwd);
                    }
                });
            }

            return password;
        }

        /// <summary>
        /// Same as OnNeedPassword, but the dialog carries the proxy password title and the answer
        /// goes to the proxy.
        /// </summary>
        private SecretString OnNeedProxyPassword(object sender)
        {
            SecretString password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var pwd = UIService.ShowLoginPassword(UIResources.FrmProxyPassword_WizardTitle);
                    if (!string.IsNullOrEmpty(pwd))
                    {
                        password = SecretStringUtils.FromString(pwd);
                    }
                });
            }

            return password;
        }

        /// <summary>
        /// Unlike OnNeedKeyPassword, this returns the passphrase as a plain string and does not
        /// check Canceled. It is called from SetPrivateKey during InitializeClient, and it returns
        /// null while Connect has not yet created resetEvent.
        /// </summary>
        private string PromptPrivateKeyPassphrase()
        {
            string password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var obj = UIService.ShowPrivateKeyPassphrase();
                    password = obj.Passphrase;
                });
            }

            return password;
        }

        /// <summary>
        /// Writes nothing unless logging is enabled and LogPath is set. Each line is prefixed with
        /// the local date and time in brackets.
        /// </summary>
        private void OnLog(object sender, LogType type, string message)
        {
            if (!LogEnabled) { return; }
            if (string.IsNullOrEmpty(LogPath)) { return; }
            var toLog = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "] " + message;
            LogManager.LogToFile(LogPath, toLog);
        }

        private void OnConnected(object sender, EventArgs e)
        {
            isConnected = true;
        }

        private void OnDisconnected(object sender, EventArgs eventArgs)
        {
            isConnected = false;
        }

        /// <summary>
        /// Yes accepts the host key for this connection, and No accepts and remembers it. Any other
        /// dialog result cancels the connection.
        /// </summary>
        private SshServerAuthenticationResponse OnSshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            var message = UIResources.lblItIsPossibleThatTheHostKeyHasBeenChanged + " " + UIResources.lblTheFingerprintSentByTheRemoteHostIs + " " + fingerprint;
            var response = SshServerAuthenticationResponse.Cancel;

            // The dialog's answer is captured by the closure and read after Invoke returns.
            ThreadManager.Invoke(() =>
            {
                var result = UIManager.ShowYesNoCancelMessage(null, message, UIResources.butResume, UIResources.butResumeAndRememberServer, UIResources.butCancel);

                if (result == DialogResult.Yes)
                {
                    response = SshServerAuthenticationResponse.AcceptOnce;
                }
                else if (result == DialogResult.No)
                {
                    response = SshServerAuthenticationResponse.AcceptAlways;
                }
                else
                {
                    response = SshServerAuthenticationResponse.Cancel;
                }

            }, false);

            return response;
        }

        /// <summary>
        /// Makes the given connection the last entry. It first removes the first entry equal to it.
        /// If the connection is a vault, it also removes an existing vault entry (the last one
        /// found). It then removes the last remaining entry with the same ID and appends the
        /// connection. Example: saving vault V2 into [A, V1, B] finds V1 at index 1, removes it,
        /// and gives [A, B, V2].
        /// </summary>
        private void ManageConnections(List<Connection> connectionsList, Connection connection)
        {
            var curVaultIdx = -1;
            var idxRemove = -1;

            connectionsList.Remove(connection);

            if (connection.ConnectionType == ConnectionType.Vault)
            {
                foreach (var sourceConnection in connectionsList)
                {
                    if (sourceConnection.ConnectionType == ConnectionType.Vault)
                    {
                        curVaultIdx = connectionsList.IndexOf(sourceConnection);
                    }
                }
            }
            if (curVaultIdx != -1)
            {
                connectionsList.RemoveAt(curVaultIdx);
            }
            foreach (var sourceConnection in connectionsList)
            {
                if (sourceConnection.ID == connection.ID)
                {
                    idxRemove = connectionsList.IndexOf(sourceConnection);
                }
            }
            if (idxRemove != -1)
            {
                connectionsList.RemoveAt(idxRemove);
            }

            connectionsList.Add(connection);
        }

        /// <summary>
        /// Configures SSH key authentication for the tunnel. Key data held inline is written to a
        /// new GUID-named file in the temp directory, because the client takes a key path; a
        /// file-type key uses its own path. When PrivateKeyPromptForPassPhrase is set, the stored
        /// passphrase is replaced by the prompt's answer.
        /// </summary>
        private void SetPrivateKey()
        {
            var privateKey = this.FtpConnection.ToPrivateKey();

            if (privateKey == null || privateKey.PrivateKeyType == PrivateKeyType.None)
            {
                return;
            }

            var passPhrase = privateKey.PrivateKeyPassPhrase;
            var fileName = privateKey.PrivateKeyFileName;

            if (this.FtpConnection.PrivateKeyPromptForPassPhrase)
            {
                passPhrase = PromptPrivateKeyPassphrase();
            }

            if (privateKey.PrivateKeyType == PrivateKeyType.Data)
            {
                var tempPrivFile = FileManager.TempDirectory + "\\" + Guid.NewGuid().ToString();

                File.WriteAllText(tempPrivFile, privateKey.PrivateKeyData);

                client.SshKeyPath = tempPrivFile;
                client.SshKeyPassword = SecretStringUtils.FromString(passPhrase);
            }
            else if (privateKey.PrivateKeyType == PrivateKeyType.File)
            {
                client.SshKeyPath = fileName;
                client.SshKeyPassword = SecretStringUtils.FromString(passPhrase);
            }
        }

        /// <summary>
        /// Registers the handle, then polls every 100 ms until OnCompleted fills in its Result or
        /// 10 seconds (100 polls) pass. It then unregisters the action and returns it, so a
        /// timed-out action comes back with a null Result. A zero handle means the client started
        /// nothing, and the method returns null.
        /// </summary>
        private FTPAction WaitUntilActionCompleted(IntPtr action)
        {
            if (action == IntPtr.Zero)
            {
                return null;
            }

            var ftpAction = new FTPAction(action);

            lock (currentActionsLock)//lock so we don't edit the list at the same time in two different threads.
            {
                currentActions.Add(ftpAction);
            }

            var delay = 0;
            while (currentActions.Any(x => x.Id == action && x.Result == null) && delay < 10000) // 10 000ms (10 secs)
            {
                Task.Delay(100).Wait();
                delay += 100;
            }

            var completedAction = currentActions.FirstOrDefault(x => x.Id == action);

            lock (currentActionsLock)    //lock so we don't edit the list at the same time in two different threads.
            {
                currentActions.Remove(completedAction);
            }

            return completedAction;
        }


        #endregion
    }
}
