/*
 * Keeps a list of remote desktop connections as one XML file on a WebDAV server and reads and
 * writes it through a WebDavClient. Initialize builds the client from the WebDavConnection
 * settings (host, port, credentials, SSH key, SSH or HTTP/SOCKS proxy) and connects, waiting on
 * the client's events for the outcome. GetConnections lists the target directory, downloads the
 * file and parses it. SaveConnection and DeleteConnection reload that list, change it in memory
 * and upload the whole file again. Each client operation returns a handle that
 * WaitUntilActionCompleted polls until OnCompleted attaches the transfer result, and
 * GetConnections returns null until Initialize has connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business.DataSources.WebDav;
using Daldevel.Protocols;
using System.IO;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using System.Net.Sockets;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Data source whose settings live in a WebDavConnection; most public properties forward to it,
    /// so they all read and write one copy of the host, port and credentials.
    /// </summary>
    [Serializable]
    public class WebDavConnectionDataSource : BaseXmlConnectionDataSource
    {
        /// <summary>
        /// Operations still waiting for a result; WaitUntilActionCompleted adds and removes
        /// entries, and OnCompleted fills in their Result from the client's completed transfers.
        /// </summary>
        private readonly List<WebDavAction> currentActions = new List<WebDavAction>();
        /// <summary>
        /// Created by Connect; the credential prompt handlers only show a dialog once it exists.
        /// </summary>
        private Core.InterruptibleResetEvent resetEvent = null;
        private WebDavClient client;
        /// <summary>
        /// Last list read from the server by GetConnections; it is reloaded before each save or
        /// delete.
        /// </summary>
        private Connection[] connections;
        /// <summary>
        /// Set and cleared only by the client's Connected and Disconnected events; Connect and
        /// GetConnections read it.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Path of a temporary file holding inline private key text, set by SetPrivateKey and
        /// cleared by DeleteTempKeyFile after the connection attempt.
        /// </summary>
        private string tempKeyFilePath;

        public WebDavConnectionDataSource()
        {
            // Port 80 is the default here; InitializeClient also treats a port of 0 as 80, or as
            // 443 with SSL.
            WebDavConnection = new WebDavConnection();
            WebDavConnection.Port = 80;
            // 300 is the value ShouldSerializeAutoRefreshInterval treats as the default, so an
            // unchanged interval is left out of the XML.
            AutoRefreshInterval = 300;
        }

        #region Properties

        /// <summary>
        /// Alias of LogEnabled; both names read and write the same flag.
        /// </summary>
        public bool CommandReplyLogEnabled
        {
            get { return LogEnabled; }
            set { LogEnabled = value; }
        }

        public override Core.Graphics.IImage DashboardImageLarge => ImageResources.DashboardWebDavLarge;

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Online;

        public override DataSourceType DataSourceType => DataSourceType.PluginWebDav;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Personal;

        public string Directory
        {
            get { return WebDavConnection.Directory; }
            set { WebDavConnection.Directory = value; }
        }

        public string DownloadPath => Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Alias of Filename, the name or relative path of the XML file on the server; its
        /// directory part is used when neither Directory nor the host URI gives one.
        /// </summary>
        public string FileName
        {
            get { return Filename; }
            set { Filename = value; }
        }

        public string Filename { get; set; }

        /// <summary>
        /// May hold a full URI; InitializeClient keeps only its host part, and FormatedDirectory
        /// may use its path.
        /// </summary>
        public string Host
        {
            get { return WebDavConnection.Host; }
            set { WebDavConnection.Host = value; }
        }

        public override Core.Graphics.IImage ImageLarge => ImageResources.DataSourceWebDavLarge;

        public override Core.Graphics.IImage ImageSmall => ImageResources.DataSourceWebDavSmall;

        public override bool IsAuthenticateSupported => true;

        public bool LogEnabled { get; set; }

        public string LogPath { get; set; }

        /// <summary>
        /// Kept out of XML serialization of this object; the value itself is held in
        /// WebDavConnection.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return WebDavConnection.Password; }
            set { WebDavConnection.Password = value; }
        }

        public int Port
        {
            get { return WebDavConnection.Port; }
            set { WebDavConnection.Port = value; }
        }

        public override bool SupportMasterKey => true;

        public override string SvgName => SvgNames.WebDav;

        public override string TypeName => BusinessResources.DataSourceType_WebDAV;

        public string Username
        {
            get { return WebDavConnection.UserName; }
            set { WebDavConnection.UserName = value; }
        }

        public bool UseSsl
        {
            get { return WebDavConnection.UseSsl; }
            set { WebDavConnection.UseSsl = value; }
        }

        public int Verbose { get; set; }

        /// <summary>
        /// Alias of Verbose, which is passed to the client as a short when logging is enabled.
        /// </summary>
        public int VerboseLevel
        {
            get { return Verbose; }
            set { Verbose = value; }
        }

        public WebDavConnection WebDavConnection { get; set; }

        private string FormatedDirectory
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(WebDavConnection.Directory))
                {
                    return WebDavConnection.Directory;
                }

                UriBuilder uriBuilder;
                try
                {
                    uriBuilder = new UriBuilder(WebDavConnection.Host);
                }
                catch (Exception ex)
                {
                    // A Host that cannot be parsed is logged for debugging and handled as if it
                    // had no path.
                    LogManager.LogDebug(ex, false, true);
                    return StringUtils.NullToEmpty(Path.GetDirectoryName(Filename)).Replace('\\', '/');
                }

                // A path of "/" or shorter names no directory, so Filename decides.
                if (string.IsNullOrWhiteSpace(uriBuilder.Path) || uriBuilder.Path.Length <= 1)
                {
                    return StringUtils.NullToEmpty(Path.GetDirectoryName(Filename)).Replace('\\', '/');
                }

                return uriBuilder.Path;
            }
        }

        #endregion
        #region IXmlConnectionDataSource

        /// <summary>
        /// Removes every entry whose ID matches connection.ID from the server list and uploads the
        /// rest. Returns false when the list cannot be read, when serialization yields nothing, or
        /// when the upload does not end with OK, which includes a timed-out wait.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            // Reloads from the server so the upload is based on the current file, not on an
            // earlier cached list.
            this.connections = GetConnections();

            if (this.connections == null)
            {
                return false;
            }

            var indexToBeRemoved = new List<int>();
            var updatedConnections = this.connections.ToList();

            // Indexes are collected first because removing items from a List while enumerating it
            // with foreach throws.
            foreach (var conn in updatedConnections)
            {
                var index = -1;
                if (connection.ID == conn.ID)
                {
                    index = updatedConnections.IndexOf(conn);
                }
                if (index != -1)
                {
                    indexToBeRemoved.Add(index);
                }
            }

            foreach (var indexRemove in indexToBeRemoved)
            {
                updatedConnections.RemoveAt(indexRemove);
            }

            string data = WriteXml(updatedConnections.ToArray());

            if (string.IsNullOrEmpty(data))
            {
                return false;
            }


            // With an explicit Directory the path is that directory plus Filename with a leading
            // slash. Otherwise only the file-name part of Filename is placed in FormatedDirectory,
            // which then comes from the Host path or from Filename itself.
            string dstFileName;

            if (!string.IsNullOrWhiteSpace(WebDavConnection.Directory))
            {
                var directory = FormatedDirectory;

                if (string.IsNullOrWhiteSpace(directory))
                {
                    directory = client.HomeDir == null ? string.Empty : client.HomeDir;
                }

                //Use the given directory to save the file
                dstFileName = FileUtils.Combine(directory.TrimEnd('/'), Filename.Trim('/')).Replace('\\', '/').EnsureLeadingString("/");
            }
            else
            {
                //Use the directory from the file to save
                dstFileName = Path.Combine(FormatedDirectory, FileUtils.GetFileName(Filename)).Replace('\\', '/');
            }

            // The XML text is sent as UTF-8, matching the decoding in GetConnections.
            var actionUpload = client.Upload(Encoding.UTF8.GetBytes(data), dstFileName);
            var uploadResult = WaitUntilActionCompleted(actionUpload);
            // A missing result means the wait timed out or the client gave no handle.
            return uploadResult?.Result != null && uploadResult.Result.Result == CompletionCode.OK;
        }

        /// <summary>
        /// Lists the resolved directory, finds the entry named like Filename, downloads it into a
        /// buffer of the listed size and parses it as XML.
        /// </summary>
        public override Connection[] GetConnections()
        {
            // A null return means "not connected" or a failed list or download, unlike the empty
            // array returned when the server file is missing. SaveConnection relies on this difference.
            if (client == null || !isConnected)
            {
                return null;
            }

            // Falls back to the server's home directory, or to an empty string, when no directory
            // can be resolved; the list call is then given the path with a trailing slash.
            string directory = FormatedDirectory;

            if (string.IsNullOrWhiteSpace(directory))
            {
                directory = client.HomeDir == null ? string.Empty : client.HomeDir;
            }

            if (!directory.EndsWith("/"))
            {
                directory = directory + "/";
            }

            var actionList = client.List(directory);
            var action = WaitUntilActionCompleted(actionList);

            // Getting no list at all is a failure; the error code is logged when one was returned.
            if (action?.Result?.List == null)
            {
                LogMessage($"List command on \"{directory}\" failed.\r\n");
                if (action != null && action.Result?.Result != null)
                {
                    LogMessage($"Error code: {action.Result.Result}\r\n");
                }
                return null;
            }

            // An empty listing is treated as a missing file, so a first save starts from an empty
            // list.
            if (!action.Result.List.Any())
            {
                LogMessage($"List command on \"{directory}\" returned nothing.\r\n");
                if (action.Result.Result != CompletionCode.OK)
                {
                    LogMessage($"Error code: {action.Result.Result}\r\n");
                }
                return new Connection[0];
            }

            LogMessage($"List command on \"{directory}\" result:\r\n{string.Join("\r\n", action.Result.List.Select(x => "    " + x.Name))}\r\n");

            // Matched by exact, case-sensitive name against the file-name part of Filename.
            var item = action.Result.List.FirstOrDefault(x => x.Name == Path.GetFileName(Filename));
            if (item == null)
            {
                return new Connection[0];
            }

            // The buffer size comes from the listing, so a zero-byte file yields an empty list
            // without any download.
            var buffer = new byte[item.Size];

            if (!buffer.Any())
            {
                return new Connection[0];
            }
            
            // Same path rules as SaveConnection, except that the explicit-directory branch uses
            // the slash-terminated directory already resolved above.
            string dstFileName;
            
            if (!string.IsNullOrWhiteSpace(WebDavConnection.Directory))
            {
                //Use the given directory to save the file
                dstFileName = FileUtils.Combine(directory.TrimEnd('/'), Filename.Trim('/')).Replace('\\', '/').EnsureLeadingString("/");
            }
            else
            {
                //Use the directory from the file to save
                dstFileName = Path.Combine(FormatedDirectory, FileUtils.GetFileName(Filename)).Replace('\\', '/');
            }

            var actionDownload = client.Download(dstFileName, buffer);
            var downloadResult = WaitUntilActionCompleted(actionDownload);

            // The decoded text is parsed only when the download completed successfully.
            if (downloadResult?.Result == null || downloadResult.Result.Result != CompletionCode.OK)
            {
                return null;
            }
            // Decoded as UTF-8, the same encoding used for uploads.
            connections = ReadXml(Encoding.UTF8.GetString(buffer));

            return connections;
        }

        /// <summary>
        /// Creates and connects the client only on the first call; later calls return true without
        /// checking that the connection is still open.
        /// </summary>
        public override bool Initialize()
        {
            LoadLibrary();

            if (client == null)
            {
                InitializeClient();

                try
                {
                    if (Connect() == CompletionCode.OK)
                    {
                        return true;
                    }
                }
                finally
                {
                    // The temporary key file written by SetPrivateKey is deleted after the
                    // attempt, whether it succeeded, failed or threw.
                    DeleteTempKeyFile();
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges connection into the server list through ManageConnections and uploads the whole
        /// file; a null connection re-uploads the list unchanged. Returns false when the list
        /// cannot be read, the XML is empty, or the upload does not finish with OK; it never
        /// returns null.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {

            connections = GetConnections();

            // Stopping here keeps a read failure from uploading a list that holds only the new
            // connection.
            if (connections == null)
            {
                return false;
            }

            var connectionsList = connections.ToList();

            if (connection != null)
            {
                ManageConnections(connectionsList, connection);
            }

            string data = WriteXml(connectionsList.ToArray());

            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            string dstFileName;
            
            if (!string.IsNullOrWhiteSpace(WebDavConnection.Directory))
            {
                var directory = FormatedDirectory;

                if (string.IsNullOrWhiteSpace(directory))
                {
                    directory = client.HomeDir == null ? string.Empty : client.HomeDir;
                }

                //Use the given directory to save the file
                dstFileName = FileUtils.Combine(directory.TrimEnd('/'), Filename.Trim('/')).Replace('\\', '/').EnsureLeadingString("/");
            }
            else
            {
                //Use the directory from the file to save
                dstFileName = Path.Combine(FormatedDirectory, FileUtils.GetFileName(Filename)).Replace('\\', '/');
            }

            var actionUpload = client.Upload(Encoding.UTF8.GetBytes(data), dstFileName);
            var uploadResult = WaitUntilActionCompleted(actionUpload);
            return uploadResult?.Result != null && uploadResult.Result.Result == CompletionCode.OK;
        }

        /// <summary>
        /// XmlSerializer calls this ShouldSerialize method; the interval is written only when it
        /// differs from the constructor default of 300.
        /// </summary>
        public override bool ShouldSerializeAutoRefreshInterval()
        {
            return AutoRefreshInterval != 300;
        }

        /// <summary>
        /// Offline mode is not supported, so it is never written.
        /// </summary>
        public override bool ShouldSerializeOfflineMode()
        {
            return false;
        }

        protected override OfflineMode OfflineModeOverride => OfflineMode.NotSupported;

        /// <summary>
        /// Copies this instance's settings onto dataSource, not the other way round. The target
        /// receives WebDavConnection.Clone() rather than the same reference.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var webdav = dataSource as WebDavConnectionDataSource;
            if (webdav == null)
            {
                // Other source types receive only the base settings.
                return;
            }

            webdav.Filename = Filename;
            webdav.LogEnabled = LogEnabled;
            webdav.LogPath = LogPath;
            webdav.Verbose = Verbose;
            webdav.WebDavConnection = WebDavConnection.Clone();
        }

        #endregion

        /// <summary>
        /// Replaces connection in the list. It first drops the connection by equality. For an
        /// RDPConfigured connection it also drops one other RDPConfigured entry, then it drops one
        /// entry with the same ID, and finally appends the connection at the end. Each loop keeps
        /// the last index it finds, so each rule removes at most one entry.
        /// </summary>
        private void ManageConnections(List<Connection> connectionsList, Connection connection)
        {
            var indexToRemove = -1;
            var indexToRemoveById = -1;

            connectionsList.Remove(connection);

            if (connection.ConnectionType == ConnectionType.RDPConfigured)
            {
                foreach (var conn in connectionsList)
                {
                    if (conn.ConnectionType == ConnectionType.RDPConfigured)
                    {
                        indexToRemove = connectionsList.IndexOf(conn);
                    }
                }
            }

            if (indexToRemove != -1)
            {
                connectionsList.RemoveAt(indexToRemove);
            }

            foreach (var conn in connectionsList)
            {
                if (conn.ID == connection.ID)
                {
                    indexToRemoveById = connectionsList.IndexOf(conn);
                }
            }

            if (indexToRemoveById != -1)
            {
                connectionsList.RemoveAt(indexToRemoveById);
            }

            connectionsList.Add(connection);
        }

        #region Private Methods

        #region WebDav lib

        /// <summary>
        /// Blocks the caller, polling every 100 ms, until OnCompleted has set a Result for this
        /// handle or about ten seconds have passed. i grows by 100 per pass up to 10000, which
        /// allows at most 100 waits. A zero handle means the client did not start the operation and
        /// gives null. After a timeout the returned action has a null Result, which callers treat
        /// as failure.
        /// </summary>
        private WebDavAction WaitUntilActionCompleted(IntPtr action)
        {
            if (action == IntPtr.Zero)
            {
                return null;
            }

            var newAction = new WebDavAction(action);
            currentActions.Add(newAction);

            for (int i = 0; currentActions.Any(x => x.Id == action && x.Result == null) && i < 10000; i += 100)
            {
                System.Threading.Tasks.Task.Delay(100).Wait();
            }

            var webdavAction = currentActions.FirstOrDefault(x => x.Id == action);
            // The entry is removed whether it completed or not, so a late result finds nothing to
            // update.
            currentActions.Remove(webdavAction);

            return webdavAction;
        }

        #endregion

        /// <summary>
        /// Waits up to 60 seconds, behind a progress indicator, for either the Connected or the
        /// Disconnected event. Success is then judged by isConnected, not by the code
        /// client.Connect returned. The temporary handlers are detached afterwards so later
        /// connects or drops do not signal this event.
        /// </summary>
        private CompletionCode Connect()
        {
            if (isConnected)
            {
                return CompletionCode.OK;
            }

            // A new event for each attempt; the prompt handlers pass their dialogs through it.
            resetEvent = new Core.InterruptibleResetEvent();
            EventHandler done = (sender, e) => { resetEvent.Set(); };

            client.Connected += done;
            client.Disconnected += done;

            var ret = client.Connect();

            using (new WaitProgressHandler(string.Format(MsgResources.ConnectingToX, DataSourceManager.DataSource.Name)))
            {
                resetEvent.WaitOne(60000);
            }

            client.Connected -= done;
            client.Disconnected -= done;

            // A timeout, a refused connection or a Disconnected event all leave the flag false and
            // give Error.
            if (!isConnected)
            {
                return CompletionCode.Error;
            }

            return ret;
        }

        private void LoadLibrary()
        {

        }

        /// <summary>
        /// Best-effort delete: a failure is only logged, and the path is cleared either way, so a
        /// second call does nothing.
        /// </summary>
        private void DeleteTempKeyFile()
        {
            if (tempKeyFilePath == null)
            {
                return;
            }

            try
            {
                File.Delete(tempKeyFilePath);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }

            tempKeyFilePath = null;
        }

        /// <summary>
        /// Writes nothing unless logging is enabled and a log path is set; each message is prefixed
        /// with the current date and long time.
        /// </summary>
        private void LogMessage(string message)
        {
            if (!LogEnabled || string.IsNullOrEmpty(LogPath))
            {
                return;
            }

            var now = DateTime.Now;
            var formattedMessage = $"[{now.ToString(FormatManager.GetDateFormat(false))} {now.ToLongTimeString()}] {message}";
            LogManager.LogToFile(LogPath, formattedMessage);
        }

        /// <summary>
        /// Called by the client for the private key passphrase; returns null if the dialog is
        /// canceled or no Connect has created resetEvent yet.
        /// </summary>
        private SecretString OnNeedKeyPassword(object sender)
        {
            SecretString password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var result = UIService.ShowPrivateKeyPassphrase();
                    if (!result.Canceled)
                        password = SecretStringUtils.FromString(result.Passphrase);
                });
            }

            return password;
        }

        /// <summary>
        /// Same pattern for the login password; an empty answer counts as no password.
        /// </summary>
        private SecretString OnNeedPassword(object sender)
        {
            SecretString password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var result = UIService.ShowLoginPassword();
                    if (!string.IsNullOrEmpty(result))
                        password = SecretStringUtils.FromString(result);
                });
            }

            return password;
        }

        /// <summary>
        /// Same pattern for the proxy password, with the proxy wizard title on the dialog.
        /// </summary>
        private SecretString OnNeedProxyPassword(object sender)
        {
            SecretString password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var result = UIService.ShowLoginPassword(UIResources.FrmProxyPassword_WizardTitle);
                    if (!string.IsNullOrEmpty(result))
                        password = SecretStringUtils.FromString(result);
                });
            }

            return password;
        }

        /// <summary>
        /// Used by SetPrivateKey. Unlike OnNeedKeyPassword it returns the dialog's passphrase
        /// without checking Canceled, and it returns null while resetEvent is still null.
        /// </summary>
        private string PromptPrivateKeyPassphrase()
        {
            string password = null;
            if (resetEvent != null)
            {
                resetEvent.Interrupt(() =>
                {
                    var result = UIService.ShowPrivateKeyPassphrase();
                    password = result.Passphrase;
                });
            }

            return password;
        }

        /// <summary>
        /// Builds the client from WebDavConnection and attaches the event handlers; it does not
        /// connect. The client's own log events are forwarded only if LogEnabled is true at this
        /// point.
        /// </summary>
        private void InitializeClient()
        {
            if (this.WebDavConnection == null)
            {
                return;
            }

            client = new WebDavClient();

            //Events
            client.Completed += new EventHandler(this.OnCompleted);
            client.Connected += new EventHandler(this.OnConnected);
            client.Disconnected += new EventHandler(this.OnDisconnected);
            client.SshServerAuthentication += OnSshServerAuthentication;
            client.NeedKeyPassword += OnNeedKeyPassword;
            client.NeedProxyPassword += OnNeedProxyPassword;
            client.NeedPassword += OnNeedPassword;
            client.SslCertificateVerify += OnSslCertificateVerify;

            // Log
            if (LogEnabled)
            {
                client.IsCommandReplyLogEnabled = LogEnabled;
                client.VerboseLevel = (short)Verbose;
                client.Log += new LogEventHandler(this.OnLog);
            }

            // Host is parsed as a URI and only its host part reaches the client. An unparsable
            // Host stops the setup after the handlers are attached, leaving host, port and
            // credentials unset.
            UriBuilder uriBuilder;
            try
            {
                uriBuilder = new UriBuilder(WebDavConnection.Host);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return;
            }

            // Connection
            client.Host = uriBuilder.Host;

            int port = WebDavConnection.Port;

            // 0 means unset: 443 with SSL, 80 without.
            if (port == 0)
            {
                port = WebDavConnection.UseSsl ? 443 : 80;
            }

            client.Port = port;
            client.User = WebDavConnection.UserName;

            // A blank password is left unset on the client.
            if (!string.IsNullOrWhiteSpace(WebDavConnection.Password))
            {
                client.Password = SecretStringUtils.FromString(WebDavConnection.Password);
            }

            // Must come after the client is created, since it sets key fields on client.
            this.SetPrivateKey();

            // This overrides the Verbose value applied in the logging block above.
            client.VerboseLevel = (short)this.WebDavConnection.VerboseLevel;

            // Note: WebDAV over SSH takes precedence over HTTP proxy
            if (WebDavConnection.UseWebDavOverSsh)
            {
                client.ProxyHost = WebDavConnection.SshHost;
                client.ProxyUser = WebDavConnection.SshUserName;
                var sshPwd = SecretStringUtils.FromString(WebDavConnection.SshPassword);
                client.ProxyPassword = sshPwd;
                // 0 means unset and gives the SSH default port 22.
                client.ProxyPort = WebDavConnection.SshPort == 0 ? 22 : WebDavConnection.SshPort;
                client.ProxyType = ProxyType.Ssh;
            }
            else if (WebDavConnection.UseProxy)
            {
                client.ProxyHost = WebDavConnection.ProxyHost;
                client.ProxyUser = WebDavConnection.ProxyUserName;
                var proxyPwd = SecretStringUtils.FromString(WebDavConnection.ProxyPassword);
                client.ProxyPassword = proxyPwd;

                // Default ports apply when ProxyPort is 0: 80 for an HTTP CONNECT tunnel, 1080 for
                // the SOCKS types.
                if (WebDavConnection.ProxyType == ProxyTunnelType.HttpConnectTunnel)
                {
                    client.ProxyType = ProxyType.TunnelingHttp;
                    client.ProxyPort = WebDavConnection.ProxyPort == 0 ? 80 : WebDavConnection.ProxyPort;
                }
                else if (WebDavConnection.ProxyType == ProxyTunnelType.Socks4)
                {
                    client.ProxyType = ProxyType.Socks4;
                    client.ProxyPort = WebDavConnection.ProxyPort == 0 ? 1080 : WebDavConnection.ProxyPort;
                }
                else if (WebDavConnection.ProxyType == ProxyTunnelType.Socks5)
                {
                    client.ProxyType = ProxyType.Socks5;
                    client.ProxyPort = WebDavConnection.ProxyPort == 0 ? 1080 : WebDavConnection.ProxyPort;
                }
                else if (WebDavConnection.ProxyType == ProxyTunnelType.Socks5UserPass)
                {
                    client.ProxyType = ProxyType.Socks5UserPass;
                    client.ProxyPort = WebDavConnection.ProxyPort == 0 ? 1080 : WebDavConnection.ProxyPort;
                }
                // A non-zero ProxyPort is applied for any proxy type, including types none of the
                // branches above match.
                if (WebDavConnection.ProxyPort != 0)
                {
                    client.ProxyPort = WebDavConnection.ProxyPort;
                }
            }

            client.UseSsl = WebDavConnection.UseSsl;
        }


        #endregion

        #region EventHandler

        private void OnLog(object sender, LogType type, string message)
        {
            LogMessage(message);
        }

        private void OnCompleted(object sender, EventArgs e)
        {
            var completedTransfers = client.CompletedTransfers;

            //Next the the event the transfere is not already updated so we need to wait before setting the result
            //in the WebDavAction so we wair just for the purpose of synching everything
            Thread.Sleep(100);

            // Matches each completed transfer to waiting actions by handle and stores its result;
            // non-zero result codes are also logged as silent errors.
            foreach (var result in completedTransfers)
            {
                currentActions.Where(x => x.Id == result.Id)
                    .ForEach(x => { x.Result = result; });

                if (result.Result != 0)
                {
                    LogManager.LogSilentError("Error - " + result.Result, true);
                }
            }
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
        /// Asks the user whether to accept the SSH server's key, showing its fingerprint, by
        /// running the dialog through ThreadManager.Invoke. Yes maps to Continue, No (the remember
        /// button) to ContinueAndSave, and anything else to Cancel.
        /// </summary>
        private SshServerAuthenticationResponse OnSshServerAuthentication(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            string message = UIResources.lblItIsPossibleThatTheHostKeyHasBeenChanged + " " + UIResources.lblTheFingerprintSentByTheRemoteHostIs + " " + fingerprint;
            SshServerAuthenticationResponse response = SshServerAuthenticationResponse.Cancel;

            ThreadManager.Invoke(() =>
            {
                DialogResult dlgResult = UIManager.ShowYesNoCancelMessage(null, message, UIResources.butResume, UIResources.butResumeAndRememberServer, UIResources.butCancel);

                if (dlgResult == DialogResult.Yes)
                {
                    response = SshServerAuthenticationResponse.Continue;
                }
                else if (dlgResult == DialogResult.No)
                {
                    response = SshServerAuthenticationResponse.ContinueAndSave;
                }
                else
                {
                    response = SshServerAuthenticationResponse.Cancel;
                }
            }, false, false);

            return response;
        }

        /// <summary>
        /// Same dialog and answer mapping for an SSL certificate the client reports for
        /// verification; the message names the certificate issuer.
        /// </summary>
        private SslCertificateVerifyResponse OnSslCertificateVerify(object sender, SslCertificateVerifyCode code, System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            string message = string.Format("The identity of {0}. Can not be verified by {1}", certificate.Issuer, ApplicationManager.ApplicationName);
            SslCertificateVerifyResponse response = SslCertificateVerifyResponse.Cancel;

            ThreadManager.Invoke(() =>
            {
                DialogResult dlgResult = UIManager.ShowYesNoCancelMessage(null, message, UIResources.butResume, UIResources.butResumeAndRememberServer, UIResources.butCancel);

                if (dlgResult == DialogResult.Yes)
                {
                    response = SslCertificateVerifyResponse.Continue;
                }
                else if (dlgResult == DialogResult.No)
                {
                    response = SslCertificateVerifyResponse.ContinueAndSave;
                }
                else
                {
                    response = SslCertificateVerifyResponse.Cancel;
                }
            }, false, false);

            return response;
        }
        #endregion

        #region Mangement

        /// <summary>
        /// Chooses SSH authentication: the agent when enabled, otherwise a key from ToPrivateKey.
        /// Inline key text is written to a temporary file named by a new GUID, because the client
        /// is given a key path; Initialize deletes that file after connecting. A key of type NotSet
        /// leaves the client without a key.
        /// </summary>
        void SetPrivateKey()
        {
            if (this.WebDavConnection == null)
            {
                return;
            }

            if (this.WebDavConnection.UseSshAuthenticationAgent)
            {
                this.client.UseAgent = true;
            }
            else
            {
                DataPrivateKey key = this.WebDavConnection.ToPrivateKey();
                if (key == null || key.PrivateKeyType == PrivateKeyType.NotSet)
                {
                    return;
                }

                string passPhrase = key.PrivateKeyPassPhrase;
                string keyFileName = key.PrivateKeyFileName;

                // Replaces the stored passphrase with the user's answer, which may be null.
                if (this.WebDavConnection.PrivateKeyPromptForPassPhrase)
                {
                    passPhrase = this.PromptPrivateKeyPassphrase();
                }

                if (key.PrivateKeyType == PrivateKeyType.Data)
                {
                    string tempKeyFile = FileManager.TempDirectory + @"\" + Guid.NewGuid();
                    this.tempKeyFilePath = tempKeyFile;
                    File.WriteAllText(tempKeyFile, key.PrivateKeyData);
                    this.client.SshKeyPath = tempKeyFile;
                    this.client.SshKeyPassword = SecretStringUtils.FromString(passPhrase);
                }
                else if (key.PrivateKeyType == PrivateKeyType.File)
                {
                    this.client.SshKeyPath = keyFileName;
                    this.client.SshKeyPassword = SecretStringUtils.FromString(passPhrase);
                }
            }
        }
        #endregion

        /// <summary>
        /// Links a client operation handle to its result; Result stays null until OnCompleted sets
        /// it.
        /// </summary>
        private class WebDavAction
        {
            public WebDavAction(IntPtr action)
            {
                Id = action;
            }

            public IntPtr Id { get; private set; }

            public WebDavResult Result { get; set; }
        }
    }
}
