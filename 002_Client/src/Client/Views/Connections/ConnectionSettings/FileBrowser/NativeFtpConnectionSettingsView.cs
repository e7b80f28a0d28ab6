/*
 * Edits the native FTP settings of a connection in a GTK page built from a Builder layout. The
 * constructor wires the widgets, fills them from connection.Ftp through LoadSettings, and then
 * sets which widgets are enabled and visible with SetControlStates. Toggle and browse handlers
 * re-run SetControlStates so dependent widgets follow their check boxes, while the port and
 * password handlers keep working values in fields such as port, portProxy and portSSH.
 * OptionChanged receives credential-source and host-repository changes from other pages and
 * disables the matching widgets. Save reads those sensitivity flags back to decide what to
 * validate and what to store in connection.Ftp.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Client.Interfaces;
using Client.Utils;
using Client.Views.Controls;
using Gtk;
using System;
using System.Linq;
using Client.Windows.Select;
using Core;
using Type = System.Type;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.ConnectionSettings.FileBrowser
{
    /// <summary>
    /// Implements IOptionChangeAware so other settings pages can push option changes in through
    /// OptionChanged; in the other direction, the view publishes host edits through
    /// OptionChangeManager.
    /// </summary>
    [EditorForTypeDescriptor(typeof(Daldevel.RemoteDesktopManager.Business.NativeFtpConnectionTypeDescriptor))]
    public class NativeFtpConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        #region Constant

        /// <summary>
        /// The proxy and SSH port buttons keep their translated default text while the value equals
        /// these defaults, and show the number otherwise; the port button always shows its number.
        /// </summary>
        private const int DEFAULT_PORT = 21;
        /// <summary>
        /// Zero means no proxy port was set, and LoadSettings leaves the label untouched in that
        /// case. When the proxy is off, Save stores 3128 instead.
        /// </summary>
        private const int DEFAULT_PROXY_PORT = 0;
        /// <summary>
        /// Also the value Save writes when the SSH tunnel is off, so a disabled tunnel always
        /// stores port 22.
        /// </summary>
        private const int DEFAULT_SSH_PORT = 22;

        #endregion

        #region Widget

        /// <summary>
        /// Fields marked Builder.Object are filled by builder.Autoconnect in the constructor from
        /// the layout objects of the same name; they stay null until that call.
        /// </summary>
        [Builder.Object] private readonly Label lblUserName;
        [Builder.Object] private readonly Label lblPassword;
        [Builder.Object] private readonly Label lblPasswordAgoValue;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtStartLocation;
        [Builder.Object] private readonly Button butHost;
        [Builder.Object] private readonly Button butPort;
        [Builder.Object] private readonly Button butPortGenerator;
        [Builder.Object] private readonly Button butPasswordGenerator;
        [Builder.Object] private readonly Button butRevealPassword;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly CheckButton chkShowFilesInTreeView;
        [Builder.Object] private readonly CheckButton chkPassiveMode;
        /// <summary>
        /// The three PasswordEntry fields are not bound to the layout; the constructor wraps the
        /// raw layout entries and their reveal buttons into them.
        /// </summary>
        private readonly PasswordEntry txtPassword;

        [Builder.Object] private readonly Label lblAllowedProtocol;
        [Builder.Object] private readonly ComboBox cbSecurityType;
        [Builder.Object] private readonly CheckButton chkTLS;
        [Builder.Object] private readonly CheckButton chkSSL;
        [Builder.Object] private readonly CheckButton chkClearCommandChannel;
        [Builder.Object] private readonly CheckButton chkSecureTransfers;
        [Builder.Object] private readonly Grid gridProxy;
        [Builder.Object] private readonly Entry txtProxyUrl;
        [Builder.Object] private readonly Entry txtProxyUserName;
        [Builder.Object] private readonly Entry txtProxyDomain;
        [Builder.Object] private readonly Button butProxyPort;
        [Builder.Object] private readonly Button butProxyPortGenerator;
        [Builder.Object] private readonly Button butProxyPasswordGenerator;
        [Builder.Object] private readonly ComboBox cbProxyType;
        [Builder.Object] private readonly CheckButton chkUseProxy;
        [Builder.Object] private readonly CheckButton chkBypassProxyOnLocal;
        private readonly PasswordEntry txtProxyPassword;
        [Builder.Object] private readonly Label lblSshPassword;
        [Builder.Object] private readonly Box boxSsh;
        [Builder.Object] private readonly Box boxPrivateKey;
        [Builder.Object] private readonly Box boxInfoText;
        [Builder.Object] private readonly Entry txtSshHost;
        [Builder.Object] private readonly Entry txtSshUserName;
        [Builder.Object] private readonly Button butSshHost;
        [Builder.Object] private readonly Button butSshPort;
        [Builder.Object] private readonly Button butSshPortGenerator;
        [Builder.Object] private readonly Button butRevealSshPassword;
        [Builder.Object] private readonly Button butSshPasswordGenerator;
        [Builder.Object] private readonly ComboBox cbAlgorithmSupportMode;
        [Builder.Object] private readonly CheckButton chkUseFtpOverSsh;
        [Builder.Object] private readonly CheckButton chkAlwaysAskSshPassword;
        [Builder.Object] private readonly CheckButton chkUseSshAuthenticationAgent;
        private readonly PasswordEntry txtSshPassword;
        [Builder.Object] private readonly Label lblLocalPath;
        [Builder.Object] private readonly Label lblVerbose;
        [Builder.Object] private readonly Entry txtLocalPath;
        [Builder.Object] private readonly Entry txtLogPath;
        [Builder.Object] private readonly Button butBrowse;
        [Builder.Object] private readonly Button butBrowseLogPath;
        /// <summary>
        /// Its value becomes Ftp.VerboseLevel through Convert.ToInt32 in Save.
        /// </summary>
        [Builder.Object] private readonly SpinButton sbVerbose;
        [Builder.Object] private readonly CheckButton chkShowLocalFiles;
        [Builder.Object] private readonly CheckButton chkShowLogs;
        [Builder.Object] private readonly CheckButton chkLogToFile;

        #endregion

        #region Variables

        /// <summary>
        /// The connection being edited; this view changes it only in Save, while LoadSettings and
        /// ToDataPrivateKey only read from it.
        /// </summary>
        private readonly Connection connection;
        /// <summary>
        /// Child view added into boxPrivateKey; it holds the private key choice, and Save reads its
        /// PrivateKey back.
        /// </summary>
        private readonly PrivateKeySettingsView privateKeySettingsView;
        /// <summary>
        /// Note shown among the SSH options whenever the SSH authentication agent box is checked.
        /// </summary>
        private readonly InfoTextView infoTextViewPrivateKey;
        /// <summary>
        /// The fields allowCopy, anonymous, certificatePath, ftpAllowedSuite, loggingLevel, the two
        /// speed limits, modez, timeout, transferType and useLargeBuffers have no widget on this
        /// page. They are read from connection.Ftp when loading and written back unchanged in Save,
        /// so those settings survive an edit.
        /// </summary>
        private bool allowCopy;
        private bool anonymous;
        private string certificatePath;
        private FtpAllowedSuite ftpAllowedSuite;

        private FtpLoggingLevel loggingLevel;
        private int maxDownloadSpeed;
        private int maxUploadSpeed;
        private bool modez;
        private (string, string, string, string) sshAlgorithmLists;
        private int timeout;
        private FtpTransferType transferType;
        private bool useLargeBuffers;
        /// <summary>
        /// Working port values. The buttons may show translated default text instead of a number,
        /// so Save reads these fields rather than the button labels.
        /// </summary>
        private int port;
        private int portProxy;
        private int portSSH;

        #endregion

        #region Properties

        /// <summary>
        /// Public entry point: creates the layout builder and hands it to the private constructor,
        /// which needs the builder to fetch raw objects by name.
        /// </summary>
        public NativeFtpConnectionSettingsView(Connection connection) : this(connection,
            BuilderHelper.CreateBuilder(
                "/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Views/Connections/ConnectionSettings/FileBrowser/NativeFtpConnectionSettingsView.cs"))
        {
        }

        private NativeFtpConnectionSettingsView(Connection connection, Gtk.Builder builder) : base(
            builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must run first. It fills the Builder.Object fields and connects the
            // layout's signal handlers, such as OnUseProxy, and every later step relies on both.
            builder.Autoconnect(this);
            // Translation runs before LoadSettings, so any label that LoadSettings does not
            // overwrite keeps the text that translation gave it.
            BuilderHelper.Translate(this);

            this.connection = connection;

            // Each password block follows the same order: a visibility button on the reveal
            // widget, then a PasswordEntry pairing the text entry with that reveal button, then a
            // PasswordStrengthEntry fed by the PasswordEntry. The proxy and SSH passwords below
            // repeat the pattern.
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butRevealPassword"));
            this.txtPassword =
                new PasswordEntry(builder.GetRawOwnedObject("txtPassword"),
                    builder.GetObject("butRevealPassword") as Button)
                {
                    TouchConnection = this.connection
                };
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtPasswordStrength"),
                this.txtPassword);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butRevealProxyPassword"));
            this.txtProxyPassword =
                new PasswordEntry(builder.GetRawOwnedObject("txtProxyPassword"),
                    builder.GetObject("butRevealProxyPassword") as Button)
                {
                    TouchConnection = this.connection
                };
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtProxyPasswordStrength"),
                this.txtProxyPassword);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butRevealSshPassword"));
            this.txtSshPassword =
                new PasswordEntry(builder.GetRawOwnedObject("txtSshPassword"),
                    builder.GetObject("butRevealSshPassword") as Button)
                {
                    TouchConnection = this.connection
                };
            new PasswordStrengthEntry(builder.GetRawOwnedObject("txtSshPasswordStrength"),
                this.txtSshPassword);

            // Both child views must exist before LoadSettings runs, because it adds them to
            // boxPrivateKey and boxInfoText.
            privateKeySettingsView = new PrivateKeySettingsView();
            infoTextViewPrivateKey = new InfoTextView
            {
                Text = UIResources.lblTheEntrysPrivateKeyWillBeIgnoredToAvoidConflictWithTheAgent
            };

            // LoadSettings fills the combo boxes and check boxes that SetControlStates then reads,
            // so these two calls cannot be swapped.
            LoadSettings();
            SetControlStates();
        }

        /// <summary>
        /// Mirrors the last UseHostRepository value pushed through OptionChanged and is false until
        /// then. Save uses it to skip the host check.
        /// </summary>
        private bool UseHostRepository { get; set; }

        #endregion

        /// <summary>
        /// Called by other settings pages. An option whose value is not of the expected type, or an
        /// option name not handled here, leaves the page unchanged.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            if (optionName == nameof(Connection.CredentialConnectionID))
            {
                if (option is CredentialSourceMode)
                {
                    // Only the entry's own credentials (the General page's Empty) enable the user
                    // name and password widgets; every other source mode disables them.
                    CredentialSourceMode usecredentialRepository = (CredentialSourceMode) option;
                    bool useDefaultCredential = usecredentialRepository ==
                        CredentialSourceMode.Empty;

                    // These settings can be overridden later: SetControlStates recomputes
                    // txtPassword and its buttons from the always-ask box, so the next toggle
                    // handler can re-enable them.
                    txtUsername.Sensitive = useDefaultCredential;
                    txtPassword.Sensitive = useDefaultCredential;
                    butPasswordGenerator.Sensitive = useDefaultCredential;
                    butRevealPassword.Sensitive = useDefaultCredential;
                }

                return;
            }

            if (optionName == nameof(Connection.UseHostRepository))
            {
                if (option is bool)
                {
                    // Disabling txtHost also makes Save store an empty host, because Save keeps
                    // the host only while the entry is sensitive.
                    bool useHostRepository = (bool) option;
                    UseHostRepository = useHostRepository;
                    txtHost.Sensitive = !useHostRepository;
                    butHost.Sensitive = !useHostRepository;
                }

                return;
            }
        }

        /// <summary>
        /// Returns false without touching the connection when a required field is missing.
        /// Otherwise it writes the page into connection.Ftp and returns true.
        /// </summary>
        public override bool Save()
        {
            // The host is required only when the user can type it. For example, with the host
            // repository on, txtHost is disabled and UseHostRepository is true, so an empty host
            // passes.
            if (string.IsNullOrWhiteSpace(txtHost.Text) && txtHost.Sensitive && !UseHostRepository)
            {
                UIManager.ShowErrorMessage(MsgResources.TheHostIsRequired);
                return false;
            }

            // Unlike the host check, a user name made only of spaces passes, because IsNullOrEmpty
            // is used here. A disabled entry, meaning a credential source other than the entry's
            // own, is never checked.
            if (string.IsNullOrEmpty(txtUsername.Text) && txtUsername.Sensitive)
            {
                UIManager.ShowErrorMessage(MsgResources.TheUserNameIsRequired);
                return false;
            }

            // A remote data source entry is turned into a native FTP entry and saved as usual. Any
            // other type that is not native FTP gets its FTP fields cleared, and Save returns true
            // at that point, skipping everything below.
            if (connection.ConnectionType == ConnectionType.RemoteDataSource)
            {
                connection.ConnectionType = ConnectionType.NativeFTP;
            }
            else if (connection.ConnectionType != ConnectionType.NativeFTP)
            {
                connection.Ftp.Host = string.Empty;
                connection.Ftp.UserName = string.Empty;
                connection.Ftp.Password = string.Empty;
                connection.Ftp.AlwaysAskForPassword = false;
                connection.Ftp.Directory = string.Empty;
                connection.Ftp.ShowFilesInTreeView = false;
                connection.Ftp.CommandReplyLogEnabled = false;
                connection.Ftp.VerboseLevel = 0;
                connection.Ftp.OtherParams = string.Empty;
                return true;
            }

            connection.Ftp.UseProxy = chkUseProxy.Active;

            // With the proxy on, every proxy field comes from the widgets and the port from
            // portProxy. With it off, the proxy settings reset to fixed values: HTTP type, port
            // 3128 and no credentials.
            if (chkUseProxy.Active)
            {
                connection.Ftp.ProxyUrl = txtProxyUrl.Text;
                connection.Ftp.ProxyType = GetProxyType();
                connection.Ftp.ProxyPort = portProxy;
                connection.Ftp.ProxyBypassOnLocal = chkBypassProxyOnLocal.Active;
                connection.Ftp.ProxyUserName = txtProxyUserName.Text;
                connection.Ftp.ProxyDomain = txtProxyDomain.Text;
                connection.Ftp.ProxyPassword = txtProxyPassword.Password;
            }
            else
            {
                connection.Ftp.ProxyUrl = null;
                connection.Ftp.ProxyType = FtpProxyType.Http;
                connection.Ftp.ProxyPort = 3128;
                connection.Ftp.ProxyBypassOnLocal = false;
                connection.Ftp.ProxyUserName = string.Empty;
                connection.Ftp.ProxyDomain = string.Empty;
                connection.Ftp.ProxyPassword = string.Empty;
            }

            // Turning SSH off resets the tunnel to no host, port 22 and no credentials. When it is
            // on, every value comes from the SSH widgets and portSSH.
            connection.Ftp.UseFtpOverSsh = chkUseFtpOverSsh.Active;

            if (!chkUseFtpOverSsh.Active)
            {
                connection.Ftp.FtpSshHost = null;
                connection.Ftp.FtpSshPort = DEFAULT_SSH_PORT;
                connection.Ftp.FtpSshUserName = string.Empty;
                connection.Ftp.FtpSshPassword = string.Empty;
                connection.Ftp.FtpSshAlwaysAskForPassword = false;
                connection.Ftp.UseSshAuthenticationAgent = false;
            }
            else
            {
                connection.Ftp.UseFtpOverSsh = chkUseFtpOverSsh.Active;
                connection.Ftp.FtpSshHost = txtSshHost.Text;
                connection.Ftp.FtpSshPort = portSSH;
                connection.Ftp.FtpSshUserName = txtSshUserName.Text;
                connection.Ftp.FtpSshPassword = txtSshPassword.Password;
                connection.Ftp.FtpSshAlwaysAskForPassword = chkAlwaysAskSshPassword.Active;
                connection.Ftp.UseSshAuthenticationAgent = chkUseSshAuthenticationAgent.Active;
            }

            // Host, user name and password are stored only while their widgets are enabled, so
            // values hidden behind a host repository or another credential source are stored as
            // empty.
            connection.Ftp.Host = txtHost.Sensitive ? txtHost.Text : string.Empty;
            connection.Ftp.Port = port;
            connection.Ftp.UserName = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
            connection.Ftp.Password = txtPassword.Sensitive ? txtPassword.Password : string.Empty;
            // The && binds tighter than ||, so the flag is true when the enabled check box is
            // ticked, or whenever the password is empty. For example, with the box unticked and
            // the password blank, true is stored.
            connection.Ftp.AlwaysAskForPassword = chkAlwaysAskPassword.Active && chkAlwaysAskPassword.Sensitive ||
                txtPassword.Password == string.Empty;
            connection.Ftp.Directory = txtStartLocation.Text;
            connection.Ftp.ShowFilesInTreeView = chkShowFilesInTreeView.Active;
            connection.Ftp.SecurityType = GetSecurityType();

            // Without a security type, TLS, SSL and secure transfers are stored as false whatever
            // their boxes show. The clear-command-channel box is stored as shown in both branches.
            if (GetSecurityType() != FtpSecurityType.None)
            {
                connection.Ftp.TLS = chkTLS.Active;
                connection.Ftp.SSL = chkSSL.Active;
                connection.Ftp.ClearCommandChannel = chkClearCommandChannel.Active;
                connection.Ftp.SecureTransfers = chkSecureTransfers.Active;
            }
            else
            {
                connection.Ftp.TLS = false;
                connection.Ftp.SSL = false;
                connection.Ftp.ClearCommandChannel = chkClearCommandChannel.Active;
                connection.Ftp.SecureTransfers = false;
            }

            connection.Ftp.CommandReplyLogEnabled = chkShowLogs.Active;
            // Convert.ToInt32 rounds the spin button's double value to the nearest integer; for
            // example, 2.0 gives 2.
            connection.Ftp.VerboseLevel = Convert.ToInt32(sbVerbose.Value);
            connection.Ftp.LogToFile = chkLogToFile.Active;
            // The log path is stored only when logging to a file is on; otherwise it is cleared.
            connection.Ftp.LogPath = chkLogToFile.Active ? txtLogPath.Text : string.Empty;
            connection.Ftp.PassiveMode = chkPassiveMode.Active;

            // Copies the child view's current key choice, which may differ from the key that
            // ToDataPrivateKey loaded.
            SavePrivateKey(privateKeySettingsView.PrivateKey);

            connection.Ftp.ShowLocalFiles = chkShowLocalFiles.Active;
            connection.Ftp.LocalPath = txtLocalPath.Text;

            // Writes back the values held in the fields that have no widget on this page.
            SaveRebexFTPSettings();

            return true;
        }

        /// <summary>
        /// Writes every key field, including the connection-level PrivateKeyConnectionID, so fields
        /// that the chosen key type left empty overwrite earlier values.
        /// </summary>
        private void SavePrivateKey(DataPrivateKey privateKey)
        {
            connection.PrivateKeyConnectionID = privateKey.PrivateKeyConnectionID;
            connection.Ftp.PrivateKeyType = privateKey.PrivateKeyType;
            connection.Ftp.PrivateKeyPassPhrase = privateKey.PrivateKeyPassPhrase;
            connection.Ftp.PrivateKeyPromptForPassPhrase = privateKey.PrivateKeyPromptForPassPhrase;
            connection.Ftp.PrivateKeyFileName = privateKey.PrivateKeyFileName;
            connection.Ftp.PrivateKeyData = privateKey.PrivateKeyData;
        }

        private void SaveRebexFTPSettings()
        {
            connection.Ftp.MaxDownloadSpeed = maxDownloadSpeed;
            connection.Ftp.MaxUploadSpeed = maxUploadSpeed;
            connection.Ftp.UseLargeBuffers = useLargeBuffers;
            connection.Ftp.AllowCopy = allowCopy;
            connection.Ftp.ModeZ = modez;
            connection.Ftp.LoggingLevel = loggingLevel;
            connection.Ftp.Timeout = timeout;
            connection.Ftp.Anonymous = anonymous;
            connection.Ftp.TransferType = transferType;
            connection.Ftp.AllowedSuite = ftpAllowedSuite;
            connection.Ftp.CertificatePath = certificatePath;
        }

        /// <summary>
        /// Fills every widget from connection.Ftp and adds the two child views to their boxes. It
        /// runs once, from the constructor, before SetControlStates.
        /// </summary>
        private void LoadSettings()
        {
            txtHost.Text = connection.Ftp.Host;
            // A new entry keeps 0, which stands for the default port: the page starts from that port.
            port = connection.Ftp.Port > 0 ? connection.Ftp.Port : DEFAULT_PORT;

            // Unlike the proxy and SSH ports, the main port label is always set to the number
            // here, for example 21 for a new entry.
            butPort.Label = port.ToString();

            txtUsername.Text = connection.Ftp.UserName;
            txtPassword.Password = connection.Ftp.Password;
            lblPasswordAgoValue.Text = connection.PasswordAgoLabel;
            // The password age label appears only when a password is stored.
            lblPasswordAgoValue.Visible = !string.IsNullOrEmpty(txtPassword.Password);
            chkAlwaysAskPassword.Active = connection.Ftp.AlwaysAskForPassword;
            txtStartLocation.Text = connection.Ftp.Directory;
            chkShowFilesInTreeView.Active = connection.Ftp.ShowFilesInTreeView;
            // Selects the stored security type in the combo. GetSecurityType, used by
            // SetControlStates and Save, reads that selection back.
            FillSecurityType();
            chkTLS.Active = connection.Ftp.TLS;
            chkSSL.Active = connection.Ftp.SSL;
            chkClearCommandChannel.Active = connection.Ftp.ClearCommandChannel;
            chkSecureTransfers.Active = connection.Ftp.SecureTransfers;

            chkUseProxy.Active = connection.Ftp.UseProxy;
            txtProxyUrl.Text = connection.Ftp.ProxyUrl;
            chkBypassProxyOnLocal.Active = connection.Ftp.ProxyBypassOnLocal;
            portProxy = connection.Ftp.ProxyPort;

            // The label is replaced only when the port differs from 0, so a proxy port of 0 keeps
            // the layout's default text while portProxy still holds 0 for Save.
            if (portProxy != DEFAULT_PROXY_PORT)
            {
                butProxyPort.Label = connection.Ftp.ProxyPort.ToString();
            }

            txtProxyUserName.Text = connection.Ftp.ProxyUserName;
            txtProxyDomain.Text = connection.Ftp.ProxyDomain;
            txtProxyPassword.Password = connection.Ftp.ProxyPassword;

            chkUseFtpOverSsh.Active = connection.Ftp.UseFtpOverSsh;
            txtSshHost.Text = connection.Ftp.FtpSshHost;
            portSSH = connection.Ftp.FtpSshPort;

            // A stored port of 22 keeps the default label text; for example, a port of 2222 shows
            // "2222".
            if (portSSH != DEFAULT_SSH_PORT)
            {
                butSshPort.Label = connection.Ftp.FtpSshPort.ToString();
            }

            txtSshUserName.Text = connection.Ftp.FtpSshUserName;
            txtSshPassword.Password = connection.Ftp.FtpSshPassword;
            chkAlwaysAskSshPassword.Active = connection.Ftp.FtpSshAlwaysAskForPassword;
            chkUseSshAuthenticationAgent.Active = connection.Ftp.UseSshAuthenticationAgent;
            // The note's visibility is set afterwards by SetControlStates, from the agent check
            // box.
            boxInfoText.Add(infoTextViewPrivateKey);

            chkShowLogs.Active = connection.Ftp.CommandReplyLogEnabled;
            sbVerbose.Value = connection.Ftp.VerboseLevel;
            chkLogToFile.Active = connection.Ftp.LogToFile;
            txtLogPath.Text = connection.Ftp.LogPath;
            chkPassiveMode.Active = connection.Ftp.PassiveMode;

            boxPrivateKey.Add(privateKeySettingsView);
            // The key view is attached to its box before it loads the key built from the
            // connection's stored fields.
            privateKeySettingsView.LoadPrivateKey(ToDataPrivateKey(), connection);

            // Selects the stored proxy type; GetProxyType reads it back in Save.
            FillProxyType();

            chkShowLocalFiles.Active = connection.Ftp.ShowLocalFiles;
            txtLocalPath.Text = connection.Ftp.LocalPath;

            LoadRebexFTPSettings();
        }

        /// <summary>
        /// Copies the settings that have no widgets into fields, so Save can write them back
        /// unchanged.
        /// </summary>
        private void LoadRebexFTPSettings()
        {
            maxDownloadSpeed = connection.Ftp.MaxDownloadSpeed;
            maxUploadSpeed = connection.Ftp.MaxUploadSpeed;
            useLargeBuffers = connection.Ftp.UseLargeBuffers;
            allowCopy = connection.Ftp.AllowCopy;
            modez = connection.Ftp.ModeZ;
            loggingLevel = connection.Ftp.LoggingLevel;
            timeout = connection.Ftp.Timeout;
            anonymous = connection.Ftp.Anonymous;
            transferType = connection.Ftp.TransferType;
            ftpAllowedSuite = connection.Ftp.AllowedSuite;
            certificatePath = connection.Ftp.CertificatePath;
        }

        /// <summary>
        /// Builds the key handed to the key view from connection.Ftp, keeping only the fields the
        /// stored key type uses and blanking the rest. The passphrase is passed only for file and
        /// data keys that do not prompt for it. For example, FromFile with prompting on gives the
        /// file name and an empty passphrase.
        /// </summary>
        private DataPrivateKey ToDataPrivateKey()
        {
            DataPrivateKey dataPrivateKey = new DataPrivateKey();
            dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
            dataPrivateKey.PrivateKeyType = connection.Ftp.PrivateKeyType;

            // A key type not matched below keeps only its type and the empty passphrase set above.
            switch (dataPrivateKey.PrivateKeyType)
            {
                case PrivateKeyType.None:
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.None;
                    dataPrivateKey.PrivateKeyConnectionID = string.Empty;
                    dataPrivateKey.PrivateKeyFileName = string.Empty;
                    dataPrivateKey.PrivateKeyData = string.Empty;
                    dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
                    break;

                case PrivateKeyType.FromFile:
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.FromFile;
                    dataPrivateKey.PrivateKeyConnectionID = string.Empty;
                    dataPrivateKey.PrivateKeyFileName = connection.Ftp.PrivateKeyFileName;
                    dataPrivateKey.PrivateKeyData = string.Empty;
                    dataPrivateKey.PrivateKeyPromptForPassPhrase = connection.Ftp.PrivateKeyPromptForPassPhrase;
                    dataPrivateKey.PrivateKeyPassPhrase =
                        !connection.Ftp.PrivateKeyPromptForPassPhrase ? connection.Ftp.PrivateKeyPassPhrase : string.Empty;
                    break;

                case PrivateKeyType.FromData:
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.FromData;
                    dataPrivateKey.PrivateKeyConnectionID = string.Empty;
                    dataPrivateKey.PrivateKeyFileName = connection.Ftp.PrivateKeyFileName;
                    dataPrivateKey.PrivateKeyData = connection.Ftp.PrivateKeyData;
                    dataPrivateKey.PrivateKeyPromptForPassPhrase = connection.Ftp.PrivateKeyPromptForPassPhrase;
                    dataPrivateKey.PrivateKeyPassPhrase =
                        !connection.Ftp.PrivateKeyPromptForPassPhrase ? connection.Ftp.PrivateKeyPassPhrase : string.Empty;
                    break;

                // This case and the last export case are the only ones that pass the
                // connection-level PrivateKeyConnectionID to the key view.
                case PrivateKeyType.FromID:
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.FromID;
                    dataPrivateKey.PrivateKeyConnectionID = connection.PrivateKeyConnectionID;
                    dataPrivateKey.PrivateKeyFileName = string.Empty;
                    dataPrivateKey.PrivateKeyData = string.Empty;
                    dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
                    break;

                case PrivateKeyType.OnePasswordExport:
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.OnePasswordExport;
                    dataPrivateKey.PrivateKeyConnectionID = string.Empty;
                    dataPrivateKey.PrivateKeyFileName = string.Empty;
                    dataPrivateKey.PrivateKeyData = string.Empty;
                    dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
                    break;

                case PrivateKeyType.KeeperExport:
                    dataPrivateKey.PrivateKeyType = PrivateKeyType.KeeperExport;
                    dataPrivateKey.PrivateKeyConnectionID = connection.PrivateKeyConnectionID;
                    dataPrivateKey.PrivateKeyFileName = string.Empty;
                    dataPrivateKey.PrivateKeyData = string.Empty;
                    dataPrivateKey.PrivateKeyPassPhrase = string.Empty;
                    break;
            }

            return dataPrivateKey;
        }

        /// <summary>
        /// Fills the combo with localized FtpSecurityType values and selects the one equal to the
        /// stored type.
        /// </summary>
        private void FillSecurityType()
        {
            EnumHelper.PopulateLocalized<FtpSecurityType>(cbSecurityType, value => value == connection.Ftp.SecurityType);
        }

        private void FillProxyType()
        {
            EnumHelper.PopulateLocalized<FtpProxyType>(cbProxyType, value => value == connection.Ftp.ProxyType);
        }

        /// <summary>
        /// Returns None when no row is active, for example before the combo is filled. Otherwise it
        /// casts the value stored in model column 1.
        /// </summary>
        private FtpSecurityType GetSecurityType()
        {
            if (!cbSecurityType.GetActiveIter(out TreeIter iter))
            {
                return FtpSecurityType.None;
            }

            return (FtpSecurityType) cbSecurityType.Model.GetValue(iter, 1);
        }

        /// <summary>
        /// Falls back to Http when no row is active, which is the same type Save stores when the
        /// proxy is off.
        /// </summary>
        private FtpProxyType GetProxyType()
        {
            if (!cbProxyType.GetActiveIter(out TreeIter iter))
            {
                return FtpProxyType.Http;
            }

            return (FtpProxyType) cbProxyType.Model.GetValue(iter, 1);
        }

        /// <summary>
        /// Starts in the user's home folder. A cancelled dialog or a blank selection leaves
        /// txtLocalPath unchanged, and the dialog is destroyed on every path before the states are
        /// refreshed.
        /// </summary>
        private void OnBrowse(object sender, EventArgs args)
        {
            FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                FileChooserAction.SelectFolder, UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Ok);

            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            if (dialog.Run() == (int) ResponseType.Ok)
            {
                if (!string.IsNullOrWhiteSpace(dialog.Filename))
                {
                    txtLocalPath.Text = dialog.Filename;
                }
            }

            dialog.Destroy();
            SetControlStates();
        }

        private void OnBrowseLogPath(object sender, EventArgs args)
        {
            // Each extension in LOG_FILTER becomes a pattern on a single filter; an entry x
            // becomes *.x.
            string[] filters = FilterConsts.LOG_FILTER.ToArray();

            FileChooserDialog dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Accept) {Filter = new FileFilter()};

            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            Array.ForEach(filters, ext => dialog.Filter.AddPattern("*." + ext));

            // This dialog was built with Accept as its open response, so Accept is compared here,
            // unlike the Ok used by OnBrowse.
            if (dialog.Run() == (int) ResponseType.Accept)
            {
                if (!string.IsNullOrWhiteSpace(dialog.Filename))
                {
                    txtLogPath.Text = dialog.Filename;
                }
            }

            dialog.Destroy();
            SetControlStates();
        }

        /// <summary>
        /// This handler and the toggle handlers below only re-run SetControlStates, which
        /// recomputes every dependent state from the current boxes.
        /// </summary>
        private void OnAlwaysAskPassword(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnSecurityTypeChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnUseProxy(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnUseFtpOverSsh(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnAlwaysAskSshPassword(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnUseSshAuthenticationAgent(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnShowLocalFiles(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnLogToFile(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnShowLogs(object sender, EventArgs args)
        {
            SetControlStates();
        }

        /// <summary>
        /// Shared by butHost and butSshHost. The sender decides which entry receives the selected
        /// name, and an empty selection changes nothing.
        /// </summary>
        private void OnBrowseHosts(object sender, EventArgs args)
        {
            string name = UIService.SelectHost();

            if (!string.IsNullOrEmpty(name))
            {
                if (sender == butHost)
                {
                    txtHost.Text = name;
                }

                if (sender == butSshHost)
                {
                    txtSshHost.Text = name;
                }
            }
        }

        /// <summary>
        /// Shared by the three generator buttons. The current value is passed in an array, and a
        /// result of -1 keeps it. The label shows the translated default text when the value equals
        /// the default; for example, a generated 2121 shows "2121", while 21 shows the default
        /// text.
        /// </summary>
        private void OnPortGenerator(object sender, EventArgs args)
        {
            if (sender == butPortGenerator)
            {
                var generatedPort = UIService.GeneratePort(new[] { port });
                port = generatedPort == -1 ? port : generatedPort;
                butPort.Label = port == DEFAULT_PORT
                    ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture)
                    : port.ToString();
            }

            if (sender == butProxyPortGenerator)
            {
                var generatedPort = UIService.GeneratePort(new[] { portProxy });
                portProxy = generatedPort == -1 ? portProxy : generatedPort;
                // The proxy default is compared as the literal 0, the same value as
                // DEFAULT_PROXY_PORT.
                butProxyPort.Label = portProxy == 0
                    ? LocalizationManager.Source.GetTranslationWithNull(butProxyPort.Name, LocalizationManager.UICulture)
                    : portProxy.ToString();
            }

            if (sender == butSshPortGenerator)
            {
                var generatedPort = UIService.GeneratePort(new[] { portSSH });
                portSSH = generatedPort == -1 ? portSSH : generatedPort;
                butSshPort.Label = portSSH == DEFAULT_SSH_PORT
                    ? LocalizationManager.Source.GetTranslationWithNull(butSshPort.Name, LocalizationManager.UICulture)
                    : portSSH.ToString();
            }
        }

        /// <summary>
        /// Opens a port window seeded with the default and the current value. Apply stores the
        /// chosen port, Accept resets to the window's default port, and any other response leaves
        /// the port as it was. The window is destroyed after each run.
        /// </summary>
        private void OnSelectPort(object sender, EventArgs args)
        {
            if (sender == butPort)
                {
                    // Only the main port falls back to the number when no translation exists; the
                    // proxy and SSH texts below have no such fallback.
                    string  defaultPortText = 
                        LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) ?? DEFAULT_PORT.ToString();

                    var portSelectionWindow = new PortSelectionWindow(DEFAULT_PORT, port);
                    var response = portSelectionWindow.Run();

                    if (response == (int) Gtk.ResponseType.Apply)
                    {
                        port = portSelectionWindow.Port;
                        butPort.Label = port == DEFAULT_PORT ? defaultPortText : port.ToString();
                    }
                    else if (response == (int) Gtk.ResponseType.Accept)
                    {
                        port = portSelectionWindow.DefaultPort;
                        butPort.Label = defaultPortText;
                    }

                    portSelectionWindow.Destroy();
                }

            if (sender == butProxyPort)
            {
                string defaultPortText =
                    LocalizationManager.Source.GetTranslationWithNull(butProxyPort.Name, LocalizationManager.UICulture);

                var portSelectionWindow = new PortSelectionWindow(0, portProxy);
                var response = portSelectionWindow.Run();

                if (response == (int) Gtk.ResponseType.Apply)
                {
                    portProxy = portSelectionWindow.Port;
                    butProxyPort.Label = portProxy == DEFAULT_PROXY_PORT ? defaultPortText : portProxy.ToString();
                }
                else if (response == (int) Gtk.ResponseType.Accept)
                {
                    portProxy = portSelectionWindow.DefaultPort;
                    butProxyPort.Label = defaultPortText;
                }

                portSelectionWindow.Destroy();
            }

            if (sender == butSshPort)
            {
                string defaultPortText =
                    LocalizationManager.Source.GetTranslationWithNull(butSshPort.Name, LocalizationManager.UICulture);

                var portSelectionWindow = new PortSelectionWindow(DEFAULT_SSH_PORT, portSSH);
                var response = portSelectionWindow.Run();

                if (response == (int) Gtk.ResponseType.Apply)
                {
                    portSSH = portSelectionWindow.Port;
                    butSshPort.Label = portSSH == DEFAULT_SSH_PORT ? defaultPortText : portSSH.ToString();
                }
                else if (response == (int) Gtk.ResponseType.Accept)
                {
                    portSSH = portSelectionWindow.DefaultPort;
                    butSshPort.Label = defaultPortText;
                }

                portSelectionWindow.Destroy();
            }
        }

        /// <summary>
        /// The generator dialog opens before the sender is checked. An empty result keeps the
        /// current password of the matching entry.
        /// </summary>
        private void OnShowPasswordGenerator(object sender, EventArgs args)
        {
            var generatedPassword = UIManager.ShowPasswordGenerator();

            if (sender == butPasswordGenerator)
            {
                txtPassword.Password = !string.IsNullOrEmpty(generatedPassword)
                    ? generatedPassword
                    : txtPassword.Password;
            }

            if (sender == butProxyPasswordGenerator)
            {
                txtProxyPassword.Password = !string.IsNullOrEmpty(generatedPassword)
                    ? generatedPassword
                    : txtProxyPassword.Password;
            }

            if (sender == butSshPasswordGenerator)
            {
                txtSshPassword.Password = !string.IsNullOrEmpty(generatedPassword)
                    ? generatedPassword
                    : txtSshPassword.Password;
            }
        }

        /// <summary>
        /// Publishes each host edit under the Connection.Host name, so pages that listen through
        /// OptionChangeManager can react.
        /// </summary>
        private void OnHostChanged(object sender, EventArgs args)
        {
            OptionChangeManager.SignalChanges(this, nameof(Connection.Host), txtHost.Text);
        }

        /// <summary>
        /// Recomputes enabled and visible states from the current widgets. It keeps no state of its
        /// own, so any handler may call it again at any time.
        /// </summary>
        private void SetControlStates()
        {
            // The password entry is enabled only when the data source allows shared passwords and
            // the always-ask box is clear; the label, reveal button and generator button follow
            // it.
            txtPassword.Sensitive = !ConnectionManager.DataSourceSettings.DisableSharedPassword && !chkAlwaysAskPassword.Active;
            lblPassword.Sensitive = butRevealPassword.Sensitive = butPasswordGenerator.Sensitive = txtPassword.Sensitive;

            infoTextViewPrivateKey.Visible = chkUseSshAuthenticationAgent.Active;

            // The security fields are disabled while the combo shows None or has nothing selected.
            var securityTypeFTP = GetSecurityType();
            var hasNoSecurity = securityTypeFTP == FtpSecurityType.None;
            lblAllowedProtocol.Sensitive = chkSecureTransfers.Sensitive = !hasNoSecurity;
            chkTLS.Sensitive = chkSSL.Sensitive = chkClearCommandChannel.Sensitive = !hasNoSecurity;

            // The proxy grid is hidden, not just disabled, while the proxy is off.
            gridProxy.Visible = chkUseProxy.Active;

            boxSsh.Sensitive = chkUseFtpOverSsh.Active;

            // The SSH password widgets are greyed out while always-ask is set. They sit inside
            // boxSsh, which is itself disabled when SSH is off.
            txtSshPassword.Sensitive = lblSshPassword.Sensitive = butRevealSshPassword.Sensitive =
                butSshPasswordGenerator.Sensitive = !chkAlwaysAskSshPassword.Active;

            // The verbose level and file logging controls are shown only while logs are on. For
            // example, with logs on and log-to-file off, txtLogPath is shown but disabled.
            lblVerbose.Visible = sbVerbose.Visible = chkLogToFile.Visible =
                txtLogPath.Visible = butBrowseLogPath.Visible = chkShowLogs.Active;
            txtLogPath.Sensitive = butBrowseLogPath.Sensitive = chkLogToFile.Active && chkShowLogs.Active;

            // The local path widgets are enabled only while local files are shown.
            lblLocalPath.Sensitive = txtLocalPath.Sensitive = butBrowse.Sensitive =
                chkShowLocalFiles.Active;
        }
    }
}
