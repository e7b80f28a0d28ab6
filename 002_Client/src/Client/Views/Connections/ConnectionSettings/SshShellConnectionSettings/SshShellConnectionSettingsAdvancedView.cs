/*
 * Shows and edits the advanced terminal options of an SSH shell connection. The private
 * constructor loads the widgets from a GTK builder, lets Autoconnect bind the Builder.Object
 * fields and translates the labels. It then copies connection.Terminal into the controls through
 * LoadSettings. Save runs the reverse path, reading each control back into connection.Terminal.
 * The toggle and change handlers keep dependent controls enabled or visible as the user edits, and
 * every combo box keeps its enum value in the same list column, read through COMBOBOX_INDEX_VALUE.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Views.Connections.ConnectionSettings.SshShellConnectionSettings
{
    public class SshShellConnectionSettingsAdvancedView : BaseSshShellConnectionSettingsView
    {
        /// <summary>
        /// Column of each combo's list store that holds the enum value cast back in Save and
        /// CurrentLogMode.
        /// </summary>
        private const int COMBOBOX_INDEX_VALUE = 1;

        #region members

        [Builder.Object] private readonly ComboBox cbInternetProtocol;
        [Builder.Object] private readonly ListStore internetProtocolStore;
        [Builder.Object] private readonly ComboBox cbInteractiveAuthentication;
        [Builder.Object] private readonly ListStore interactiveAuthenticationStore;
        [Builder.Object] private readonly SpinButton spinVerbose;
        [Builder.Object] private readonly CheckButton ckbCloseOnDisconnectOrError;
        [Builder.Object] private readonly CheckButton ckbEnableTCPKeepalives;
        [Builder.Object] private readonly CheckButton ckbSendKeepalivePings;
        [Builder.Object] private readonly SpinButton spinKeepalivePings;
        [Builder.Object] private readonly CheckButton ckbAlwaysAcceptFingerprint;
        [Builder.Object] private readonly CheckButton ckbUseSshAuthenticationAgent;
        [Builder.Object] private readonly Box boxSshAuthenticationInfo;
        [Builder.Object] private readonly CheckButton ckbAllowSshAuthenticationAgentForwarding;
        [Builder.Object] private readonly CheckButton ckbEnableLogging;
        [Builder.Object] private readonly Entry txtLogPath;
        [Builder.Object] private readonly ComboBox cbLogMode;
        [Builder.Object] private readonly ListStore logModeStore;
        [Builder.Object] private readonly Button butLogPathBrowse;
        [Builder.Object] private readonly ComboBox cbLogOverwriteMode;
        [Builder.Object] private readonly ListStore logOverwriteModeStore;

        #endregion

        /// <summary>
        /// Creates a fresh builder and hands it to the private constructor, which needs the builder
        /// to get its root widget before the base constructor runs.
        /// </summary>
        public SshShellConnectionSettingsAdvancedView(Connection connection) : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// MainWidget is fetched as a raw handle for the base constructor. Autoconnect must run
        /// before LoadSettings, because the Builder.Object fields are null until it does.
        /// </summary>
        private SshShellConnectionSettingsAdvancedView(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            LoadSettings(connection);
        }

        /// <summary>
        /// Enum value of the active log-mode row, or TerminalLogMode.None when no row is active, so
        /// the sensitivity handlers can read it at any time.
        /// </summary>
        private TerminalLogMode CurrentLogMode => cbLogMode.GetActiveIter(out var iter) ?
                                                      (TerminalLogMode)logModeStore.GetValue(iter, COMBOBOX_INDEX_VALUE) :
                                                      TerminalLogMode.None;

        public override bool Save(Connection connection)
        {
            // Checked before any field is written, so a missing log path leaves the connection
            // untouched; an empty path is accepted while logging is off.
            if (ckbEnableLogging.Active && string.IsNullOrEmpty(txtLogPath.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheLogFilePathIsRequired);
                return false;
            }

            // Each combo must have an active row. A false return from a later check comes after
            // earlier fields are already assigned: for example, a missing log mode leaves the
            // protocol, verbosity and keepalive values written.
            if (!cbInternetProtocol.GetActiveIter(out var internetProtocolIter))
            {
                return false;
            }

            connection.Terminal.InternetProtocol =
                (InternetProtocol)internetProtocolStore.GetValue(internetProtocolIter, COMBOBOX_INDEX_VALUE);

            if (!cbInteractiveAuthentication.GetActiveIter(out var interactiveAuthenticationIter))
            {
                return false;
            }

            connection.Terminal.InteractiveAuthOnTerminal =
                (DefaultBoolean)interactiveAuthenticationStore.GetValue(interactiveAuthenticationIter, COMBOBOX_INDEX_VALUE);

            connection.Terminal.VerboseLevel = spinVerbose.ValueAsInt;
            connection.Terminal.CloseOnDisconnect = ckbCloseOnDisconnectOrError.Active;

            connection.Terminal.EnableTCPKeepalives = ckbEnableTCPKeepalives.Active;
            connection.Terminal.LocallyManagedTCPKeepalive = ckbSendKeepalivePings.Active;
            // The interval is saved even when the ping checkbox is off; only the spin button's
            // sensitivity depends on that checkbox.
            connection.Terminal.TCPKeepaliveInterval = spinKeepalivePings.ValueAsInt;

            connection.Terminal.AlwaysAcceptFingerprint = ckbAlwaysAcceptFingerprint.Active;
            connection.Terminal.TryAgent = ckbUseSshAuthenticationAgent.Active;
            connection.Terminal.AllowAgentForwarding = ckbAllowSshAuthenticationAgentForwarding.Active;

            connection.Terminal.EnableLogging = ckbEnableLogging.Active;
            // The path is copied whether or not logging is enabled, so a path typed while logging
            // is off is kept.
            connection.Terminal.LogPath = txtLogPath.Text;

            if (!cbLogMode.GetActiveIter(out var logModeIter))
            {
                return false;
            }

            connection.Terminal.LogMode = (TerminalLogMode)logModeStore.GetValue(logModeIter, COMBOBOX_INDEX_VALUE);

            if (!cbLogOverwriteMode.GetActiveIter(out var logOverwriteModeIter))
            {
                return false;
            }

            connection.Terminal.LogOverwriteMode = (TerminalLogOverwriteMode)logOverwriteModeStore.GetValue(logOverwriteModeIter, COMBOBOX_INDEX_VALUE);

            return true;
        }

        private void LoadSettings(Connection connection)
        {
            // Each combo is filled from its enum, and the lambda matches the row against the value
            // stored on the connection.
            EnumHelper.PopulateLocalized<InternetProtocol>(cbInternetProtocol, x => x == connection.Terminal.InternetProtocol);
            EnumHelper.PopulateLocalized<DefaultBoolean>(cbInteractiveAuthentication, x => x == connection.Terminal.InteractiveAuthOnTerminal);
            spinVerbose.Value = connection.Terminal.VerboseLevel;
            ckbCloseOnDisconnectOrError.Active = connection.Terminal.CloseOnDisconnect;
            ckbEnableTCPKeepalives.Active = connection.Terminal.EnableTCPKeepalives;
            ckbSendKeepalivePings.Active = connection.Terminal.LocallyManagedTCPKeepalive;
            spinKeepalivePings.Value = connection.Terminal.TCPKeepaliveInterval;
            ckbAlwaysAcceptFingerprint.Active = connection.Terminal.AlwaysAcceptFingerprint;
            ckbUseSshAuthenticationAgent.Active = connection.Terminal.TryAgent;
            ckbAllowSshAuthenticationAgentForwarding.Active = connection.Terminal.AllowAgentForwarding;
            txtLogPath.Text = connection.Terminal.LogPath;
            EnumHelper.PopulateLocalized<TerminalLogMode>(cbLogMode, x => x == connection.Terminal.LogMode);
            EnumHelper.PopulateLocalized<TerminalLogOverwriteMode>(cbLogOverwriteMode, x => x == connection.Terminal.LogOverwriteMode);
            // Set last, after both log combos are filled. If this changes the check state and the
            // toggled signal reaches OnEnableLoggingToggle, that handler reads CurrentLogMode,
            // which needs the log-mode combo populated.
            ckbEnableLogging.Active = connection.Terminal.EnableLogging;
        }

        #region Events

        /// <summary>
        /// The keepalive interval is only editable while locally managed pings are ticked.
        /// </summary>
        private void OnSendKeepalivePingsToggle(object sender, EventArgs args)
        {
            spinKeepalivePings.Sensitive = ckbSendKeepalivePings.Active;
        }

        /// <summary>
        /// Shows the agent information box only while the agent option is ticked.
        /// </summary>
        private void OnUseSshAuthenticationAgentToggle(object sender, EventArgs args)
        {
            boxSshAuthenticationInfo.Visible = ckbUseSshAuthenticationAgent.Active;
        }

        /// <summary>
        /// The path entry, browse button and log-mode combo follow the logging checkbox. The
        /// overwrite combo also needs File mode, so logging on with mode None leaves it greyed out.
        /// </summary>
        private void OnEnableLoggingToggle(object sender, EventArgs args)
        {
            txtLogPath.Sensitive =
            butLogPathBrowse.Sensitive =
            cbLogMode.Sensitive =
                ckbEnableLogging.Active;

            cbLogOverwriteMode.Sensitive = ckbEnableLogging.Active && CurrentLogMode == TerminalLogMode.File;
        }

        /// <summary>
        /// Re-evaluates the overwrite combo on each log-mode change; only File mode enables it.
        /// </summary>
        private void OnLogModeChange(object sender, EventArgs args)
        {
            cbLogOverwriteMode.Sensitive = CurrentLogMode == TerminalLogMode.File;
        }

        /// <summary>
        /// Opens a file dialog in the user's profile folder. The chosen file is copied into the
        /// path entry only on Accept, and any other response leaves the entry as it was.
        /// </summary>
        private void OnLogPathBrowse(object sender, EventArgs args)
        {
            var filters = FilterConsts.LOG_FILTER;

            var chooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                                                FileChooserAction.Open, UIResources.lblCancel, ResponseType.Cancel,
                                                UIResources.lblOpen, ResponseType.Accept)
                          {
                              Filter = new FileFilter()
                          };

            chooser.SetCurrentFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile));

            // Adds one glob per extension to the single filter, so an entry ext becomes the
            // pattern *.ext.
            Array.ForEach(filters, ext => chooser.Filter.AddPattern("*." + ext));

            if (chooser.Run() == (int)ResponseType.Accept)
            {
                txtLogPath.Text = chooser.Filename;
            }

            // Reached after Run returns for every response, so the dialog is destroyed whichever
            // button was used.
            chooser.Destroy();
        }

        #endregion
    }
}
