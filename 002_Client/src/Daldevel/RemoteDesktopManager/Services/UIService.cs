/*
 * Implements the user-interface service of the GTK desktop client. The business layer calls it for
 * messages, logins, two-factor codes, entry pickers and settings windows, and gets back plain
 * values or small result objects. Many members forward straight to the static UIManager,
 * ActionManager or the main form. Most of the others build a Client.Windows window, run it
 * modally, copy what they need from it while it still exists, destroy it, and wrap the answer in
 * one of the private result classes. Prompts with no dedicated window are built from bare
 * Gtk.Dialog widgets by the private helpers PromptText, PromptLogin, SelectFromList and
 * ShowOverrideCredentials, and calls that may start off the GTK thread go through
 * ThreadManager.InvokeAndReturn. Members with no counterpart here throw NotSupportedException or
 * return a fixed value.
 */
using Core;
using Daldevel.Cloud.ApiWrapper;
using Daldevel.Drawing;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Lucid.Clients;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Aws;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Rpc;
using Daldevel.Server.ApiWrapper;
using Daldevel.Server.ApiWrapper.Models.Pam.Dto;
using Daldevel.Server.Pam.Dto;
using Daldevel.Utils;
using KeeperSecurity.Authentication;
using KeeperSecurity.Vault;
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;
using OnePasswordManagement;
using PassMan.Client.ServiceModels;
using PasswordManagerAccess.Bitwarden.Ui;
using PasswordManagerAccess.Dashlane;
using PasswordManagerAccess.LastPass;
using PasswordManagerAccess.OnePassword;
using PasswordManagerAccess.TrueKey;
using PasswordManagerAccess.ZohoVault;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using DialogResult = System.Windows.Forms.DialogResult;
using Image = Daldevel.Drawing.Image;
using IUIService = Daldevel.RemoteDesktopManager.Services.IUIService;
using Key = Gdk.Key;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using Uri = System.Uri;
using Action = System.Action;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Kernel;

#pragma warning disable 618
    /// <summary>
    /// The class's only own state is the three settable flags MainFormCreated, MainFormReady and
    /// MessageShown. Everything else it reads or changes lives in UIManager, the main form, the
    /// user settings or the other static managers, so two instances see and change the same state.
    /// </summary>
    public class UIService : IUIService, IService
    {
        /// <summary>
        /// The answer of SelectCredentialType. When Canceled is true, CredentialType and
        /// ConnectionSubType keep their default values, so callers must check Canceled before
        /// reading them.
        /// </summary>
        private class CredentialTypeResult : ICredentialTypeResult
        {
            public bool Canceled { get; set; }

            public Daldevel.RemoteDesktopManager.CredentialResolverConnectionType CredentialType { get; set; }

            public string ConnectionSubType { get; set; }
        }

        public bool AllPhasesInitialized => UIManager.AllPhasesInitialized;

        /// <summary>
        /// True while a Control key is held. The default keymap's modifier state is masked with
        /// ControlMask, so Shift or Alt held at the same time does not change the answer.
        /// </summary>
        public bool ControlPressed => (Gdk.Keymap.Default.ModifierState & (uint)Gdk.ModifierType.ControlMask) != 0;

        public Client.ITreeList CurrentTreeView
        {
            // No tree view is exposed by this client, so callers get null and must handle it.
            get { return null; }
        }

        public Daldevel.RemoteDesktopManager.Forms.IMainForm FrmMain
        {
            get
            {
                return UIManager.FrmMain;
            }
        }

        public bool Initialized
        {
            // Fixed at false; the property has no setter.
            get { return false; }
        }

        public bool IsShowGroupDetails { get { return UIManager.IsShowGroupDetails; } }

        /// <summary>
        /// MainFormCreated, MainFormReady and MessageShown are plain flags for callers to set and
        /// read. No member of this class consults them.
        /// </summary>
        public bool MainFormCreated { get; set; }

        public bool MainFormReady { get; set; }

        public bool MessageShown { get; set; }

        /// <summary>
        /// The setting is read and written through UIManager, not kept on this instance, so every
        /// UIService sees the same value.
        /// </summary>
        public bool DisablePromptGoOffline
        {
            get { return UIManager.DisablePromptGoOffline; }
            set { UIManager.DisablePromptGoOffline = value; }
        }

        public Theme Theme
        {
            get { return UIManager.Theme; }
        }

        public ViewMode ViewMode
        {
            get { return UIManager.ViewMode; }
            set { UIManager.ViewMode = value; }
        }

        /// <summary>
        /// The add-as-child window is owned by UIManager; its DialogResult is passed back
        /// unchanged.
        /// </summary>
        public DialogResult AddEntryAsChild(Business.Connection connection)
        {
            return UIManager.ShowAddEntryAsChild(connection);
        }

        public void CheckForUpdate()
        {
            ActionManager.CheckForUpdate();
        }

        /// <summary>
        /// The Duo, Google Authenticator and Yubikey configuration members pass their arguments to
        /// UIManager unchanged and return its boolean as is. The Azure MFA, email and SMS variants
        /// further down build their prompts here instead.
        /// </summary>
        public bool ConfigureDuo(TwoFactorInfo info, bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager, string userName)
        {
            return UIManager.ConfigureDuo(info, canConfigureLater, dataSource, twoFactorUsageMode, manager, userName);
        }

        public bool ConfigureDuoPreconfigured(TwoFactorInfo info, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager)
        {
            return UIManager.ConfigureDuoPreconfigured(info, dataSource, twoFactorUsageMode, manager);
        }

        public bool ConfigureGoogleAuthenticator(TwoFactorInfo info, bool canConfigureLater)
        {
            return UIManager.ConfigureGoogleAuthenticator(info, canConfigureLater);
        }

        public bool ConfigureGoogleAuthenticatorPreconfigured(TwoFactorInfo userTwoFactorInfo, string accountName = null)
        {
            return UIManager.ConfigureGoogleAuthenticatorPreconfigured(userTwoFactorInfo, accountName);
        }

        public bool ConfigureYubikey(TwoFactorInfo info, bool canConfigureLater)
        {
            return UIManager.ConfigureYubikey(info, canConfigureLater);
        }

        public bool ConfigureYubikeyPreconfigured(TwoFactorInfo userTwoFactorInfo)
        {
            return UIManager.ConfigureYubikeyPreconfigured(userTwoFactorInfo);
        }

        public void DisableSetControlStates()
        {
            UIManager.DisableSetControlStates();
        }

        public void DoPromptRefreshAllVaults()
        {
            ActionManager.DoPromptRefreshAllVaults();
        }

        /// <summary>
        /// Nothing is read back from the window after Run, so any change it makes reaches the
        /// caller only through the credentialInfo instance it was given. The finally block destroys
        /// the window even if Run throws.
        /// </summary>
        public void EditContactCredentials(CredentialInfo credentialInfo, bool isViewMode)
        {
            var window = new Client.Windows.ContactCredentialsWindow(credentialInfo, isViewMode);
            try
            {
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public void EnableSetControlStates(bool shouldSetControlStates = true)
        {
            UIManager.EnableSetControlStates(true);
        }

        public int GeneratePort(int[] excludedPorts = null, Core.IWindow window = null)
        {
            return UIManager.GeneratePort(excludedPorts);
        }

        public string GetAccessDeniedMessage(CanSaveResult result, bool includeMissingGroups = true)
        {
            return UIManager.GetAccessDeniedMessage(result, includeMissingGroups);
        }

        public string GetDropboxAccessToken(string appKey)
        {
            return UIManager.ShowDropboxAuthenticator(appKey);
        }

        public void HideWaitProgress()
        {
            UIManager.HideWaitProgress();
        }

        /// <summary>
        /// The action goes to ThreadManager.Invoke and no value comes back. Members below that need
        /// the dialog's answer use ThreadManager.InvokeAndReturn instead.
        /// </summary>
        public void Invoke(System.Action action)
        {
            ThreadManager.Invoke(action);
        }

        /// <summary>
        /// Dereferences UIManager.FrmMain directly, so it needs the main form to exist. UnlockUI is
        /// the counterpart and returns the form's own answer to Unlock.
        /// </summary>
        public void LockUI()
        {
            UIManager.FrmMain.Lock();
        }

        public bool PromptBeforeConnectionMessage(ConnectionEvents connectionEvents)
        {
            return UIManager.ShowBeforeConnectionPromptMessage(connectionEvents);
        }

        public AccessRequestEntity PromptTemporaryAccessRequestDialog(Guid connectionID, AccessRequestAction action)
        {
            var window = new Client.Windows.TemporaryAccess.TemporaryAccessRequestWindow(connectionID, action);
            try
            {
                // Ok returns the request the window built. Any other response, including closing
                // the window, returns null, and the finally block destroys the window before the
                // value reaches the caller.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.Request : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public AccessRequestEntity PromptTemporaryAccessResponseDialog(AccessRequestEntity request, AccessRequestStatus action)
        {
            var window = new Client.Windows.TemporaryAccess.TemporaryAccessResponseWindow(request, action);
            try
            {
                // Works like the request dialog above: the window's Request on Ok, null on
                // anything else.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.Request : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public void RefreshDataSources()
        {
            // Reloads the data source list of the main form, which must exist. RefreshView below
            // refreshes through UIManager with checkOnline set to true.
            UIManager.FrmMain.RefreshDataSources();
        }

        public void RefreshView()
        {
            UIManager.RefreshView(true);
        }

        public void ResetLabels()
        {

        }

        public bool RestoreApplication(Forms.IMainForm mainForm, bool forceMaximize)
        {
            return UIManager.RestoreApplication(mainForm, forceMaximize);
        }

        public Business.Connection SelectCredential()
        {
            Business.Connection connection = null;

            // The picker lists the credential and credential data entries of the current UI
            // engine, taken at the moment it opens.
            Client.Windows.Select.SelectCredentialWindow dlg = new Client.Windows.Select.SelectCredentialWindow(EngineCurrencyManager.CurrentUIEngine.CredentialsAndCredentialDataEntries, string.Empty, true, true, true);
            try
            {
                // This window confirms with Accept rather than Ok. Any other response returns null
                // at once, and the finally block still destroys the dialog before the return
                // completes.
                if (dlg.Run() == (int)Gtk.ResponseType.Accept)
                {
                    connection = dlg.SelectedConnection;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                dlg.Destroy();
            }

            return connection;
        }

        public ICredentialTypeResult SelectCredentialType()
        {
            // The add-entry window, limited to credential types, is used as the type picker. On
            // confirm, its SelectedConnection's Credentials carry the chosen type and sub type.
            var dlg = new Client.Windows.AddConnectionWindow() { AddConnectionType = AddConnectionType.Credential };
            try
            {
                // Accept is the confirming response for this window. Anything else, closing
                // included, is reported as a cancel with no type.
                if (dlg.Run() != (int)Gtk.ResponseType.Accept)
                {
                    return new CredentialTypeResult()
                    {
                        Canceled = true
                    };
                }

                return new CredentialTypeResult()
                {
                    Canceled = false,
                    CredentialType = dlg.SelectedConnection.Credentials.CredentialType,
                    ConnectionSubType = dlg.SelectedConnection.Credentials.ConnectionSubType
                };
            }
            finally
            {
                dlg.Destroy();
            }
        }

        public PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault)
        {
            var window = new Client.Windows.Select.SelectDashlaneEntryWindow(vault);
            try
            {
                // The chosen Dashlane account on Ok, null otherwise.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.SelectedAccount : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public MfaMethod SelectBitwardenMfaMethod(MfaMethod[] availableMethods)
        {
            var window = new Client.Windows.BitwardenChooseTwoFactorMethodWindow(availableMethods);
            try
            {
                // On anything but Ok, default(MfaMethod) comes back as the no-choice value.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.CurrentMethod : default(MfaMethod);
            }
            finally
            {
                window.Destroy();
            }
        }

        public DialogResult ShowCancellableWaitProgress(string message, Action action, Action cancelAction)
        {
            return UIManager.ShowCancellableWaitProgress(message, action, cancelAction);
        }

        public IGoogleDriveAuthenticationResult ShowGoogleDriveAuthentication()
        {
            var window = new Client.Windows.WaitingForGoogleDriveWindow();
            try
            {
                // The return code of Run is not checked. Success is read from the window's result
                // tuple, whose first item becomes the refresh token and the second the success
                // flag.
                window.Run();
                return new GoogleDriveAuthenticationResult()
                {
                    RefreshToken = window.GoogleDriveAuthenticationResult.Item1,
                    Success = window.GoogleDriveAuthenticationResult.Item2
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowOnePasswordMyAccountSettings()
        {
            return UIManager.ShowOnePasswordMyAccountSettings();
        }

        public bool ShowKeeperMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.KeeperMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public string SelectHost(Core.IWindow window = null)
        {
            return UIManager.SelectHost(window);
        }

        public string SelectDaldevelHubBusinessUrl(string[] urls)
        {
            // Returns an empty string for any list of URLs, without showing anything.
            return String.Empty;
        }

        public void SelectImportSessionList(Business.Connection[] connections, CsvPasswordImporter importer = null)
        {
            // The import session selection is handled by SessionMenuManager; importer may be null.
            SessionMenuManager.SelectImportSessionList(connections, importer);
        }

        public ISelectPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentialsConnection)
        {
            var psWindow = new Client.Windows.Select.SelectPasswordSafeEntryWindow(credentialsConnection.PasswordSafeDatabase);
            // This method has no try/finally; each branch destroys the window itself. On cancel
            // the result still carries a browse result built with false, so callers get a non-null
            // CredentialDynamicParameter in both cases.
            if (psWindow.Run() != (int)Gtk.ResponseType.Ok)
            {
                psWindow.Destroy();
                return new SelectPasswordSafeEntryResult()
                {
                    Canceled = true,
                    CredentialDynamicParameter = new Business.CredentialDynamicParameterBrowseResult(false)
                };
            }

            // The reader, uuid and entry name are copied out before Destroy. The password and user
            // name are then fetched through the reader after the window is gone.
            var passwordSafeReader = psWindow.PasswordSafeReader;
            var passwordSafeUuid = psWindow.PasswordSafeUuid;
            var passwordSafeName = psWindow.PasswordSafeName;

            psWindow.Destroy();

            return new SelectPasswordSafeEntryResult()
            {
                Canceled = false,
                Password = passwordSafeReader.GetPassword(passwordSafeUuid),
                Username = passwordSafeReader.GetUserName(passwordSafeUuid),
                CredentialDynamicParameter = new CredentialDynamicParameterBrowseResult(true, passwordSafeUuid, passwordSafeName)
            };
        }

        public bool ShowAzureKeyVaultMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.AzureKeyVaultMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowBitwardenMyAccountSettings()
        {
            return UIManager.ShowBitwardenMyAccountSettings();
        }

        public (bool Canceled, BackupCleanUpOptions Result) ShowSelectBackupCleanUpOption()
        {
            // The three-button dialog offers Reset as its Yes button and Delete as its No button,
            // with the localized enum texts as labels and Cancel third.
            using (var window = new Client.Windows.YesNoCancelMessageDialog(ImageResources.RibbonRDMOBackupExecuteLarge, UIResources.lblBackupHistoryEncryption, LocalizationManager.GetEnumText(BackupCleanUpOptions.Reset), LocalizationManager.GetEnumText(BackupCleanUpOptions.Delete), UIResources.butCancel, null))
            {
                var result = (Gtk.ResponseType)window.Run();
                // Destroy runs before the response is interpreted. The using block then disposes
                // the window when the method returns.
                window.Destroy();

                // No maps to Delete and Yes to Reset. Any other response, Cancel or closing the
                // window, returns Canceled true, with Reset only as a filler value the caller
                // should ignore.
                if (result == Gtk.ResponseType.No)
                {
                    return (false, BackupCleanUpOptions.Delete);
                }
                else if (result == Gtk.ResponseType.Yes)
                {
                    return (false, BackupCleanUpOptions.Reset);
                }

                return (true, BackupCleanUpOptions.Reset);
            }
        }

        public ISelectBitwardenPasswordEntryResult ShowSelectBitwardenEntry()
        {
            var window = new Client.Windows.Select.SelectBitwardenEntryWindow();
            try
            {
                // Ok wraps the window's SelectedAccount with Canceled false. Any other response
                // returns a null account with Canceled true.
                return window.Run() == (int)Gtk.ResponseType.Ok ? new SelectedBitWardenEntry() { SelectedAccount = window.SelectedAccount, Canceled = false } : new SelectedBitWardenEntry() { SelectedAccount = null, Canceled = true };
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowKasperskyMyAccountSettings()
        {
            return UIManager.ShowKasperskyMyAccountSettings();
        }

        public DialogResult ShowCompareView(string html)
        {
            var window = new Client.Windows.CompareWindow(html);
            try
            {
                // Only Ok maps to DialogResult.OK; every other response, closing included, becomes
                // Cancel.
                return window.Run() == (int)Gtk.ResponseType.Ok ? DialogResult.OK : DialogResult.Cancel;
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowConfirmationMessage(string message, bool defaultYesButton = false, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Question)
        {
            return UIManager.ShowConfirmationMessage(message, defaultYesButton, messageBoxIcon);
        }

        public bool ShowConnectionAlreadyOpenedConfirmation(Business.Connection connection, string userName, string databaseUsername, string connectionUser, string computerName, string openedSince, string comment, string session)
        {
            return UIManager.ShowConnectionAlreadyOpenedConfirmation(connection, userName, databaseUsername, connectionUser, computerName, openedSince, comment, session);
        }

        public IConnectionEditorResult ShowConnectionEditor(IConnectionEditorParameters connectionEditorParameters)
        {
            // Parameters that are not the concrete ConnectionEditorParameters type are not edited:
            // the result reports Edited false without opening anything.
            if (!(connectionEditorParameters is ConnectionEditorParameters parameters))
            {
                return new ConnectionEditorResult() { Edited = false };
            }

            // ActionManager opens the editor; only an OK result counts as an edit.
            var result = ActionManager.ShowConnectionEditor(parameters);

            return new ConnectionEditorResult()
            {
                Edited = result == DialogResult.OK
            };
        }

        public (string logComment, string logTicket) ShowConnectionLogCloseConnectionCommentView(string connectionName, DateTime startDate, string logTicketNumber, bool commentIsRequired, bool ticketNumberIsRequired)
        {
            // The tuple from UIManager is returned unchanged; the first item is the comment and
            // the second the ticket.
            return UIManager.ShowConnectionLogCloseConnectionCommentView(connectionName, startDate, logTicketNumber, commentIsRequired, ticketNumberIsRequired);
        }

        public void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog)
        {
            UIManager.ShowConnectionLogClosePrompt(connectionLog);
        }

        public void ShowConnectionLogEntryView(ConnectionLogEntity connectionLogRow)
        {
            var window = new Client.Windows.ConnectionLogEntryWindow(connectionLogRow);
            try
            {
                // The log row is only displayed; nothing is read back after Run.
                window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string connectionName, bool commentIsRequired, bool ticketNumberIsRequired, bool isOpenCredentialComment = false)
        {
            return UIManager.ShowConnectionLogOpenConnectionCommentView(connectionName, commentIsRequired, ticketNumberIsRequired, isOpenCredentialComment);
        }

        public void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog)
        {
            UIManager.ShowConnectionLogOpenPrompt(connectionLog);
        }

        public bool ShowCyberArkAimMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.CyberArkAimMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowCyberArkMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.CyberArkMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public IDashlaneLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType)
        {
            var window = new Client.Windows.Login.DashlaneValidationCodeWindow(passcodeType);
            try
            {
                // There are three outcomes. Ok returns the token and the remember choice. Reject
                // asks the caller to try again (Retry true, no token). Any other response is a
                // cancel.
                var result = (Gtk.ResponseType)window.Run();

                if (result == Gtk.ResponseType.Ok)
                {
                    return new DashlaneLoginResult()
                    {
                        Result = window.Token,
                        Remember = window.RememberMe
                    };
                }
                else if (result == Gtk.ResponseType.Reject)
                {
                    return new DashlaneLoginResult()
                    {
                        Retry = true
                    };
                }

                return new DashlaneLoginResult()
                {
                    Canceled = true
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowDashlaneMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.DashlaneMyAccountSettingsWindow();
            try
            {
                // Like the other account settings windows, this returns true only for Ok. Whatever
                // the window saves, it saves on its own before closing.
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource)
        {
            var window = new Client.Windows.DiagnoseMCDFOfflineCacheWindow() { DataSource = dataSource };
            window.Run();
            window.Destroy();
        }

        public void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache)
        {
            var window = new Client.Windows.DiagnoseSQLiteOfflineCacheWindow() { DataSource = dataSource, Cache = cache };
            window.Run();
            window.Destroy();
        }

        public DialogResult ShowWaitingForDropBox()
        {
            var window = new Client.Windows.WaitingForDropboxWindow();
            try
            {
                // Ok maps to OK and anything else to Cancel; the caller decides what to do while
                // Dropbox authorization is pending.
                return window.Run() == (int)Gtk.ResponseType.Ok ? DialogResult.OK : DialogResult.Cancel;
            }
            finally
            {
                window.Destroy();
            }
        }

        public DialogResult ShowWaitingForLucid()
        {
            // A sign-in may be started off the GTK thread (the offline cache's save asks for the user).
            return ThreadManager.InvokeAndReturn(() =>
            {
                // The window is created inside the lambda, so it is built by the same delegate
                // that runs it, and InvokeAndReturn hands its OK or Cancel back to the caller's
                // thread.
                var window = new Client.Windows.WaitingForLucidWindow();
                try
                {
                    return window.Run() == (int)Gtk.ResponseType.Ok ? DialogResult.OK : DialogResult.Cancel;
                }
                finally
                {
                    window.Destroy();
                }
            });
        }

        public bool ShowDPSMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.DPSMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The buttons are shown in list order, and UIManager answers with the clicked button's
        /// index. The list therefore serves both as the button labels and as the lookup table for
        /// the result.
        /// </summary>
        public DuplicateAction ShowDuplicateActionMessage(string message, bool addAllOptions)
        {
            var options = new List<Tuple<string, DuplicateAction>>();
            options.Add(new Tuple<string, DuplicateAction>(UIResources.butCancel, DuplicateAction.Cancel));
            options.Add(new Tuple<string, DuplicateAction>(UIResources.butIgnore, DuplicateAction.Ignore));
            options.Add(new Tuple<string, DuplicateAction>(UIResources.butAdd, DuplicateAction.Add));

            // With addAllOptions false, the list is Cancel, Ignore, Add, Overwrite, so index 3 is
            // Overwrite. With it true, each all-variant is slotted right after its single form:
            // Cancel, Ignore, Add, Add all, Overwrite, Overwrite all, so index 3 becomes AddAll.
            if (addAllOptions)
            {
                options.Add(new Tuple<string, DuplicateAction>(UIResources.butAddAll, DuplicateAction.AddAll));
            }

            options.Add(new Tuple<string, DuplicateAction>(UIResources.butOverwrite, DuplicateAction.Overwrite));

            if (addAllOptions)
            {
                options.Add(new Tuple<string, DuplicateAction>(UIResources.butOverwriteAll, DuplicateAction.OverwriteAll));
            }

            int index = UIManager.ShowActionsMessage(ImageResources.RibbonInformationLarge, message, options.Select(option => option.Item1).ToArray());

            // The index is used as is. It must fall inside the list, or the indexer throws
            // ArgumentOutOfRangeException.
            return options[index].Item2;
        }

        public IConnectionLogResult ShowEditConnectionLogNote(ConnectionLogEntity connectionLog)
        {
            // A null log is treated as a cancel, without opening anything.
            if (connectionLog == null)
            {
                return new ConnectionLogResult()
                {
                    Canceled = true
                };
            }

            // The note window opens on the stored comment. On Ok the edited text comes back as
            // Message, while TicketNumber stays null.
            var dialog = new Client.Windows.ConnectionLogNoteWindow(false);
            dialog.Message = connectionLog.Comment;

            try
            {
                if (dialog.Run() == (int)Gtk.ResponseType.Ok)
                {
                    return new ConnectionLogResult()
                    {
                        Canceled = false,
                        Message = dialog.Message
                    };
                }

                return new ConnectionLogResult()
                {
                    Canceled = true
                };
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public IConnectionLogResult ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog)
        {
            return UIManager.ShowEditConnectionLogOpenConnectionComment(connectionLog);
        }

        public bool ShowErrorDetailMessage(Exception exception)
        {
            return UIManager.ShowErrorDetailMessage(exception);
        }

        public bool ShowErrorMessage(string message, string informativeText, bool direct = false)
        {
            // Each ShowErrorMessage overload maps to the UIManager call that takes the message,
            // the informative text (null when there is none) and the owning window when one is
            // given.
            return UIManager.ShowErrorMessage(message, informativeText);
        }

        public bool ShowErrorMessage(string message, bool direct = false)
        {
            return UIManager.ShowErrorMessage(message);
        }

        public bool ShowErrorMessage(string message, Core.IWindow inWindow, bool direct = false)
        {
            return UIManager.ShowErrorMessage(message, null, inWindow);
        }

        public bool ShowErrorMessage(string message, string informativeText, Core.IWindow inWindow, bool direct = false)
        {
            return UIManager.ShowErrorMessage(message, informativeText, inWindow);
        }

        public bool ShowExpiredSubscriptionMessage()
        {
            return UIManager.ShowExpiredSubscriptionMessage();
        }

        public bool ShowFeatureNotSupported()
        {
            return UIManager.ShowFeatureNotSupported();
        }

        public bool ShowFeatureNotSupported(string message)
        {
            return UIManager.ShowFeatureNotSupported(message);
        }

        public bool ShowFeatureNotSupported(string message, bool downloadPreviousVersion)
        {
            return UIManager.ShowFeatureNotSupported(message);
        }

        public FileExistsResult ShowFileExists(string filename, params FileExistsResult[] exclude)
        {
            // The file-exists choice comes from UIManager; exclude lists the answers that should
            // not be offered.
            return UIManager.ShowFileExists(filename, exclude);
        }

        public bool ShowFreeRegistration()
        {
            return UIManager.ShowFreeRegistration();
        }

        public ISharePasswordResult ShowGoogleAuthenticatorLogin(string account)
        {
            return UIManager.ShowGoogleAuthenticatorLogin(account);
        }

        public IHubOfflinePasswordResult ShowHubOfflinePassword(EncryptionContext lucidEncryptionContext)
        {
            return UIManager.ShowHubOfflinePassword(lucidEncryptionContext);
        }

        public IPasscodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode? mode, bool rememberMeVisible = true)
        {
            // mode may be null. ShowPasswordManagerAccessOOB2FA, ShowOnePasswordTwoFactorLogin and
            // the RSA and Zoho prompts below call this with null, and the RSA and Zoho prompts
            // also hide the remember option.
            var window = new Client.Windows.PasswordManagementTwoFactorLoginWindow(mode, rememberMeVisible);
            try
            {
                // Only the Cancel response counts as canceled. Any other response returns the code
                // typed and the remember-device choice.
                if (window.Run() == (int)Gtk.ResponseType.Cancel)
                {
                    return new PasscodeResult()
                    {
                        Canceled = true
                    };
                }

                return new PasscodeResult()
                {
                    Canceled = false,
                    Result = window.ValidationCode,
                    Remember = window.RememberDevice
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        public string ShowLoginPassword(string title = null, Core.Graphics.IImage icon = null, string passwordLabel = null)
        {
            return UIManager.ShowLoginPassword(title, icon, passwordLabel);
        }

        public ILogOpenConnectionComment ShowLogOpenConnectionComment(string connectionName, bool isRequired, bool isRequiredTicket, bool isOpenCredentialComment = false)
        {
            return UIManager.ShowLogOpenConnectionComment(connectionName, isRequired, isRequiredTicket, isOpenCredentialComment);
        }

        public void ShowMessage(string message)
        {
            UIManager.ShowMessage(message);
        }

        public IMySQLLoginResult ShowMySQLLogin(string userName, bool userNameEditable, string database, bool isOfflinePrompt = false)
        {
            return UIManager.ShowMySQLLogin(userName, userNameEditable, database, isOfflinePrompt);
        }

        public DialogResult ShowOKCancelWarningMessage(string message)
        {
            return UIManager.ShowOkCancelWarningMessage(message);
        }

        public ISharePasswordResult ShowOnePasswordLogin(string database)
        {
            return UIManager.ShowOnePasswordLogin(database);
        }

        public void ShowOpenPanel(string[] extensions, bool mutipleSelection, Action<string[]> action, bool asynchronous = true, bool resolveAliases = true)
        {
            UIManager.ShowOpenPanel(extensions, mutipleSelection, action);
        }

        public string ShowPassPortalOrganizationPassphrase()
        {
            var Window = new Client.Windows.PassPortalOrganizationPassphraseWindow();
            // Cancel or closing returns an empty string, not null, so callers must test for
            // emptiness.
            if (Window.Run() != (int)Gtk.ResponseType.Ok)
            {
                Window.Destroy();
                return string.Empty;
            }

            // The passphrase is read before Destroy, while the window still exists.
            var passphrase = Window.Passphrase;

            Window.Destroy();

            return passphrase;
        }

        public bool ShowPleasantPasswordServerMyAccountSettings(CredentialsConnection connection)
        {
            var window = new Client.Windows.MyAccountSettings.PleasantPasswordServerMyAccountSettingsWindow(connection);
            // Run's result is kept in a local so the window can be destroyed before the
            // comparison. Only Ok gives true.
            int result = window.Run();
            window.Destroy();
            return result == (int)Gtk.ResponseType.Ok;
        }

        public PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken currentToken, bool isNew, bool tokenOnly = false)
        {
            Client.Windows.PMPro.PMProAccountEditorWindow window = new Client.Windows.PMPro.PMProAccountEditorWindow(tokens, currentToken, isNew, tokenOnly);
            try
            {
                // The token edited in the window on Ok, null otherwise. tokens and currentToken
                // seed the window.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.PMProToken : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public EmailInfo ShowRDMOSendDBSchemaMessageView(EmailInfo emailInfo, string body = null, Core.IWindow window = null)
        {
            return UIManager.ShowRDMOSendDBSchemaMessageView(emailInfo, body, window);
        }

        public ISupportMessageResult ShowRDMOSendSupportMessageView(EmailInfo emailInfo, bool includeInfo, Core.IWindow window = null)
        {
            var rdmoSendSupportMessageView = new Client.Windows.RDMO.RDMOSendSupportMessageWindow();
            try
            {
                // IncludeInfo and the email fields are loaded into the controls before Run shows
                // the window.
                rdmoSendSupportMessageView.IncludeInfo = includeInfo;
                rdmoSendSupportMessageView.LoadInControls(emailInfo);

                if (rdmoSendSupportMessageView.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new SupportMessageResult()
                    {
                        Canceled = true
                    };
                }

                // SaveFromControls runs inside the try, before the finally destroys the window,
                // because it reads the window's controls. The two send flags are copied at the
                // same time.
                return new SupportMessageResult()
                {
                    Canceled = false,
                    EmailInfo = rdmoSendSupportMessageView.SaveFromControls(),
                    SendDataSourceInfo = rdmoSendSupportMessageView.SendDataSourceInfo,
                    SendDiagnostic = rdmoSendSupportMessageView.SendDiagnostic
                };
            }
            finally
            {
                rdmoSendSupportMessageView.Destroy();
            }
        }

        /// <summary>
        /// The answer of ShowRDMOSendSupportMessageView. On cancel only Canceled is set.
        /// </summary>
        private class SupportMessageResult : ISupportMessageResult
        {
            public bool Canceled { get; set; }

            public EmailInfo EmailInfo { get; set; }

            public bool SendDataSourceInfo { get; set; }

            public bool SendDiagnostic { get; set; }
        }

        public IRDMSLoginResult ShowRDMSLogin(string userName, string password, bool canChangeUserName = true, bool offlinePromptMode = false, bool showGoOffline = false, bool unlockMode = false)
        {
            return UIManager.ShowRDMSLogin(userName, password, canChangeUserName, offlinePromptMode, showGoOffline, unlockMode);
        }

        public IRDMS2FLoginResult ShowRDMSTwoFactorLogin(TwoFactorInfo twoFactorInfo, bool showGoOffline, bool isTwoFactor, bool firstAttempt)
        {
            var window = new Client.Windows.RDMS.RDMS2FAWindow(twoFactorInfo, firstAttempt) { ShowGoOffline = false, IsTwoFactor = isTwoFactor };

            // Ok returns the code with Canceled false. Reject is still a cancel, but it keeps the
            // window's GoOffline and IsTwoFactor values. Any other response returns a cancel with
            // GoOffline false.
            var result = (Gtk.ResponseType)window.Run();
            if (result == Gtk.ResponseType.Ok)
            {
                return new RDMS2FLoginResult()
                {
                    Canceled = false,
                    GoOffline = window.GoOffline,
                    IsTwoFactor = window.IsTwoFactor,
                    ValidationCode = window.ValidationCode
                };
            }
            else if (result == Gtk.ResponseType.Reject)
            {
                return new RDMS2FLoginResult()
                {
                    Canceled = true,
                    GoOffline = window.GoOffline,
                    IsTwoFactor = window.IsTwoFactor
                };
            }

            return new RDMS2FLoginResult()
            {
                Canceled = true,
                GoOffline = false
            };
        }

        public bool ShowRegistrationOption(out bool hasChanges)
        {
            // hasChanges is assigned by UIManager. It is an out parameter, so it is set whatever
            // the dialog returns.
            return UIManager.ShowRegistrationOption(out hasChanges);
        }

        public void ShowSavePanel(string[] extensions, string defaultFileName, bool allowOtherExtensions, bool canCreateDirectories, Action<string> fileSelected, bool asynchronous = true)
        {
            UIManager.ShowSavePanel(extensions, defaultFileName, fileSelected);
        }

        public SecretServerCredential ShowSecretServerPasswordView(string organization, string domain, string username, bool useRadius)
        {
            Client.Windows.SecretServerPasswordWindow window = new Client.Windows.SecretServerPasswordWindow(organization, domain, username, useRadius);
            // The credential is read while the window exists; anything but Ok gives null.
            SecretServerCredential credential = window.Run() == (int)Gtk.ResponseType.Ok ? window.Credential : null;
            window.Destroy();
            return credential;
        }

        public Business.Connection ShowSelectCredentialsFromList(Business.Connection[] credentials, string groupName, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            return UIManager.ShowSelectCredentialsFromList(credentials, groupName, promptFromPrivateVault, isPrivateVaultSearch);
        }

        public CyberArkAccountV10 ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualAppName, string token)
        {
            Client.Windows.Select.SelectCyberArkAccountWindow window = new Client.Windows.Select.SelectCyberArkAccountWindow(safes, url, virtualAppName, token);
            try
            {
                // The CyberArk account picked on Ok, null otherwise. The window is given the
                // safes, URL, application name and token.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.SelectedAccount : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public Business.Connection ShowSelectEntry(Business.Connection[] connections, bool disableLoadSubConnectionInTreeView = false)
        {
            return UIManager.ShowSelectEntry(connections);
        }

        public void ShowSelectExportMode(bool isXml, string fileName, Action<IExportModeResult> processResult)
        {
            // The same as the overload below, with no owner window.
            ShowSelectExportMode(isXml, fileName, processResult, null);
        }

        public void ShowSelectExportMode(bool isXml, string fileName, Action<IExportModeResult> processResult, Core.IWindow window)
        {
            // There are two modal steps: the export options, then a save-file chooser.
            // processResult is called once on each normal return, with Canceled true if either
            // step is dismissed.
            var exportModeForm = new Client.Windows.SelectExportModeWindow();
            try
            {
                if (exportModeForm.Run() != (int)Gtk.ResponseType.Ok)
                {
                    processResult(new ExportModeResult() { Canceled = true });
                    return;
                }

                // XML exports allow only the XML connection filter; other exports use the
                // application's default filter. Its first extension is the fallback below.
                string[] validExtensions = isXml ? FilterConsts.XML_CONNECTION_FILTER : ApplicationManager.Descriptor.DefaultFilter;

                // The chooser is parented to the current modal window and opens in the user's home
                // folder with fileName proposed.
                var dlg = new Gtk.FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), Gtk.FileChooserAction.Save, UIResources.lblCancel, Gtk.ResponseType.Cancel, UIResources.lblSave, Gtk.ResponseType.Accept);
                // The patterns limit what the chooser lists. They do not stop the user from typing
                // another extension, which the check below corrects.
                dlg.Filter = new Gtk.FileFilter();
                dlg.CurrentName = fileName;
                dlg.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

                Array.ForEach(validExtensions, ext =>
                {
                    dlg.Filter.AddPattern("*." + ext);
                });

                // The cancel path destroys the chooser itself, because the finally block only
                // destroys the options window.
                if (dlg.Run() != (int)Gtk.ResponseType.Accept)
                {
                    processResult(new ExportModeResult() { Canceled = true });
                    dlg.Destroy();
                    return;
                }

                var validFile = false;
                // The chosen path keeps its name when it ends with one of the allowed extensions,
                // compared case-insensitively. Otherwise its extension is replaced by the first
                // allowed one.
                foreach (var ext in validExtensions)
                {
                    if (dlg.Filename.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
                    {
                        validFile = true;
                        break;
                    }
                }

                // For example, /home/u/export typed with no matching extension becomes
                // /home/u/export plus a dot and the first allowed extension; Path.ChangeExtension
                // adds the dot.
                var filenameWithRightExtension = validFile ? dlg.Filename : Path.ChangeExtension(dlg.Filename, validExtensions[0]);

                dlg.Destroy();

                // IncludeCredentials and MasterKey come from the options window, which is still
                // alive here because its Destroy runs in the finally block.
                processResult(new ExportModeResult()
                {
                    Canceled = false,
                    FileName = filenameWithRightExtension,
                    IncludeCredentials = exportModeForm.IncludeCredentials,
                    MasterKey = exportModeForm.MasterKey
                });
            }
            finally
            {
                exportModeForm.Destroy();
            }
        }

        /// <summary>
        /// The result passed to the ShowSelectExportMode callback. FileName, IncludeCredentials and
        /// MasterKey are filled only when it is not canceled.
        /// </summary>
        private class ExportModeResult : IExportModeResult
        {
            public bool Canceled { get; set; }

            public string FileName { get; set; }

            public bool IncludeCredentials { get; set; }

            public string MasterKey { get; set; }
        }

        public string ShowSelectFromAlternateHostList(string[] alternateHosts)
        {
            return UIManager.ShowSelectFromAlternateHostList(alternateHosts);
        }

        public ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientID, string clientSecret)
        {
            var window = new Client.Windows.Select.SelectAzureKeyVaultEntryWindow(url, clientID, clientSecret);
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new SelectedAzureKeyVaultEntry()
                    {
                        Canceled = true
                    };
                }

                // The Key Vault client the window used is returned along with the selected secret
                // item.
                return new SelectedAzureKeyVaultEntry()
                {
                    Canceled = false,
                    SelectedItem = window.SelectedItem,
                    Client = window.Client
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        private class SelectedAzureKeyVaultEntry : ISelectAzureKeyVaultResult
        {
            public bool Canceled { get; set; }

            public SecretItem SelectedItem { get; set; }

            public KeyVaultClient Client { get; set; }
        }

        public ISelectLastPassResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accountList, string accountName)
        {
            var window = new Client.Windows.Select.SelectLastPassEntryWindow(accountList, accountName);
            // This method has no try/finally; each branch destroys the window, the Ok branch after
            // copying SelectedAccount.
            if (window.Run() != (int)Gtk.ResponseType.Ok)
            {
                window.Destroy();
                return new SelectLastPassResult()
                {
                    Canceled = true
                };
            }

            var account = window.SelectedAccount;

            window.Destroy();

            // The account's Id is returned as UuId and its Name as Name.
            return new SelectLastPassResult()
            {
                Canceled = false,
                Name = account.Name,
                UuId = account.Id
            };
        }

        public ISelectLastPassResult ShowSelectLastPassEntry(CredentialsConnection credentialsConnection)
        {
            // Same flow as the overload above, except that the window is built from the credential
            // entry instead of an account list.
            var window = new Client.Windows.Select.SelectLastPassEntryWindow(credentialsConnection);
            if (window.Run() != (int)Gtk.ResponseType.Ok)
            {
                window.Destroy();
                return new SelectLastPassResult()
                {
                    Canceled = true
                };
            }

            var account = window.SelectedAccount;

            window.Destroy();

            return new SelectLastPassResult()
            {
                Canceled = false,
                Name = account.Name,
                UuId = account.Id
            };
        }

        public ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session)
        {
            var passWordWindow = new Client.Windows.Select.SelectOnePasswordWebEntryWindow(vaults, session);
            try
            {
                if (passWordWindow.Run() != (int)Gtk.ResponseType.Ok)
                {
                    passWordWindow.Destroy();
                    return new SelectOnePasswordWebEntryResult()
                    {
                        Canceled = true
                    };
                }

                // The selected account and its vault ID come from the window before the finally
                // block destroys it.
                return new SelectOnePasswordWebEntryResult()
                {
                    Canceled = false,
                    Account = passWordWindow.SelectedAccount,
                    VaultID = passWordWindow.SelectedVaultID
                };
            }
            finally
            {
                passWordWindow.Destroy();
            }
        }

        private class SelectOnePasswordWebEntryResult : ISelectOnePasswordWebEntryResult
        {
            public PasswordManagerAccess.OnePassword.Account Account { get; set; }

            public string VaultID { get; set; }

            public bool Canceled { get; set; }
        }

        public ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string username, string password, string passphrase, PassPortalRequestUserResult requestUserResult)
        {
            var passWordWindow = new Client.Windows.Select.SelectPassPortalPasswordEntryWindow(url, username, password, passphrase, requestUserResult);
            // Each branch destroys the window itself, the Ok branch after copying the selected
            // password.
            if (passWordWindow.Run() != (int)Gtk.ResponseType.Ok)
            {
                passWordWindow.Destroy();
                return new SelectPassPortalEntryResult()
                {
                    Canceled = true
                };
            }

            var selectedPassword = passWordWindow.SelectedPassword;

            passWordWindow.Destroy();

            // The chosen password's fields are mapped one to one: Id to ID and ClientId to
            // ClientID, with the others by the same name.
            return new SelectPassPortalEntryResult()
            {
                Canceled = false,
                ID = selectedPassword.Id,
                Username = selectedPassword.Username,
                Description = selectedPassword.Description,
                ClientID = selectedPassword.ClientId,
                ClientName = selectedPassword.ClientName,
                CredentialName = selectedPassword.CredentialName
            };
        }

        private class SelectPassPortalEntryResult : ISelectPassPortalEntryResult
        {
            public bool Canceled { get; set; }

            public string ClientID { get; set; }

            public string ClientName { get; set; }

            public string CredentialName { get; set; }

            public string Description { get; set; }

            public string ID { get; set; }

            public string Username { get; set; }
        }

        public ISelectPasswordListEntryResult ShowSelectPasswordListEntry(IEnumerable<PasswordListItem> passwords, Business.Connection owner)
        {
            return UIManager.ShowSelectPasswordListEntry(passwords, owner);
        }

        public ISelectPleasantPasswordServerEntry ShowSelectPleasantPasswordServerEntry(CredentialsConnection connection)
        {
            var window = new Client.Windows.Select.SelectPleasantPasswordServerEntryWindow(connection);
            if (window.Run() != (int)Gtk.ResponseType.Ok)
            {
                window.Destroy();
                return new SelectPleasantPasswordServerEntry()
                {
                    Canceled = true
                };
            }

            var credential = window.SelectedPleasantPasswordServerEntry;

            window.Destroy();

            // The server's Id is turned into a string for the result; Name is copied as is.
            return new SelectPleasantPasswordServerEntry()
            {
                Canceled = false,
                ID = credential.Id.ToString(),
                Name = credential.Name
            };
        }

        private class SelectPleasantPasswordServerEntry : ISelectPleasantPasswordServerEntry
        {
            public bool Canceled { get; set; }

            public string ID { get; set; }

            public string Name { get; set; }
        }

        public ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection connection)
        {
            var window = new Client.Windows.Select.SelectPMProEntryWindow(connection);
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new SelectPMProEntry()
                    {
                        Canceled = true
                    };
                }

                // The resource and account names and IDs are read inside the try, before the
                // finally destroys the window.
                return new SelectPMProEntry()
                {
                    Canceled = false,
                    ResourceName = window.ResourceName,
                    ResourceID = window.ResourceID,
                    AccountName = window.AccountName,
                    AccountID = window.AccountID
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        private class SelectPMProEntry : ISelectPMProEntry
        {
            public string AccountID { get; set; }

            public string AccountName { get; set; }

            public bool Canceled { get; set; }

            public string ResourceID { get; set; }

            public string ResourceName { get; set; }
        }

        public ReportDescriptor ShowSelectReport()
        {
            return UIManager.ShowSelectReport();
        }

        public ISelectRepositoryResult ShowSelectRepository(IEnumerable<RepositoryEntity> repositories)
        {
            return UIManager.ShowSelectRepository(repositories);
        }

        public int ShowSelectScreenDisplay(Core.DataTable dataTable)
        {
            return UIManager.ShowSelectScreenDisplay(dataTable);
        }

        public SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credential, SecretServerReader reader)
        {
            // A reader given by the caller is reused; otherwise one is built from the credential
            // entry.
            reader = reader ?? new SecretServerReader(credential);

            // When the reader's proxy is not connected, no window is shown and null comes back,
            // the same as a cancel.
            if (!reader.Proxy.IsConnected)
            {
                return null;
            }

            Client.Windows.Select.SelectSecretServerEntryWindow window = new Client.Windows.Select.SelectSecretServerEntryWindow(credential, reader);
            if (window.Run() != (int)Gtk.ResponseType.Ok)
            {
                window.Destroy();
                return null;
            }

            // The chosen entry is copied before Destroy; a response other than Ok returned null
            // above.
            var secretEntry = window.SelectedSecretServerEntry;
            window.Destroy();
            return secretEntry;
        }

        public ISelectTemplateResult ShowSelectTemplate(Business.Connection[] templates, bool addBlankTemplateButton = false, bool multiSelect = false, bool isOpenWithParameters = false, bool allowLocalTemplates = true)
        {
            var window = new Client.Windows.Select.SelectTemplateWindow(false, isOpenWithParameters) { Templates = templates };

            // Local templates are hidden when the caller forbids them or when TemplateManager
            // reports them unsupported.
            if (!allowLocalTemplates || !TemplateManager.IsLocalTemplateSupported)
            {
                window.HideLocalTemplates();
            }

            try
            {
                var result = window.Run();

                // Cancel maps to Cancel, and Ok to OK with the chosen template id. Any other
                // response falls to the Yes result below, which has no template id but still
                // carries UseCredentialsFromTemplate.
                if ((Gtk.ResponseType)result == Gtk.ResponseType.Cancel)
                {
                    return new SelectTemplateResult()
                    {
                        Result = System.Windows.Forms.DialogResult.Cancel
                    };
                }
                else if ((Gtk.ResponseType)result == Gtk.ResponseType.Ok)
                {
                    return new SelectTemplateResult()
                    {
                        Result = System.Windows.Forms.DialogResult.OK,
                        TemplateId = window.TemplateID,
                        UseCredentialsFromTemplate = window.UseCredentialsFromTemplate
                    };
                }

                return new SelectTemplateResult()
                {
                    Result = System.Windows.Forms.DialogResult.Yes,
                    UseCredentialsFromTemplate = window.UseCredentialsFromTemplate
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// The answer of ShowSelectTemplate. TemplateId is filled only for an OK result.
        /// </summary>
        private class SelectTemplateResult : ISelectTemplateResult
        {
            public DialogResult Result { get; set; }

            public string TemplateId { get; set; }

            public Guid[] TemplateIds { get; set; }

            public bool UseCredentialsFromTemplate { get; set; }
        }

        public ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentialsConnection)
        {
            var window = new Client.Windows.Select.SelectTrueKeyEntryWindow(credentialsConnection);
            // Ok with no account selected is treated as a cancel, so a non-canceled result has a
            // non-null SelectedAccount.
            if (window.Run() != (int)Gtk.ResponseType.Ok || window.SelectedAccount == null)
            {
                window.Destroy();
                return new SelectTrueKeyEntryResult()
                {
                    Canceled = true
                };
            }

            var account = window.SelectedAccount;

            window.Destroy();

            return new SelectTrueKeyEntryResult()
            {
                Canceled = false,
                SelectedAccount = account
            };
        }

        public ISelectedZohoVaultEntry ShowSelectZohoVaulEntry(string userName, string password, string passphrase)
        {
            var window = new Client.Windows.Select.SelectZohoVaultEntryWindow(userName, password, passphrase);
            if (window.Run() != (int)Gtk.ResponseType.Ok)
            {
                window.Destroy();
                return new SelectedZohoVaultEntry()
                {
                    Canceled = true
                };
            }

            var account = window.SelectedAccount;

            window.Destroy();

            // The Zoho Vault account is copied before Destroy and returned with Canceled false.
            return new SelectedZohoVaultEntry()
            {
                Canceled = false,
                Account = account
            };
        }

        public ISelectDaldevelHubEntry ShowSelectDaldevelHubEntry(string server, string username, Daldevel.Hub.Clients.Vault vault)
        {
            var window = new Client.Windows.Select.SelectDaldevelHubEntryWindow(server, username, vault);
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new SelectedDaldevelHubEntry()
                    {
                        Canceled = true
                    };
                }

                // The selected Hub entry comes from the window inside the try, before the finally
                // destroys it.
                return new SelectedDaldevelHubEntry()
                {
                    Canceled = false,
                    SelectedEntry = window.SelectedEntry
                };
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISharePasswordResult ShowSharePasswordPrompt()
        {
            return UIManager.ShowSharePasswordPrompt();
        }

        public void ShowSilentErrorMessage(string message)
        {
            // No dialog is shown: the message goes to standard output with an ERROR SILENT prefix.
            Console.WriteLine("ERROR SILENT: " + message);
        }

        public ISQLServerLoginResult ShowSQLServerLogin(string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt = false, bool isUnlockMode = false, bool rememberCredentialsVisible = true)
        {
            return UIManager.ShowSQLServerLogin(userName, userNameEditable, database, domain, integratedSecurity, isOfflinePrompt, isUnlockMode, rememberCredentialsVisible);
        }

        public bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline)
        {
            var window = new Client.Windows.SyncOfflineChangesWindow(changes) { ShowGoOffline = showGoOffline };
            try
            {
                // True only for Ok. ShowGoOffline is set from the argument before the window runs.
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISystemMessageResult ShowSystemMessage(string message)
        {
            // UIManager's boolean is passed on as DontShowMessageAgain.
            bool showMessageAgain = UIManager.ShowSystemMessage(message);

            return new SystemMessageResult()
            {
                DontShowMessageAgain = showMessageAgain
            };
        }

        private class SystemMessageResult : ISystemMessageResult
        {
            public bool DontShowMessageAgain { get; set; }
        }

        public ITeamPassCredentialSelectionResult ShowTeamPassCredentialsSelection(string host, string apikey, string username, bool usePersonal)
        {
            // With usePersonal, the API key comes from the user settings of the data source
            // service instead of the apikey argument.
            var credWindow = new Client.Windows.Select.SelectTeamPassEntryWindow(host, usePersonal ? Kernel.DataSourceService.UserSettings.TeamPassApiKey : apikey, username);
            if (credWindow.Run() != (int)Gtk.ResponseType.Ok)
            {
                credWindow.Destroy();
                return new TeamPassCredentialSelectionResult()
                {
                    Cancel = true
                };
            }

            var item = credWindow.SelectedTeamPassItem;

            credWindow.Destroy();

            // Label becomes AccountName and ID becomes AccountID; Login and Password are copied as
            // they are.
            return new TeamPassCredentialSelectionResult()
            {
                Cancel = false,
                AccountName = item.Label,
                AccountID = item.ID,
                Login = item.Login,
                Password = item.Password
            };
        }

        private class TeamPassCredentialSelectionResult : ITeamPassCredentialSelectionResult
        {
            public string AccountID { get; set; }

            public string AccountName { get; set; }

            public bool Cancel { get; set; }

            public string Login { get; set; }

            public string Password { get; set; }
        }

        public DialogResult ShowUnableToConnectToDataSource(BaseConnectionDataSource connectionDataSource, string message, bool offlineModeAvailable = true)
        {
            var dialog = new Client.Windows.ConnectionErrorDialog(connectionDataSource, message, offlineModeAvailable);
            var result = (Gtk.ResponseType)dialog.Run();
            dialog.Destroy();

            // Only Yes passes through; any other response, including closing the dialog, becomes
            // Cancel.
            if (result != Gtk.ResponseType.Yes)
            {
                return DialogResult.Cancel;
            }

            return DialogResult.Yes;
        }

        public DialogResult ShowUnableToConnectToDataSource(BaseConnectionDataSource connectionDataSource, Exception ex, string message, bool offlineModeAvailable = true, bool largeMode = false)
        {
            // A null or empty message lets the data source build the text from the exception, and
            // the exception itself is handed to the dialog as well.
            var dialog = new Client.Windows.ConnectionErrorDialog(connectionDataSource, string.IsNullOrEmpty(message) ? connectionDataSource.GetConnectionErrorMessage(ex) : message, offlineModeAvailable, ex);
            var result = (Gtk.ResponseType)dialog.Run();
            dialog.Destroy();

            if (result != Gtk.ResponseType.Yes)
            {
                return DialogResult.Cancel;
            }

            return DialogResult.Yes;
        }

        public void ShowUpdateAvailable(Version version, string versionHistoryUrl, bool isBeta)
        {
            UIManager.ShowUpdateAvailable(version, versionHistoryUrl, isBeta);
        }

        public void ShowValidationMessage(string message)
        {
            UIManager.ShowValidationMessage(message);
        }

        public string ShowVaultLogin(string vaultName, Core.Graphics.IImage vaultImage)
        {
            return UIManager.ShowVaultLogin(vaultName, vaultImage);
        }

        public void ShowWaitingForPortKnock()
        {
            var window = new Client.Windows.WaitingForPortKnockWindow();
            try
            {
                // Any response other than Ok ends the port knock sequence through
                // PortKnockManager.
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    PortKnockManager.EndSequence();
                }
            }
            finally
            {
                window.Destroy();
            }
        }

        public void ShowWaitProgress(string message)
        {
            UIManager.ShowWaitProgress(message);
        }

        public void ShowWaitProgress(string message, int delay)
        {
        }

        /// <summary>
        /// A progress sink handed to actions when no progress window is shown; SetProgress values
        /// are dropped.
        /// </summary>
        private class FakeProgressWindow : IWaitProgressWindow
        {
            public void SetProgress(int progress)
            {

            }
        }

        public void ShowWaitProgress(string message, Action action, Core.IWindow window = null)
        {
            // Runs the action directly and synchronously on the calling thread. No wait window is
            // shown, and exceptions reach the caller.
            action();
        }

        public void ShowWaitProgress(string message, int maxProgress, Action<IWaitProgressWindow> action, Core.IWindow window = null)
        {
            // The action runs at once with a FakeProgressWindow, so maxProgress is not checked
            // anywhere.
            action(new FakeProgressWindow());
        }

        public void ShowWarningMessage(string message, bool forceModal = false)
        {
            UIManager.ShowWarningMessage(message);
        }

        public IXmlMasterKeyResult ShowXmlMasteyKeyLogin()
        {
            return UIManager.ShowXmlDataSourceMasterKey();
        }

        public DialogResult ShowYesNoCancelMessage(Core.Graphics.IImage largeImage, string message, string yesText, string noText)
        {
            // The IImage is turned into a pixbuf and cast to the Drawing Image type that UIManager
            // takes. The overloads below differ only in the cancel and informative texts they
            // pass.
            return UIManager.ShowYesNoCancelMessage((Image)largeImage.ToPixbuf(), message, yesText, noText, UIResources.butCancel);
        }

        public DialogResult ShowYesNoCancelMessage(Core.Graphics.IImage largeImage, string message, string yesText, string noText, string cancelText)
        {
            return UIManager.ShowYesNoCancelMessage((Image)largeImage.ToPixbuf(), message, yesText, noText, cancelText);
        }

        public DialogResult ShowYesNoCancelMessage(Core.Graphics.IImage largeImage, string message, string yesText, string noText, string cancelText, string informativeText)
        {
            return UIManager.ShowYesNoCancelMessage((Image)largeImage.ToPixbuf(), message, yesText, noText, cancelText, informativeText);
        }

        public DialogResult ShowYesNoCancelMessage(Core.Graphics.IImage largeImage, string message, string yesText, string noText, string cancelText, string informativeText, Core.IWindow window)
        {
            return UIManager.ShowYesNoCancelMessage((Image)largeImage.ToPixbuf(), message, yesText, noText, cancelText, informativeText);
        }

        public DialogResult ShowYesNoQuestionMessage(string message)
        {
            return UIManager.ShowYesNoQuestionMessage(message);
        }

        public DialogResult ShowYesNoWarningMessage(string message)
        {
            return UIManager.ShowYesNoWarningMessage(message);
        }

        public ISharePasswordResult ShowYubikeyLogin()
        {
            return UIManager.ShowYubikeyLogin();
        }

        public IZohoLoginResult ShowZohoLogin()
        {
            var window = new Client.Windows.ZohoLoginWindow();
            if (window.Run() != (int)Gtk.ResponseType.Ok)
            {
                window.Destroy();
                return new ZohoLoginResult()
                {
                    Cancel = true
                };
            }

            // The password is copied before the window is destroyed, and Cancel false marks
            // success.
            string password = window.Password;

            window.Destroy();

            return new ZohoLoginResult()
            {
                Cancel = false,
                Password = password
            };
        }

        public void Sleep(int sleepTime)
        {
            UIManager.Sleep(sleepTime);
        }

        public void TryClose(Guid connectionID)
        {
            // Only the first embedded view whose connection has this ID is closed, and the method
            // returns right after. Nothing happens when no view matches.
            foreach (var embeddedView in EmbeddedViewManager.Children)
            {
                if (embeddedView.Connection.ID == connectionID)
                {
                    EmbeddedViewManager.Close(embeddedView);
                    return;
                }
            }
        }

       public void TryFocus(Business.Connection connection)
       {
            // A view counts only if it has a connection whose ID equals connection.ID and it
            // reports being connected. connection itself is dereferenced, so it must not be null.
            EmbeddedViewManager.FocusEmbeddedView((containerView) => containerView.EmbeddedView.Connection != null && containerView.EmbeddedView.Connection.ID == connection.ID && containerView.IsConnected);
       }

        public bool UnlockUI()
        {
            return UIManager.FrmMain.Unlock();
        }

        public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            UIManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        /// <summary>
        /// The answer of ShowPasswordManagementTwoFactorLogin: Result holds the code typed and
        /// Remember the remember-device choice.
        /// </summary>
        private class PasscodeResult : IPasscodeResult
        {
            public bool Canceled { get; set; }

            public string Result { get; set; }

            public bool Remember { get; set; }
        }

        private class AuthAnvilEntryResult : IAuthAnvilEntryResult
        {
            public CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; set; }

            public bool IsConnected { get; set; }
        }

        private class ConnectionLogResult : IConnectionLogResult
        {
            public bool Canceled { get; set; }

            public string Message { get; set; }

            public string TicketNumber { get; set; }
        }

        /// <summary>
        /// The answer of ShowDashlaneTwoFactorLogin. Retry marks a Reject response and is separate
        /// from Canceled.
        /// </summary>
        private class DashlaneLoginResult : IDashlaneLoginResult
        {
            public bool Canceled { get; set; }

            public string Result { get; set; }

            public bool Remember { get; set; }

            public bool Retry { get; set; }
        }

        private class SelectLastPassResult : ISelectLastPassResult
        {
            public bool Canceled { get; set; }

            public string Name { get; set; }

            public string UuId { get; set; }
        }

        private class ZohoLoginResult : IZohoLoginResult
        {
            public bool Cancel { get; set; }

            public string Password { get; set; }
        }

        private class SelectedBitWardenEntry : ISelectBitwardenPasswordEntryResult
        {
            public PasswordManagerAccess.Bitwarden.Account SelectedAccount { get; set; }

            public bool Canceled { get; set; }
        }

        /// <summary>
        /// Used both as a list row in ShowSelectKasperskyPasswordManagerEntry and as its answer, so
        /// the picked row is returned as is.
        /// </summary>
        private class SelectedKasperskyEntry : ISelectKasperskyPasswordManagerEntryResult
        {
            public PasswordManagerAccess.Kaspersky.Account SelectedAccount { get; set; }

            public PasswordManagerAccess.Kaspersky.Credentials SelectedCredentials { get; set; }

            public bool Canceled { get; set; }
        }

        private class SelectedZohoVaultEntry : ISelectedZohoVaultEntry
        {
            public PasswordManagerAccess.ZohoVault.Account Account { get; set; }

            public bool Canceled { get; set; }
        }

        private class SelectTrueKeyEntryResult : ISelectTrueKeyEntryResult
        {
            public bool Canceled { get; set; }

            public PasswordManagerAccess.TrueKey.Account SelectedAccount { get; set; }
        }

        private class SelectPasswordSafeEntryResult : ISelectPasswordSafeEntryResult
        {
            public bool Canceled { get; set; }

            public CredentialDynamicParameterBrowseResult CredentialDynamicParameter { get; set; }

            public string Password { get; set; }

            public string Username { get; set; }
        }

        private class SelectedDaldevelHubEntry : ISelectDaldevelHubEntry
        {
            public bool Canceled { get; set; }

            public Business.Connection SelectedEntry { get; set; }
        }

        /// <summary>
        /// A one-line text prompt (a plain dialog); canceled when it is not closed with Ok.
        /// </summary>
        private static string PromptText(string title, string label, string value, out bool canceled)
        {
            // Parented to the current modal window and modal, so it stays above the window that
            // asked. The Cancel and Ok buttons map to their response types.
            var dialog = new Gtk.Dialog(title, UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            // ActivatesDefault, together with DefaultResponse Ok below, lets Enter in the field
            // confirm the dialog. A null value starts the field empty.
            var entry = new Gtk.Entry { Text = value ?? string.Empty, ActivatesDefault = true };
            var box = new Gtk.Box(Gtk.Orientation.Vertical, 6) { BorderWidth = 12 };
            box.PackStart(new Gtk.Label(label) { Xalign = 0 }, false, false, 0);
            box.PackStart(entry, false, false, 0);
            dialog.ContentArea.PackStart(box, true, true, 0);
            dialog.DefaultResponse = Gtk.ResponseType.Ok;
            // ShowAll is needed because the box, label and entry are created hidden.
            dialog.ShowAll();
            try
            {
                canceled = (Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok;
                // On cancel null is returned instead of the text; on Ok the text may be empty but
                // never null.
                return canceled ? null : entry.Text;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        private class PromptCyberArkAIMResult : IPromptCyberArkAIMResult
        {
            public bool Canceled { get; set; }

            public string Result { get; set; }
        }

        private class RefactoringConvertToResult : IRefactoringConvertToResult
        {
            public bool Canceled { get; set; }

            public string EntryName { get; set; }

            public bool KeepInTheSameGroup { get; set; }
        }

        /// <summary>
        /// The answer of ShowRefactoringExtractCredentialEntry; ApplyToAllMatchingSession is left
        /// false there.
        /// </summary>
        private class ExtractCredentialResult : IExtractCredentialResult
        {
            public bool ApplyToAllMatchingSession { get; set; }

            public bool CreateCredentialInSameGroup { get; set; }

            public string NewCredentialEntryName { get; set; }
        }

        /// <summary>
        /// One item picked in a plain list dialog; default (null) when canceled.
        /// </summary>
        private static T SelectFromList<T>(string title, T[] items, Func<T, string> text)
        {
            // Column 0 holds the label shown and column 1 the item's index in items, so the choice
            // maps back to the original item even when two labels are the same.
            var store = new Gtk.ListStore(typeof(string), typeof(int));
            // An empty items array gives an empty list. Ok then finds no selection and returns
            // default.
            for (var i = 0; i < items.Length; i++)
            {
                store.AppendValues(text(items[i]), i);
            }

            var treeView = new Gtk.TreeView(store) { HeadersVisible = false };
            treeView.AppendColumn(string.Empty, new Gtk.CellRendererText(), "text", 0);
            var scrolled = new Gtk.ScrolledWindow { ShadowType = Gtk.ShadowType.In };
            scrolled.Add(treeView);

            var dialog = new Gtk.Dialog(title, UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            dialog.SetDefaultSize(400, 400);
            dialog.ContentArea.PackStart(scrolled, true, true, 0);
            // Activating a row, by double-click or Enter, confirms it the same way as the Ok
            // button.
            treeView.RowActivated += (sender, args) => dialog.Respond(Gtk.ResponseType.Ok);
            dialog.ShowAll();
            try
            {
                // For example, items [a, b, c] with the second row selected returns items[1],
                // which is b. Ok with nothing selected returns default(T), null for reference
                // types and the zero value otherwise, which is why callers box enums or use
                // nullable types.
                if ((Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok || !treeView.Selection.GetSelected(out var model, out var iter))
                {
                    return default(T);
                }

                return items[(int)model.GetValue(iter, 1)];
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// The answer of ShowRefactoringConvertWithTemplate. AddTemplateSubConnections and
        /// ClearCurrentSubConnections stay false there.
        /// </summary>
        private class ConvertWithTemplateResult : IConvertWithTemplateResult
        {
            public bool AddTemplateSubConnections { get; set; }

            public bool Canceled { get; set; }

            public bool ClearCurrentSubConnections { get; set; }

            public bool KeepCredentials { get; set; }

            public bool KeepCustomImage { get; set; }

            public bool KeepDescription { get; set; }

            public bool KeepGroup { get; set; }

            public bool KeepHost { get; set; }

            public bool KeepInformation { get; set; }

            public bool KeepVPN { get; set; }

            public string TemplateID { get; set; }
        }

        private class SelectOnePasswordEntryResult : ISelectOnePasswordEntryResult
        {
            public bool Canceled { get; set; }

            public string Name { get; set; }

            public string UuId { get; set; }
        }

        private class StatusMessageResult : IStatusMessageResult
        {
            public bool Canceled { get; set; }

            public string Message { get; set; }
        }

        /// <summary>
        /// The answer of ShowRefactoringSelectConnectionForParent. The two Use flags come from
        /// separate yes/no questions.
        /// </summary>
        private class RefactoringSelectParentResult : IRefactoringSelectParentResult
        {
            public bool Canceled { get; set; }

            public Connection NewParent { get; set; }

            public bool UseInheritedVPN { get; set; }

            public bool UseParentCredentials { get; set; }
        }

        private class GoogleDriveAuthenticationResult : IGoogleDriveAuthenticationResult
        {
            public string RefreshToken { get; set; }

            public bool Success { get; set; }
        }

        private class RDMS2FLoginResult : IRDMS2FLoginResult
        {
            public bool Canceled { get; set; }

            public bool GoOffline { get; set; }

            public bool IsTwoFactor { get; set; }

            public string ValidationCode { get; set; }
        }

        #region Main window, messages and prompts

        /// <summary>
        /// The class name, through nameof, so the text follows a rename of the class.
        /// </summary>
        public string ServiceName => nameof(UIService);

        /// <summary>
        /// An empty array, not null, when there is no main form or it reports no current
        /// connections.
        /// </summary>
        public Business.Connection[] CurrentConnections => UIManager.FrmMain?.CurrentConnections ?? new Business.Connection[0];

        public bool HasMainForm => UIManager.FrmMain != null;

        /// <summary>
        /// False when there is no main form.
        /// </summary>
        public bool IsMinimized => UIManager.FrmMain != null && UIManager.FrmMain.IsMinimised;

        /// <summary>
        /// A modal session handle belongs to the macOS client; GTK runs its dialogs without one.
        /// </summary>
        public IntPtr ModalSession => IntPtr.Zero;

        /// <summary>
        /// Bringing another application to the front by name is a macOS feature.
        /// </summary>
        public void ActivateApp(string application)
        {
            // Names a macOS application; on this desktop the opened terminal comes forward itself.
        }

        public void ApplyFilter()
        {
            // This and the view refresh members below dereference UIManager.FrmMain directly, so
            // they need the main form to exist; HasMainForm tells whether it does.
            UIManager.FrmMain.ApplyFilter();
        }

        public void BeginUpdate()
        {
            UIManager.BeginUpdate();
        }

        public void EndUpdate(bool checkOnline = false)
        {
            UIManager.EndUpdate(checkOnline);
        }

        public void ExitApplication()
        {
            // Exits the application through ApplicationManager; nothing is asked first.
            ApplicationManager.Exit();
        }

        /// <summary>
        /// AppleScript batch actions exist only in the macOS client.
        /// </summary>
        public string GetBatchActionCustomAppleScript()
        {
            throw new NotSupportedException();
        }

        public void LoadAllConnectionView(bool saveStates)
        {
            // saveStates goes to the main form, which reloads every connection view.
            UIManager.FrmMain.LoadAllConnectionView(saveStates);
        }

        public void RefreshAllConnectionView(bool saveState, bool checkOnline)
        {
            UIManager.FrmMain.RefreshAllConnectionView(saveState, checkOnline);
        }

        public void RefreshSelectedDataSource()
        {
            UIManager.FrmMain.RefreshSelectedDataSource();
        }

        public void RefreshView(bool checkOnline)
        {
            UIManager.RefreshView(checkOnline);
        }

        public void ShowAccessDenied(CanSaveResult result)
        {
            UIManager.ShowAccessDenied(result);
        }

        /// <summary>
        /// The asterisk icon of the other clients is the information icon here.
        /// </summary>
        public void ShowAsteriskMessage(string message, Core.IWindow inWindow = null)
        {
            UIManager.ShowMessage(message);
        }

        public bool ShowConfirmationMessage(string message, Core.IWindow inWindow, bool defaultYesButton = false)
        {
            // The dialog is a question with the given default button. Its answer is true for a
            // confirmation.
            return UIManager.ShowConfirmationMessage(message, defaultYesButton, MessageBoxIcon.Question);
        }

        public bool ShowConfirmationMessage(string message, string informativeText, Core.IWindow inWindow, bool defaultYesButton = false)
        {
            // The message and the informative text are joined by a blank line, for example Delete?
            // then a blank line then Cannot be undone. An empty informative text leaves the
            // message unchanged.
            var messageToShow = string.IsNullOrEmpty(informativeText) ? message : message + "\n\n" + informativeText;
            return UIManager.ShowConfirmationMessage(messageToShow, defaultYesButton, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Yes, Yes to all and No are buttons 0, 1 and 2; Yes to all answers Retry, closing the
        /// dialog answers Cancel.
        /// </summary>
        public DialogResult ShowConfirmationMessageWithButtonYesAll(string message)
        {
            switch (UIManager.ShowActionsMessage(null, message, UIResources.butYes, UIResources.butYesToAll, UIResources.butNo))
            {
                case 0:
                    return DialogResult.Yes;
                case 1:
                    return DialogResult.Retry;
                case 2:
                    return DialogResult.No;
            }
            return DialogResult.Cancel;
        }

        public void ShowMessage(string message, Core.IWindow window)
        {
            UIManager.ShowMessage(message);
        }

        public void ShowMessage(string message, string informativeText)
        {
            // Uses the same blank-line joining as ShowConfirmationMessage above.
            UIManager.ShowMessage(string.IsNullOrEmpty(informativeText) ? message : message + "\n\n" + informativeText);
        }

        /// <summary>
        /// The action runs after the dialog is closed with its button; Ok or closing runs nothing.
        /// </summary>
        public void ShowMessageWithAction(string message, string informationText, string actionButtonText, EventHandler action)
        {
            var messageToShow = string.IsNullOrEmpty(informationText) ? message : message + "\n\n" + informationText;
            // The action button is index 0 and Ok is index 1.
            if (UIManager.ShowActionsMessage(null, messageToShow, actionButtonText, UIResources.butOk) == 0)
            {
                action?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ShowOKCancelConfirmationMessage(string message)
        {
            // Ok is the first button, so only index 0 means confirmed; Cancel or closing the
            // dialog give false.
            return UIManager.ShowActionsMessage(null, message, UIResources.butOk, UIResources.butCancel) == 0;
        }

        /// <summary>
        /// The default button answers Yes and the alternate one No; closing the dialog answers Cancel.
        /// </summary>
        public DialogResult ShowQuestionMessage(string message, string defaultButtonText, string alternateButtonText)
        {
            switch (UIManager.ShowActionsMessage(null, message, defaultButtonText, alternateButtonText))
            {
                case 0:
                    return DialogResult.Yes;
                case 1:
                    return DialogResult.No;
            }
            return DialogResult.Cancel;
        }

        public void ShowRDMOExpiredSubscriptionMessage(string message)
        {
            // Shown as a plain error message, with no renew option.
            UIManager.ShowErrorMessage(message);
        }

        public void ShowRDMOMessage(string message)
        {
            UIManager.ShowMessage(message);
        }

        public bool ShowRetryMessage(string message)
        {
            // Retry is the default button here.
            return ShowRetryMessage(message, true);
        }

        /// <summary>
        /// True when Retry is chosen. The default button is the first one, so defaultRetryButton
        /// puts Retry first.
        /// </summary>
        public bool ShowRetryMessage(string message, bool defaultRetryButton)
        {
            if (defaultRetryButton)
            {
                return UIManager.ShowActionsMessage(null, message, UIResources.butRetry, UIResources.butCancel) == 0;
            }
            // For example, with defaultRetryButton false the buttons are Cancel then Retry, so
            // index 1 means Retry and true comes back.
            return UIManager.ShowActionsMessage(null, message, UIResources.butCancel, UIResources.butRetry) == 1;
        }

        public DialogResult ShowSchemaError(Exception ex)
        {
            // Only the exception's message is shown, and the result is OK whatever the user does.
            UIManager.ShowErrorMessage(ex.Message);
            return DialogResult.OK;
        }

        /// <summary>
        /// The message closes by itself after the given seconds. True when the user closed it
        /// first.
        /// </summary>
        public bool ShowTimedMessage(string message, int seconds)
        {
            var closedByUser = true;
            // The message goes in as the argument of a {0} format, so braces in its text are not
            // read as placeholders.
            using (var dialog = new Gtk.MessageDialog(UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, Gtk.MessageType.Info, Gtk.ButtonsType.Ok, false, "{0}", message))
            {
                // The timeout is in milliseconds: seconds 5 gives 5000, and a negative value is
                // clamped to 0. Returning false stops GLib from repeating the callback, and its
                // None response ends Run after closedByUser has been cleared.
                GLib.Timeout.Add((uint)Math.Max(seconds, 0) * 1000, () =>
                {
                    closedByUser = false;
                    dialog.Respond(Gtk.ResponseType.None);
                    return false;
                });
                dialog.Run();
                dialog.Destroy();
            }
            return closedByUser;
        }

        public void ShowWarningMessage(string message, string additionalInformation)
        {
            // Uses the same blank-line joining as the confirmation and message variants above.
            UIManager.ShowWarningMessage(string.IsNullOrEmpty(additionalInformation) ? message : message + "\n\n" + additionalInformation);
        }

        public void ShowWarningMessage(string message, Core.IWindow window)
        {
            UIManager.ShowWarningMessage(message);
        }

        public DialogResult ShowYesNoCancelErrorMessage(string message)
        {
            // The error variant passes no icon. The warning variant below passes the large warning
            // icon with the same Yes, No and Cancel labels.
            return UIManager.ShowYesNoCancelMessage(null, message, UIResources.butYes, UIResources.butNo, UIResources.butCancel);
        }

        public DialogResult ShowYesNoCancelWarningMessage(string message)
        {
            return UIManager.ShowYesNoCancelMessage(ImageResources.StatusWarningLarge, message, UIResources.butYes, UIResources.butNo, UIResources.butCancel);
        }

        public string ShowLoginUsername(string title = null, Core.Graphics.IImage icon = null)
        {
            // A single unmasked field in the rename window, with no label or initial text; null on
            // cancel.
            return ShowTextField(title, icon, null, null, false);
        }

        /// <summary>
        /// The prompt opens with the user name and password given; it has no clear button, which
        /// every caller hides.
        /// </summary>
        public IUserLoginResult ShowLoginUsernamePassword(string username = null, string password = null, string title = null, Core.Graphics.IImage icon = null, bool hideClearButton = true)
        {
            using (var window = new Client.Views.Login.LoginUsernamePasswordView(title, icon, username, password))
            {
                // On cancel both the name and the password come back null, not the prefilled
                // values.
                var canceled = window.Run() != (int)Gtk.ResponseType.Ok;
                var result = new UserLoginResult { Cancel = canceled, UserName = canceled ? null : window.Username, Password = canceled ? null : window.Password };
                window.Destroy();
                return result;
            }
        }

        public string ShowPasswordGenerator(bool withSelectButton)
        {
            return UIManager.ShowPasswordGenerator(withSelectButton);
        }

        /// <summary>
        /// security is the password complexity the generated password must meet, when there is one.
        /// </summary>
        public string ShowPasswordGenerator(bool withSelectButton, object security)
        {
            // An object of any other type becomes null through as, the same as passing no
            // complexity.
            return UIManager.ShowPasswordGenerator(withSelectButton, security as PasswordComplexity);
        }

        /// <summary>
        /// Same prompt as the file browser's private key password.
        /// </summary>
        public System.Threading.Tasks.Task<string> ShowPrivateKeyPassword()
        {
            // The prompt runs synchronously on the calling thread. The task is already completed
            // when it is returned, and it holds null on cancel.
            return System.Threading.Tasks.Task.FromResult(ShowPasswordPrompt(UIResources.gbPassword));
        }

        public System.Threading.Tasks.Task<string> ShowProxyPassword()
        {
            return System.Threading.Tasks.Task.FromResult(ShowPasswordPrompt(UIResources.lblProxyPassword));
        }

        public string ShowRecordingFileNamePrompt(string customFileName)
        {
            // The current custom name is the initial text, unmasked; null on cancel.
            return ShowTextField(null, null, null, customFileName, false);
        }

        public IS3LoginResult ShowS3Login(string email, string password)
        {
            // The S3 login reuses the user name and password prompt, with the email in the user
            // name field.
            var login = ShowLoginUsernamePassword(email, password);
            return new S3LoginResult { Canceled = login.Cancel, Email = login.UserName, Password = login.Password };
        }

        public ISSHLoginResult ShowSshLogin(string userName)
        {
            // Only the user name is prefilled. The domain the view returns is not part of the SSH
            // result.
            var login = ShowUserLogin(userName, null, null);
            return new SSHLoginResult { Cancel = login.Cancel, UserName = login.UserName, Password = login.Password };
        }

        public IStickyPasswordLoginResult ShowStickyPasswordLogin()
        {
            var password = ShowPasswordPrompt(UIResources.gbPassword);
            // A cancel is detected by null. An empty password confirmed with Ok is not a cancel.
            return new StickyPasswordLoginResult { Canceled = password == null, Password = password };
        }

        public string ShowTextFieldDialog(string title, string defaultValue = null, string label = null, Core.IWindow window = null)
        {
            // The title, label and default value go to the rename window, unmasked.
            return ShowTextField(title, null, label, defaultValue, false);
        }

        /// <summary>
        /// Asks again until the predicate accepts the text; null when canceled.
        /// </summary>
        public string ShowTextFieldSheetAlert(string title, string message, Func<string, bool> predicate, string initialText, bool secure = false)
        {
            var text = initialText;
            do
            {
                // For example, a predicate that rejects empty text reopens the field with the
                // rejected text as its starting value. A null predicate accepts the first answer.
                text = ShowTextField(title, null, message, text, secure);
            }
            while (text != null && predicate != null && !predicate(text));
            return text;
        }

        public IUserLoginResult ShowUserLogin(string password)
        {
            return ShowUserLogin(null, null, password);
        }

        public IUserLoginResult ShowUserLogin(string userName, string domain, string password)
        {
            // The user name and domain are prefilled in the user login view.
            var window = new Client.Views.Login.UserLoginView(null) { Username = userName, Domain = domain };
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new UserLoginResult { Cancel = true };
                }
                // Cancel stays false on Ok; the user name, domain and password come from the view.
                return new UserLoginResult { UserName = window.Username, Domain = window.Domain, Password = window.Password };
            }
            finally
            {
                window.Destroy();
            }
        }

        public IUserLoginResult ShowVNCLogin(string host, bool allowSetUser, string user = null, bool isARD = false)
        {
            // Without allowSetUser only a password is asked, titled with the host, and the given
            // user is returned unchanged. Otherwise the full user login runs with the user
            // prefilled.
            if (!allowSetUser)
            {
                var password = ShowPasswordPrompt(host);
                return new UserLoginResult { Cancel = password == null, UserName = user, Password = password };
            }
            return ShowUserLogin(user, null, null);
        }

        public EmailInfo ShowRDMOSendErrorMessageView(EmailInfo emailInfo, Core.IWindow window = null)
        {
            var view = new Client.Windows.ViewLogsFileWindow(emailInfo, null, window);
            try
            {
                // This window confirms with Accept. The edited EmailInfo comes back then, and null
                // otherwise.
                return view.Run() == (int)Gtk.ResponseType.Accept ? view.EmailInfo : null;
            }
            finally
            {
                view.Destroy();
            }
        }

        public IChangeVaultPasswordResult ShowChangeVaultMasterPassword()
        {
            var window = new Client.Windows.ChangeMasterKeyWindow();
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new ChangeVaultPasswordResult { Canceled = true };
                }
                // The window only closes with Ok once both entries match.
                return new ChangeVaultPasswordResult { Password = window.MasterKey, ConfirmPassword = window.MasterKey };
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISQLiteLoginResult ShowSQLiteChangePassword(bool hideNoPassword = false)
        {
            var window = new Client.Windows.ManagePasswordWindow();
            try
            {
                // The password is returned only on Ok, and Cancel is true otherwise.
                var canceled = window.Run() != (int)Gtk.ResponseType.Ok;
                return new SQLiteLoginResult { Cancel = canceled, Password = canceled ? null : window.Password };
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISQLiteLoginResult ShowSQLiteLogin()
        {
            var password = ShowPasswordPrompt(UIResources.gbPassword);
            return new SQLiteLoginResult { Cancel = password == null, Password = password };
        }

        public int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentialsConnection, bool showClear = false)
        {
            var window = new Client.Windows.Select.SelectPasswordstatePasswordEntryWindow(credentialsConnection);
            try
            {
                // Returns the chosen password's ID, or -1 when not confirmed with Ok, so -1 is the
                // no-choice value callers test for.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.CurrentPassword.PasswordID : -1;
            }
            finally
            {
                window.Destroy();
            }
        }

        public int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentialsConnection, bool showClear = false)
        {
            var window = new Client.Windows.Select.SelectPasswordstatePasswordListEntryWindow(credentialsConnection);
            try
            {
                // The same pattern for password lists: the list ID on Ok, -1 otherwise.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.CurrentPasswordList.PasswordListID : -1;
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISelectKeeperEntry ShowSelectKeeperEntry(KeeperSecurity.Vault.VaultOnline vault, KeeperRecord[] records, string userName, string password)
        {
            var window = new Client.Windows.Select.SelectKeeperCredentialsWindow(vault, records, userName, password);
            try
            {
                // Ok wraps the window's record credentials; any other response returns Canceled
                // true with no entry.
                return window.Run() == (int)Gtk.ResponseType.Ok ? new SelectedKeeperEntry { SelectedEntry = window.KeeperRecordCredentials } : new SelectedKeeperEntry { Canceled = true };
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISelectBitwardenPasswordEntryResult ShowSelectBitwardenEntry(string userName, string password, string customUrl)
        {
            return ShowSelectBitwardenEntry();
        }

        private string ShowPasswordPrompt(string title)
        {
            using (var window = new Client.Views.Login.LoginPasswordView(title, ImageResources.RibbonCredentialsLarge))
            {
                // The password is read before Destroy and returned only for Ok. The using block
                // disposes the view after Destroy.
                var response = window.Run();
                var password = window.Password;
                window.Destroy();
                // null means canceled; ShowSQLiteLogin, ShowStickyPasswordLogin and
                // ShowOfflinePassword test for it.
                return response == (int)Gtk.ResponseType.Ok ? password : null;
            }
        }

        /// <summary>
        /// One line of text in the rename window; null when canceled.
        /// </summary>
        private string ShowTextField(string title, Core.Graphics.IImage icon, string label, string initialText, bool secure)
        {
            var window = new Client.Windows.NewNameWindow();
            try
            {
                // Only the arguments given replace the window's own defaults, so a null title
                // keeps its standard header and a null initial text leaves the old name alone.
                if (title != null)
                {
                    window.HeaderTitle = title;
                }
                if (icon != null)
                {
                    window.HeaderImage = icon.ToPixbuf();
                }
                if (label != null)
                {
                    window.Label = label;
                }
                if (initialText != null)
                {
                    window.OldName = initialText;
                }
                // secure masks the typed text, as ShowTextFieldSheetAlert asks for when called
                // with secure true.
                window.HideText = secure;
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.NewName : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        private class UserLoginResult : IUserLoginResult
        {
            public bool Cancel { get; set; }

            public string Domain { get; set; }

            public string Password { get; set; }

            public string UserName { get; set; }
        }

        private class S3LoginResult : IS3LoginResult
        {
            public bool Canceled { get; set; }

            public string Email { get; set; }

            public string Password { get; set; }
        }

        private class SSHLoginResult : ISSHLoginResult
        {
            public bool Cancel { get; set; }

            public string Password { get; set; }

            public string UserName { get; set; }
        }

        private class StickyPasswordLoginResult : IStickyPasswordLoginResult
        {
            public bool Canceled { get; set; }

            public string Password { get; set; }
        }

        private class ChangeVaultPasswordResult : IChangeVaultPasswordResult
        {
            public bool Canceled { get; set; }

            public string ConfirmPassword { get; set; }

            public string Password { get; set; }
        }

        private class SQLiteLoginResult : ISQLiteLoginResult
        {
            public bool Cancel { get; set; }

            public string Password { get; set; }
        }

        private class SelectedKeeperEntry : ISelectKeeperEntry
        {
            public bool Canceled { get; set; }

            public KeeperRecord SelectedEntry { get; set; }
        }

        public IConnectionLogResult ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog)
        {
            // As for the note, a missing log counts as a cancel.
            if (connectionLog == null)
            {
                return new ConnectionLogResult { Canceled = true };
            }

            // The window shows the session's start and end times and opens on the stored
            // connection name, ticket number and close comment.
            var window = new Client.Windows.ConnectionLogCloseConnectionCommentWindow(connectionLog.StartDateTime, connectionLog.EndDateTime, false)
            {
                Name = connectionLog.ConnectionName,
                TicketNumber = connectionLog.TicketNumber,
                Comment = connectionLog.ClosePrompt
            };
            try
            {
                if (window.Run() != (int)Gtk.ResponseType.Ok)
                {
                    return new ConnectionLogResult { Canceled = true };
                }
                // Canceled stays false; Message is the edited comment and TicketNumber the edited
                // ticket.
                return new ConnectionLogResult { Message = window.Comment, TicketNumber = window.TicketNumber };
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowHubCredentialsMyAccountSettings()
        {
            var window = new Client.Windows.MyAccountSettings.HubMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)Gtk.ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public ISharePasswordResult ShowLastPassLogin(string accountName)
        {
            // The account name is the prompt's title. The password is returned as the passphrase,
            // or null with Canceled true.
            var password = ShowPasswordPrompt(accountName);
            return new PassphraseResult { Canceled = password == null, Passphrase = password };
        }

        public IOfflinePasswordResult ShowOfflinePassword(string password, bool isForceClearVisible)
        {
            var entered = ShowPasswordPrompt(UIResources.gbPassword);
            // Cleared stays false; the password typed, or null on cancel, is returned.
            return new OfflinePasswordResult { Canceled = entered == null, Password = entered };
        }

        public IPasscodeResult ShowPasswordManagerAccessOOB2FA(string title)
        {
            // The generic two-factor window, with no mode and the remember option visible.
            return ShowPasswordManagementTwoFactorLogin(null);
        }

        /// <summary>
        /// UIManager's prompt answers an empty string when canceled.
        /// </summary>
        public ISharePasswordResult ShowPrivateKeyPassphrase()
        {
            var passphrase = UIManager.ShowPrivateKeyPassphrase();
            // An empty passphrase confirmed with Ok is therefore also reported as canceled.
            return new PassphraseResult { Canceled = string.IsNullOrEmpty(passphrase), Passphrase = passphrase };
        }

        public IRDMOLoginResult ShowRDMOLogin(string email, string password, RDMOLoginMode mode, bool hideAutomaticSignIn = false)
        {
            // The email goes in the user name field; AutomaticSignIn stays false.
            var login = ShowLoginUsernamePassword(email, password);
            return new RDMOLoginResult { Canceled = login.Cancel, Email = login.UserName, Password = login.Password };
        }

        public IRSASecurIDOTPResult ShowRSASecurIDPrompt()
        {
            // The two-factor code window without its remember option; its code becomes the OTP.
            var passcode = ShowPasswordManagementTwoFactorLogin(null, false);
            return new RSASecurIDOTPResult { Canceled = passcode.Canceled, OTP = passcode.Result };
        }

        public string ShowRoyalTSPasswordDialog()
        {
            return ShowPasswordPrompt(UIResources.gbPassword);
        }

        public string ShowZohoVaultTwoFactorAuthentification()
        {
            var passcode = ShowPasswordManagementTwoFactorLogin(null, false);
            // The code typed, or null on cancel; the remember option is hidden.
            return passcode.Canceled ? null : passcode.Result;
        }

        /// <summary>
        /// The shared answer of the LastPass and private key passphrase prompts; Key and
        /// TrustThisDevice are not set by them.
        /// </summary>
        private class PassphraseResult : ISharePasswordResult
        {
            public bool Canceled { get; set; }

            public string Key { get; set; }

            public string Passphrase { get; set; }

            public bool TrustThisDevice { get; set; }
        }

        private class OfflinePasswordResult : IOfflinePasswordResult
        {
            public bool Canceled { get; set; }

            public bool Cleared { get; set; }

            public string Password { get; set; }
        }

        private class RDMOLoginResult : IRDMOLoginResult
        {
            public bool AutomaticSignIn { get; set; }

            public bool Canceled { get; set; }

            public string Email { get; set; }

            public string Password { get; set; }
        }

        private class RSASecurIDOTPResult : IRSASecurIDOTPResult
        {
            public bool Canceled { get; set; }

            public string OTP { get; set; }
        }

        /// <summary>
        /// Used both as the list row and as the answer of ShowSelectStickyPasswordEntry.
        /// </summary>
        private class SelectStickyPasswordEntryResult : Core.ISelectStickyPasswordEntryResult
        {
            public long AccountId { get; set; }

            public string AccountName { get; set; }

            public bool Canceled { get; set; }

            public string CredentialUsername { get; set; }
        }

        private class ConvertWithTypeResult : IConvertWithTypeResult
        {
            public bool Canceled { get; set; }

            public string SelectedDetailID { get; set; }

            public ConnectionTypeDescriptor SelectedTypeDescriptor { get; set; }
        }

        /// <summary>
        /// Used both as a list row and as the answer of ShowPasswordManagerAccessDuo2FA; each row
        /// pairs one device with one of its factors.
        /// </summary>
        private class Duo2FAResult : IDuo2FAResult
        {
            public bool Canceled { get; set; }

            public PasswordManagerAccess.Common.DuoDevice DuoDevice { get; set; }

            public PasswordManagerAccess.Common.DuoFactor DuoFactor { get; set; }

            public bool Remember { get; set; }
        }

        /// <summary>
        /// A user name and a masked secret (a plain dialog), prefilled; false when not closed with Ok.
        /// </summary>
        private static bool PromptLogin(string title, string secretLabel, ref string username, ref string secret)
        {
            var dialog = new Gtk.Dialog(title, UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            var usernameEntry = new Gtk.Entry { Text = username ?? string.Empty, ActivatesDefault = true };
            var secretEntry = new Gtk.Entry { Text = secret ?? string.Empty, ActivatesDefault = true, Visibility = false };
            var grid = new Gtk.Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            grid.Attach(new Gtk.Label(UIResources.lblUserName) { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(usernameEntry, 1, 0, 1, 1);
            grid.Attach(new Gtk.Label(secretLabel) { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(secretEntry, 1, 1, 1, 1);
            dialog.ContentArea.PackStart(grid, true, true, 0);
            dialog.DefaultResponse = Gtk.ResponseType.Ok;
            dialog.ShowAll();
            try
            {
                // The ref arguments change only on Ok, so after a cancel callers still hold the
                // values they passed in.
                if ((Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok)
                {
                    return false;
                }

                username = usernameEntry.Text;
                secret = secretEntry.Text;
                return true;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        private class SelectKeePassEntryResult : ISelectKeePassEntry
        {
            public CredentialInfo CustomCredentials { get; set; }

            public bool IsCustomCredentials { get; set; }

            public KeePassAccount KeePassAccount { get; set; }

            public bool Canceled { get; set; }
        }

        private class AwsCreateConnectionOptionsResult : IAwsCreateConnectionOptionsResult
        {
            public bool Canceled { get; set; }

            public string SelectedHost { get; set; }
        }

        /// <summary>
        /// The user name, domain and password an override gives the entry (a plain dialog),
        /// prefilled from the current override; null when canceled. All left empty (and no
        /// credential entry) makes the override empty, which removes it.
        /// </summary>
        private static BaseConnectionOverride ShowOverrideCredentials(Connection currentConnection, BaseConnectionOverride connectionOverride)
        {
            // A given override is edited in place and returned; otherwise a new one is created. On
            // cancel null comes back, and an override passed in is left untouched because its
            // fields are written only after Ok.
            var result = connectionOverride ?? new BaseConnectionOverride();
            var dialog = new Gtk.Dialog(currentConnection.Name, UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            var username = new Gtk.Entry { ActivatesDefault = true, Text = result.UserName ?? string.Empty };
            var domain = new Gtk.Entry { ActivatesDefault = true, Text = result.Domain ?? string.Empty };
            var password = new Gtk.Entry { ActivatesDefault = true, Visibility = false, Text = result.Password ?? string.Empty };
            var grid = new Gtk.Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            grid.Attach(new Gtk.Label(UIResources.lblUserName) { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(username, 1, 0, 1, 1);
            grid.Attach(new Gtk.Label(UIResources.lblDomain) { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(domain, 1, 1, 1, 1);
            grid.Attach(new Gtk.Label(UIResources.lblPassword) { Xalign = 0 }, 0, 2, 1, 1);
            grid.Attach(password, 1, 2, 1, 1);
            dialog.ContentArea.PackStart(grid, true, true, 0);
            dialog.DefaultResponse = Gtk.ResponseType.Ok;
            dialog.ShowAll();
            try
            {
                if ((Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok)
                {
                    return null;
                }

                result.UserName = username.Text;
                result.Domain = domain.Text;
                result.Password = password.Text;
                // For example, all three fields cleared on an override with no
                // CredentialConnectionID gives IsEmpty true and OverrideCredential false. Typing
                // only a user name gives IsEmpty false and OverrideCredential true.
                result.IsEmpty = string.IsNullOrEmpty(username.Text) && string.IsNullOrEmpty(domain.Text) && string.IsNullOrEmpty(password.Text) && string.IsNullOrEmpty(result.CredentialConnectionID);
                result.OverrideCredential = !result.IsEmpty;
                return result;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        private class OpenTrueKeyResult : IOpenTrueKeyResult
        {
            public bool Canceled { get; set; }

            public PasswordManagerAccess.TrueKey.Vault Vault { get; set; }
        }

        private class DuoAuthenticationResult : IDuoAuthenticationResult
        {
            public bool Canceled { get; set; }

            public bool IsAllowed { get; set; }

            public RDMSLoginInfo LoginInfo { get; set; }

            public string Passcode { get; set; }
        }

        /// <summary>
        /// The code sent to the account, asked again until it is the one expected; false when canceled.
        /// </summary>
        private static bool ValidateTwoFactorCode(TwoFactorInfo info, string invalidMessage)
        {
            while (true)
            {
                var code = PromptText(info.AccountName, UIResources.lblCode, string.Empty, out var canceled);
                if (canceled)
                {
                    return false;
                }

                // The typed code is trimmed and compared exactly with ValidationCode, so " 123456
                // " matches "123456". A wrong code shows invalidMessage and the loop asks again
                // until a match or a cancel.
                if (code.Trim() == info.ValidationCode)
                {
                    return true;
                }

                UIManager.ShowErrorMessage(invalidMessage);
            }
        }

        /// <summary>
        /// DialogResult tells the kind of answer: OK for a code typed, Retry for a push action,
        /// Cancel when nothing was chosen.
        /// </summary>
        private class KeeperTwoFactorResult : IKeeperTwoFactorResult
        {
            public DialogResult DialogResult { get; set; }

            public string Code { get; set; }

            public TwoFactorDuration Duration { get; set; }

            public TwoFactorPushAction PushAction { get; set; }

            public ITwoFactorChannelInfo ChannelInfo { get; set; }
        }

        #endregion

        #region Dialogs the GTK client does not have

        // Prompts with no window of their own: a plain dialog where the callers need one; the
        // others still say so by throwing.

        public bool ConfigureAzureMFA(TwoFactorInfo userTwoFactorInfo, bool canConfigureLater)
        {
            // The account the server's Azure MFA calls; the user confirms it at its own login when
            // that can be done later.
            var accountName = PromptText(BusinessResources.TwoFactorAuthenticationType_AzureMFA, UIResources.lblUserName, userTwoFactorInfo.AccountName, out var canceled);
            // A cancel leaves userTwoFactorInfo unchanged.
            if (canceled)
            {
                return false;
            }

            // The account is saved and the type set to Azure MFA. Exactly one of IsPreConfigured
            // and IsConfigured is set: canConfigureLater true gives pre-configured, false gives
            // configured.
            userTwoFactorInfo.AccountName = accountName;
            userTwoFactorInfo.AuthenticationType = TwoFactorAuthenticationType.AzureMFA;
            userTwoFactorInfo.IsPreConfigured = canConfigureLater;
            userTwoFactorInfo.IsConfigured = !canConfigureLater;
            return true;
        }

        public bool ConfigureAzureMFAPreconfigured(TwoFactorInfo info)
        {
            // Only the account name changes here; the type and the configured flags stay as they
            // were.
            var accountName = PromptText(BusinessResources.TwoFactorAuthenticationType_AzureMFA, UIResources.lblUserName, info.AccountName, out var canceled);
            if (canceled)
            {
                return false;
            }

            info.AccountName = accountName;
            return true;
        }

        public bool ConfigureEmailAuthenticator(TwoFactorInfo info, ISecurityManager manager, bool canConfigureLater)
        {
            // The address; when it can be done later the user validates it at its own login,
            // otherwise the code is sent to it now and must be typed back.
            var email = PromptText(BusinessResources.TwoFactorAuthenticationType_Email, UIResources.lblEmail, info.AccountName, out var canceled);
            if (canceled)
            {
                return false;
            }

            // AccountName is set before the send below, since the send call is given the whole
            // info.
            info.AccountName = email;
            info.AuthenticationType = TwoFactorAuthenticationType.Email;
            if (canConfigureLater)
            {
                info.IsPreConfigured = true;
                info.IsConfigured = false;
                return true;
            }

            // Guid.Empty is passed as the user id. The validation result is stored in IsConfigured
            // and also returned, so a cancel during validation leaves IsConfigured false.
            EmailTwoFactorDescriptor.SendConfigurationTwoFactorEmail(info, Guid.Empty, manager);
            info.IsConfigured = ValidateTwoFactorCode(info, MsgResources.UnableToValidateYourEmailCode);
            return info.IsConfigured;
        }

        public bool ConfigureEmailAuthenticatorPreconfigured(TwoFactorInfo userTwoFactorInfo, string accountName, ISecurityManager manager, Guid userId)
        {
            // The code was sent to the address; it must be typed back.
            return ValidateTwoFactorCode(userTwoFactorInfo, MsgResources.UnableToValidateYourEmailCode);
        }

        public bool ConfigureSms(TwoFactorInfo info, ISecurityManager manager, bool canConfigureLater, Guid userID)
        {
            // The phone number; when it can be done later the user validates it at its own login,
            // otherwise the code is sent to it now and must be typed back.
            var phone = PromptText(BusinessResources.TwoFactorAuthenticationType_Sms, UIResources.lblPhone, info.AccountName, out var canceled);
            if (canceled)
            {
                return false;
            }

            info.AccountName = phone;
            info.AuthenticationType = TwoFactorAuthenticationType.Sms;
            if (canConfigureLater)
            {
                info.IsPreConfigured = true;
                info.IsConfigured = false;
                return true;
            }

            // userID and manager are passed on for the send. As with email, the validation result
            // becomes IsConfigured.
            SmsTwoFactorDescriptor.SendConfigurationTwoFactorSms(info, userID, manager);
            info.IsConfigured = ValidateTwoFactorCode(info, MsgResources.UnableToValidateYourSmsCode);
            return info.IsConfigured;
        }

        public bool ConfigureSmsPreconfigured(TwoFactorInfo userTwoFactorInfo, bool isTwilioActivated)
        {
            // The phone number (prefilled), the code sent to it, then typed back.
            var phone = PromptText(BusinessResources.TwoFactorAuthenticationType_Sms, UIResources.lblPhone, userTwoFactorInfo.AccountName, out var canceled);
            if (canceled)
            {
                return false;
            }

            userTwoFactorInfo.AccountName = phone;
            userTwoFactorInfo.IsTwilio = isTwilioActivated;
            // IsTwilio is set from the argument before the send, which gets no user id and no
            // security manager.
            SmsTwoFactorDescriptor.SendConfigurationTwoFactorSms(userTwoFactorInfo, Guid.Empty, null);
            return ValidateTwoFactorCode(userTwoFactorInfo, MsgResources.UnableToValidateYourSmsCode);
        }

        public void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode)
        {
            // ActionManager runs the entry in the given open mode.
            ActionManager.ExecuteEntry(currentConnection, openConnectionMode);
        }

        public void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode)
        {
            ActionManager.ExecuteMacroScript(currentConnection, sessionTool, mode);
        }

        public void ExportToUserFiles(Connection[] connections, string fileName, SecureString masterKey)
        {
            throw new NotSupportedException();
        }

        public Client.ITreeListNode FindTreeNodeGroup(Client.ITreeListNode treeNode, string groupName)
        {
            throw new NotSupportedException();
        }

        public string GetSecretServerCommentary()
        {
            // Null when canceled.
            return PromptText("Secret Server", UIResources.lblViewEntryComment, string.Empty, out _);
        }

        public void Initialize()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reading this property throws.
        /// </summary>
        public IBaseMenuManager MainMenuEditMenuManager => throw new NotSupportedException();

        public IPromptCyberArkAIMResult PromptCyberArkAIMReason()
        {
            // The prompt's canceled flag and text go straight into the result; Result is null on
            // cancel.
            var reason = PromptText("CyberArk", UIResources.lblViewEntryComment, string.Empty, out var canceled);
            return new PromptCyberArkAIMResult { Canceled = canceled, Result = reason };
        }

        public bool PromptForCertificate(X509Certificate certificate, string host)
        {
            // The certificate the host presented is accepted only when the user says so.
            var message = $"{host}{Environment.NewLine}{certificate.Subject}{Environment.NewLine}{certificate.Issuer}{Environment.NewLine}{certificate.GetCertHashString()}";
            // The message lists the host, subject, issuer and certificate hash, one per line. The
            // question runs through InvokeAndReturn, and only Yes returns true.
            return ThreadManager.InvokeAndReturn(() => UIManager.ShowYesNoQuestionMessage(message) == DialogResult.Yes);
        }

        public IPamCheckOutApprovalResult PromptPamCheckoutApproval(Daldevel.Server.Pam.Dto.PamCheckout pamCheckout, bool isCheckIn)
        {
            throw new NotSupportedException();
        }

        public void RefreshNavigationToolbar()
        {
            throw new NotSupportedException();
        }

        public BaseConnectionDataSource SelectDataSource()
        {
            // The data source list; Accept (its Ok) gives the data source selected in it.
            var window = new Client.Windows.DataSourceOptionsWindow();
            try
            {
                // Any response other than Accept gives null.
                return (Gtk.ResponseType)window.Run() == Gtk.ResponseType.Accept ? window.CurrentDataSource : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public EntrySummary SelectDpsEntry(IRDMSConnectionDataSource datasource, Guid repositoryId)
        {
            // Null when canceled.
            var window = new Client.Windows.Select.SelectDPSCredentialEntryWindow(datasource, repositoryId);
            try
            {
                // The selected entry summary on Ok.
                return window.Run() == (int)Gtk.ResponseType.Ok ? window.SelectedEntry : null;
            }
            finally
            {
                window.Destroy();
            }
        }

        public DuoDevice SelectDuoDevice(DuoDevice[] duoDevices)
        {
            // Null when canceled.
            return ThreadManager.InvokeAndReturn(() => SelectFromList("Duo", duoDevices, device => device.ToString()));
        }

        public string SelectGoToAssistComputer(string companyId, string acessToken)
        {
            // The unattended computers of the company ("name (status)"); the id of the one chosen,
            // null when canceled.
            var machines = GoToAssistHelper.GetUnnatendedMachines(companyId, acessToken).ToArray();
            // The machine list is fetched on the calling thread before any dialog opens; only the
            // list dialog runs through InvokeAndReturn. The ?. turns a cancel into null instead of
            // throwing.
            return ThreadManager.InvokeAndReturn(() => SelectFromList("GoToAssist", machines, m => $"{m.MachineName} ({m.MachineStatus})"))?.MachineUuid;
        }

        public ISelectPamEntry SelectPamEntry(Daldevel.Server.ApiWrapper.Models.Pam.Dto.BrokeringTreeItem pamCredentials)
        {
            throw new NotSupportedException();
        }

        public IRebexTargetTypeResult SelectRebexTargetType()
        {
            throw new NotSupportedException();
        }

        public ISelectRoboFormPasswordEntryResult SelectRoboFormPassword()
        {
            throw new NotSupportedException();
        }

        public ISelectRoboFormPasswordEntryResult SelectRoboFormTwoFactorPassword()
        {
            throw new NotSupportedException();
        }

        public ITerminalTargetTypeResult SelectTerminalTargetType()
        {
            throw new NotSupportedException();
        }

        public string SelectVariable(SelectVariableParameter parameter)
        {
            // The data source variables (global), the variables of the entries (grouped) and the
            // environment variables (%NAME%), as asked; null when canceled.
            var names = new List<string>();
            if (parameter.IncludeGlobal || parameter.IncludeDatabase)
            {
                // The data source settings chain is null-checked at each step, so a missing data
                // source adds nothing; variables with empty names are dropped.
                names.AddRange(DataSourceManager.DataSource?.GetDataSourceSettings()?.DataSourceVariables?.Select(v => v.Name).Where(n => !string.IsNullOrEmpty(n)) ?? new string[0]);
            }

            if (parameter.HasGroup || parameter.IncludeCustom || parameter.IncludeSession)
            {
                names.AddRange(VariableManager.Variables?.Select(v => v.Name) ?? new string[0]);
            }

            if (parameter.IncludeEnvironment)
            {
                // Environment names are sorted and wrapped; for example, PATH becomes %PATH%.
                names.AddRange(Environment.GetEnvironmentVariables().Keys.Cast<string>().OrderBy(n => n).Select(n => "%" + n + "%"));
            }

            // Distinct drops repeated names and keeps the first occurrence, so the global, entry
            // and environment order is kept.
            return SelectFromList(UIResources.gbCustomVariables, names.Distinct().ToArray(), name => name);
        }

        public void SetToolbarItemsVisibility()
        {
            throw new NotSupportedException();
        }

        public DialogResult ShowAttachment(AttachmentItem attachment, bool isNew, string filename = "")
        {
            // The title (the file's name without extension by default) and description; Ok sets
            // them on the attachment, with the file it is saved from.
            var dialog = new Gtk.Dialog(UIResources.lblName, UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            // For example, a new attachment with no title and filename /tmp/report.pdf opens with
            // the title report; an existing one opens on its own title.
            var title = new Gtk.Entry { ActivatesDefault = true, Text = isNew && string.IsNullOrEmpty(attachment.Title) ? Path.GetFileNameWithoutExtension(filename ?? string.Empty) : attachment.Title ?? string.Empty };
            var description = new Gtk.Entry { ActivatesDefault = true, Text = attachment.Description ?? string.Empty };
            var grid = new Gtk.Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            grid.Attach(new Gtk.Label(UIResources.lblName) { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(title, 1, 0, 1, 1);
            grid.Attach(new Gtk.Label(UIResources.lblDescription) { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(description, 1, 1, 1, 1);
            dialog.ContentArea.PackStart(grid, true, true, 0);
            dialog.DefaultResponse = Gtk.ResponseType.Ok;
            dialog.ShowAll();
            try
            {
                if ((Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok)
                {
                    return DialogResult.Cancel;
                }

                attachment.Title = title.Text;
                attachment.Description = description.Text;
                // An empty filename leaves the stored file name as it was.
                if (!string.IsNullOrEmpty(filename))
                {
                    attachment.Filename = filename;
                }

                if (isNew)
                {
                    // New attachments get the new-tab display mode.
                    attachment.DisplayMode = ConnectionDisplayMode.NewTab;
                }

                return DialogResult.OK;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public IAwsCreateConnectionOptionsResult ShowAwsCreateConnectionOptions(List<KeyValuePair<AwsHostType, string>> availableHostTypes)
        {
            // One line a host of the instance: "type: host".
            var host = SelectFromList("AWS", availableHostTypes.ToArray(), h => h.Key + ": " + h.Value);
            // On cancel SelectFromList gives the default pair, whose Value is null, and that null
            // Value marks the cancel.
            return new AwsCreateConnectionOptionsResult { Canceled = host.Value == null, SelectedHost = host.Value };
        }

        public DialogResult ShowAwsQuickConnect(AwsInstance awsInstance, Connection connection)
        {
            // The login of the PuTTY session opened on the instance.
            var loginName = connection.Putty.LoginName;
            var password = connection.Putty.Password;
            // The instance's name or DNS name titles the dialog; the PuTTY login name and password
            // are written back only on Ok.
            if (!PromptLogin(awsInstance.NameOrDnsName, UIResources.lblPassword, ref loginName, ref password))
            {
                return DialogResult.Cancel;
            }

            connection.Putty.LoginName = loginName;
            connection.Putty.Password = password;
            return DialogResult.OK;
        }

        public void ShowBatchActionResults(BatchActionResults batchActionResults)
        {
            // One line an entry: its name, status and message, under the counts.
            var text = new System.Text.StringBuilder();
            // The header reads successes over total, for example 3 / 5.
            text.AppendLine($"{batchActionResults.SuccessCount} / {batchActionResults.ResultCount}");
            foreach (var result in batchActionResults.Results)
            {
                // An entry the data source engine can't find is shown by its ID instead of a name.
                var name = EngineCurrencyManager.DataSourceEngine.FindConnection(result.ConnectionId, null)?.Name ?? result.ConnectionId.ToString();
                text.AppendLine($"{name}\t{result.Status}\t{result.Message}");
            }

            // The report opens in the log file viewer with no file name, without scrolling to the
            // end and with canClear false.
            UIManager.ShowLogFile(text.ToString(), string.Empty, false, false);
        }

        public bool ShowChangePassword(SecuritySubDataSource securitySubDataSource, UserEntity user = null, bool isCustomUser = false, bool canCancel = true)
        {
            // The current password, then the new one (typed twice in the password window); the data
            // source changes it or says why not.
            var oldPassword = UIManager.ShowLoginPassword(user?.Name ?? string.Empty, null, UIResources.lblPassword);
            // A null answer to the current password ends here with false, before the second window
            // opens.
            if (oldPassword == null)
            {
                return false;
            }

            string newPassword;
            var window = new Client.Windows.ManagePasswordWindow();
            try
            {
                // An empty new password counts as a cancel.
                if ((Gtk.ResponseType)window.Run() != Gtk.ResponseType.Ok || string.IsNullOrEmpty(window.Password))
                {
                    return false;
                }

                newPassword = window.Password;
            }
            finally
            {
                window.Destroy();
            }

            // Both passwords are converted to SecureString for the data source. On refusal its
            // message is shown and false is returned.
            if (!securitySubDataSource.ChangePassword(user, oldPassword.ToSecureString(), newPassword.ToSecureString(), out var message))
            {
                UIManager.ShowErrorMessage(message);
                return false;
            }

            return true;
        }

        public BaseConnectionOverride ShowConnectionOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode, bool supportPamCredentials)
        {
            // The connection, credential, data entry and group override views share this one plain
            // credentials dialog.
            return ShowOverrideCredentials(currentConnection, connectionOverride);
        }

        public IStatusMessageResult ShowConnectionStatusMessage(Connection connection, string message)
        {
            // The message shown with the status, prefilled with the current one.
            var text = PromptText(connection.Name, UIResources.lblMessage, message, out var canceled);
            // Canceled and the text come straight from PromptText; Message is null on cancel.
            return new StatusMessageResult { Canceled = canceled, Message = text };
        }

        public BaseConnectionOverride ShowCredentialOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode)
        {
            return ShowOverrideCredentials(currentConnection, connectionOverride);
        }

        public BaseConnectionOverride ShowDataEntryOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode)
        {
            return ShowOverrideCredentials(currentConnection, connectionOverride);
        }

        public bool ShowDownloadFreeEditionMessage()
        {
            throw new NotSupportedException();
        }

        public bool ShowDownloadProgress(string sourceUrl, string destinationPath)
        {
            throw new NotSupportedException();
        }

        public IDuoAuthenticationResult ShowDuoAuthenticationLogin(DuoDevice device, TwoFactorUsageMode usageMode, string accountName, Func<DuoCapability, string, string, CancellationToken?, RDMSLoginInfo> getDuoAuthenticationChoice = null)
        {
            // The way to confirm, among the device's capabilities: a passcode typed (MobileOtp) goes
            // back to the caller; the others are answered by the server through
            // getDuoAuthenticationChoice. Without it nothing here can allow the login.
            if (device == null)
            {
                return new DuoAuthenticationResult { Canceled = true };
            }

            // Capabilities are cast to nullable so that the cancel default is null and can't be
            // mistaken for the first capability value. A null array gives an empty list.
            var capabilities = (device.Capabilities ?? new DuoCapability[0]).Select(c => (DuoCapability?)c).ToArray();
            var capability = ThreadManager.InvokeAndReturn(() => SelectFromList(device.ToString(), capabilities, c => c.ToString()));
            if (capability == null)
            {
                return new DuoAuthenticationResult { Canceled = true };
            }

            // A mobile OTP is only typed here; checking it is left to the caller through Passcode.
            if (capability == DuoCapability.MobileOtp)
            {
                var passcode = ThreadManager.InvokeAndReturn(() => PromptText(device.ToString(), UIResources.lblPasscode, string.Empty, out _));
                return new DuoAuthenticationResult { Canceled = passcode == null, Passcode = passcode };
            }

            if (getDuoAuthenticationChoice == null)
            {
                // Without a callback the result is neither canceled nor allowed.
                return new DuoAuthenticationResult();
            }

            RDMSLoginInfo loginInfo;
            // A wait indicator with a delay of 500 covers the callback; a null login info means
            // the login is not allowed.
            using (new WaitProgressHandler(UIResources.lblWaitingProcess, 500))
            {
                loginInfo = getDuoAuthenticationChoice(capability.Value, device.Device, null, null);
            }

            return new DuoAuthenticationResult { IsAllowed = loginInfo != null, LoginInfo = loginInfo };
        }

        public ConnectionPlayList ShowEditPlayList(ConnectionPlayList playList)
        {
            throw new NotSupportedException();
        }

        public void ShowEmbeddedTerminalSessions(Connection connection, string host, string domain, string username, string password)
        {
            throw new NotSupportedException();
        }

        public void ShowFreeUpgradePeriodOver()
        {
            UIManager.ShowMessage(MsgResources.AnUpdateWasFoundBuYourFreeUpgradePeriodIsExpiredDo);
        }

        public string ShowGoToAssistLogin(string username, string password, bool autoLogin, string redirectUrl, string authenticationUrl)
        {
            // The sign-in page in a browser window; the code is read from the address it is sent
            // back to (redirectUrl?code=...). Null when the window is closed first.
            return ThreadManager.InvokeAndReturn(() =>
            {
                string code = null;
                var view = new Client.Views.Login.AzureAuthenticationView();
                view.OnNavigating += (sender, uri, html) =>
                {
                    // The code == null test makes only the first redirect count, so a later
                    // navigation can't overwrite it.
                    if (code == null && uri.AbsoluteUri.StartsWith(redirectUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        // For example, redirectUrl?state=x&code=ab%2Bcd gives ab+cd. A redirect
                        // with no code parameter stores an empty string, which the return below
                        // turns into null.
                        code = uri.Query.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2 && p[0] == "code").Select(p => Uri.UnescapeDataString(p[1])).FirstOrDefault() ?? string.Empty;
                        sender.Close();
                    }
                };
                view.Open(authenticationUrl);
                return string.IsNullOrEmpty(code) ? null : code;
            });
        }

        public BaseConnectionOverride ShowGroupOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode)
        {
            return ShowOverrideCredentials(currentConnection, connectionOverride);
        }

        public DialogResult ShowKeePassMyAccountSettings()
        {
            // The database and password of the user's settings (the key file stays); Ok saves them.
            var settings = DataSourceManager.UserSettings;
            var dialog = new Gtk.Dialog("KeePass", UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            var database = new Gtk.FileChooserButton(UIResources.lblDatabase, Gtk.FileChooserAction.Open);
            var password = new Gtk.Entry { Visibility = false, ActivatesDefault = true, Text = settings.KeePassPassword ?? string.Empty };
            // An unset file name leaves the chooser empty instead of pointing it at an empty path.
            if (!string.IsNullOrEmpty(settings.KeePassFilename))
            {
                database.SetFilename(settings.KeePassFilename);
            }

            var grid = new Gtk.Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            grid.Attach(new Gtk.Label(UIResources.lblDatabase) { Xalign = 0 }, 0, 0, 1, 1);
            grid.Attach(database, 1, 0, 1, 1);
            grid.Attach(new Gtk.Label(UIResources.lblPassword) { Xalign = 0 }, 0, 1, 1, 1);
            grid.Attach(password, 1, 1, 1, 1);
            dialog.ContentArea.PackStart(grid, true, true, 0);
            dialog.DefaultResponse = Gtk.ResponseType.Ok;
            dialog.ShowAll();
            try
            {
                if ((Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok)
                {
                    return DialogResult.Cancel;
                }

                // A chooser with no file gives an empty file name, not null. Both settings are
                // then saved together.
                settings.KeePassFilename = database.Filename ?? string.Empty;
                settings.KeePassPassword = password.Text;
                DataSourceManager.SaveUserSettings();
                return DialogResult.OK;
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public string ShowKeeperSSOLogin(string actionInfoSsoLoginUrl)
        {
            // The SSO page opens in the browser; the token it gives at its end is pasted here.
            return ThreadManager.InvokeAndReturn(() =>
            {
                // xdg-open hands the URL to the desktop's default handler. The prompt shows the
                // URL as its label and returns null on cancel.
                System.Diagnostics.Process.Start("xdg-open", actionInfoSsoLoginUrl);
                return PromptText("Keeper SSO", actionInfoSsoLoginUrl, string.Empty, out _);
            });
        }

        public ConnectionPlayList ShowLastOpenPlayList(Connection[] connections)
        {
            // The entries open at the last exit are listed; Yes opens them again, No gives null.
            var names = string.Join(Environment.NewLine, connections.Select(c => c.NameFull));
            // Yes wraps the connections in a play list with an empty name.
            return UIManager.ShowYesNoQuestionMessage(names) == DialogResult.Yes ? new ConnectionPlayList(string.Empty, connections) : null;
        }

        public PasswordManagerAccess.OnePassword.Ui.Passcode ShowOnePasswordTwoFactorLogin()
        {
            var passcode = ShowPasswordManagementTwoFactorLogin(null);
            // The generic two-factor window supplies the code and the remember flag; null on
            // cancel.
            return passcode.Canceled ? null : new PasswordManagerAccess.OnePassword.Ui.Passcode(passcode.Result, passcode.Remember);
        }

        public bool ShowPackDataSource()
        {
            throw new NotSupportedException();
        }

        public bool ShowPassPortalMyAccountSettings()
        {
            // The user name and password of the user's settings; Ok saves them.
            var settings = DataSourceManager.UserSettings;
            var username = settings.PassPortalUsername;
            var password = settings.PassPortalPassword;
            // The password label is used for the secret field; the settings are saved only on Ok.
            if (!PromptLogin("PassPortal", UIResources.lblPassword, ref username, ref password))
            {
                return false;
            }

            settings.PassPortalUsername = username;
            settings.PassPortalPassword = password;
            DataSourceManager.SaveUserSettings();
            return true;
        }

        public string ShowPassPortalTwoFactorLogin(string twoFactorType)
        {
            throw new NotSupportedException();
        }

        public void ShowPasswordHistory(Connection connection)
        {
            throw new NotSupportedException();
        }

        public IDuo2FAResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.Common.DuoDevice[] devices, bool showUsePasscode, bool showRememberMe, bool showPhone = true)
        {
            // One line a factor of each device ("device: factor"); the passcode and the phone factors
            // only when asked for.
            var choices = devices
                .SelectMany(device => device.Factors.Select(factor => new Duo2FAResult { DuoDevice = device, DuoFactor = factor }))
                .Where(choice => showUsePasscode || choice.DuoFactor != PasswordManagerAccess.Common.DuoFactor.Passcode)
                .Where(choice => showPhone || (choice.DuoFactor != PasswordManagerAccess.Common.DuoFactor.Call && choice.DuoFactor != PasswordManagerAccess.Common.DuoFactor.SendPasscodesBySms))
                .ToArray();
            var selected = ThreadManager.InvokeAndReturn(() => SelectFromList("Duo", choices, choice => choice.DuoDevice.Name + ": " + choice.DuoFactor));
            return selected ?? new Duo2FAResult { Canceled = true };
        }

        public bool ShowRDMSChangePassword(Guid changePasswordID, SecuritySubDataSource securitySubDataSource, bool isCustomUser, CustomUserPasswordPolicy customUserPasswordPolicy)
        {
            // The new password (typed twice in the password window), sent under the change request
            // the server gave.
            var window = new Client.Windows.ManagePasswordWindow();
            try
            {
                if ((Gtk.ResponseType)window.Run() != Gtk.ResponseType.Ok || string.IsNullOrEmpty(window.Password))
                {
                    return false;
                }

                // The cast requires an RDMSSecuritySubDataSource; any other kind throws
                // InvalidCastException.
                return ((RDMSSecuritySubDataSource)securitySubDataSource).ChangePassword(changePasswordID, window.Password);
            }
            finally
            {
                window.Destroy();
            }
        }

        public bool ShowRSASecurIDMyAccountSettings()
        {
            // The user name and PIN of the user's settings; Ok saves them.
            var settings = DataSourceManager.UserSettings;
            var username = settings.RSASecurIDUsername;
            var pin = settings.RSASecurIDPin;
            // The PIN is masked as the secret; both values are saved only on Ok.
            if (!PromptLogin("RSA SecurID", UIResources.lblPIN, ref username, ref pin))
            {
                return false;
            }

            settings.RSASecurIDUsername = username;
            settings.RSASecurIDPin = pin;
            DataSourceManager.SaveUserSettings();
            return true;
        }

        public IRefactoringConvertToResult ShowRefactoringConvertToCredential(string connectionName)
        {
            // This and the two convert-to variants below propose the current name as the new
            // entry's name and keep the entry in the same group; the name is null on cancel.
            var name = PromptText(connectionName, UIResources.lblName, connectionName, out var canceled);
            return new RefactoringConvertToResult { Canceled = canceled, EntryName = name, KeepInTheSameGroup = true };
        }

        public IRefactoringConvertToResult ShowRefactoringConvertToDataEntry(string connectionName)
        {
            var name = PromptText(connectionName, UIResources.lblName, connectionName, out var canceled);
            return new RefactoringConvertToResult { Canceled = canceled, EntryName = name, KeepInTheSameGroup = true };
        }

        public IRefactoringConvertToResult ShowRefactoringConvertToWebEntry(string connectionName)
        {
            var name = PromptText(connectionName, UIResources.lblName, connectionName, out var canceled);
            return new RefactoringConvertToResult { Canceled = canceled, EntryName = name, KeepInTheSameGroup = true };
        }

        public IConvertWithTemplateResult ShowRefactoringConvertWithTemplate()
        {
            // The template is chosen in the template window; the entries keep what makes them
            // theirs (host, group, description, information, image, VPN, and their credentials
            // unless the template's are asked for) and their own sub entries.
            var selection = ShowSelectTemplate(Daldevel.RemoteDesktopManager.Kernel.Kernel.TemplateService.Templates.ToArray());
            // Only an OK answer with a template id counts. The template window's Yes answer, which
            // has no id, is treated as a cancel.
            if (selection.Result != DialogResult.OK || string.IsNullOrEmpty(selection.TemplateId))
            {
                return new ConvertWithTemplateResult { Canceled = true };
            }

            return new ConvertWithTemplateResult
            {
                TemplateID = selection.TemplateId,
                KeepCredentials = !selection.UseCredentialsFromTemplate,
                KeepCustomImage = true,
                KeepDescription = true,
                KeepGroup = true,
                KeepHost = true,
                KeepInformation = true,
                KeepVPN = true
            };
        }

        public IConvertWithTypeResult ShowRefactoringConvertWithType()
        {
            // The entry types, by name; the converted entries keep their own sub type (no detail).
            var descriptor = SelectFromList(UIResources.lblType, ConnectionTypeManager.Descriptors.OrderBy(d => d.Name).ToArray(), d => d.Name);
            // A null descriptor, from a cancel or an Ok with no row selected, marks the cancel.
            return new ConvertWithTypeResult { Canceled = descriptor == null, SelectedTypeDescriptor = descriptor };
        }

        public IExtractCredentialResult ShowRefactoringExtractCredentialEntry(Connection connection)
        {
            // Null when canceled; the credential entry goes beside the entry, for it alone.
            var name = PromptText(connection.Name, UIResources.lblName, connection.Name, out var canceled);
            // ApplyToAllMatchingSession stays false.
            return canceled ? null : new ExtractCredentialResult { NewCredentialEntryName = name, CreateCredentialInSameGroup = true };
        }

        public Connection[] ShowRefactoringMatchingEntryList(Connection[] matchingConnections)
        {
            // The matching entries are listed; Ok takes them all, Cancel gives null.
            var names = string.Join(Environment.NewLine, matchingConnections.Select(c => c.NameFull));
            // The names are joined one per line, using each entry's full name.
            return UIManager.ShowOkCancelWarningMessage(names) == DialogResult.OK ? matchingConnections : null;
        }

        public string ShowRefactoringNewVPNEntry(Connection connection)
        {
            // The name of the new VPN entry; null when canceled.
            return PromptText(UIResources.lblName, UIResources.lblName, connection.Name + " VPN", out _);
        }

        public IRefactoringSelectParentResult ShowRefactoringSelectConnectionForParent(Connection[] availableParents)
        {
            // The parent is picked first, and a null pick cancels before any question is asked.
            var parent = UIManager.ShowSelectEntry(availableParents, UIResources.lblParentConnection);
            if (parent == null)
            {
                return new RefactoringSelectParentResult { Canceled = true };
            }

            // The new sub entries take the parent's credentials and VPN when asked.
            return new RefactoringSelectParentResult
            {
                NewParent = parent,
                UseParentCredentials = UIManager.ShowYesNoQuestionMessage(UIResources.lblInherited + ": " + UIResources.gbCredentials) == DialogResult.Yes,
                UseInheritedVPN = UIManager.ShowYesNoQuestionMessage(UIResources.lblInherited + ": VPN") == DialogResult.Yes
            };
        }

        public void ShowRequiredInstall(string message, string url, Core.Graphics.IImage image)
        {
            // Yes opens the download page of what is missing.
            if (UIManager.ShowYesNoQuestionMessage(message) == DialogResult.Yes)
            {
                TrackingManager.OpenUrl(url);
            }
        }

        public IResetPasswordResult ShowResetPassword()
        {
            throw new NotSupportedException();
        }

        public int ShowSSHServerAuthenticationDialog(int code, string fingerprint)
        {
            throw new NotSupportedException();
        }

        public Connection ShowSelectCredentialsFromListReturnConnection(string group, bool showCredentialsFromPrivateVault = false, bool isPrivateVaultSearch = false)
        {
            throw new NotSupportedException();
        }

        public void ShowSelectFromObjectList(string title, IEnumerable<object> list, Action<object> result)
        {
            throw new NotSupportedException();
        }

        public ISelectKasperskyPasswordManagerEntryResult ShowSelectKasperskyPasswordManagerEntry()
        {
            // One line a credential of each account of the opened vault: "account\name".
            var entries = (KasperskyManager.GetAccounts() ?? new PasswordManagerAccess.Kaspersky.Account[0])
                .SelectMany(account => account.Credentials.Select(credentials => new SelectedKasperskyEntry { SelectedAccount = account, SelectedCredentials = credentials }))
                .ToArray();
            // A credential with no name is labeled by its user name. A null account list from the
            // manager gives an empty picker.
            var selected = SelectFromList(BusinessResources.CredentialResolverConnectionType_KasperskyPasswordManager, entries,
                entry => entry.SelectedAccount.Name + "\\" + (string.IsNullOrEmpty(entry.SelectedCredentials.Name) ? entry.SelectedCredentials.Username : entry.SelectedCredentials.Name));
            return selected ?? new SelectedKasperskyEntry { Canceled = true };
        }

        public ISelectKeePassEntry ShowSelectKeePassEntry(KeePassSettings settings)
        {
            // The entries of the database (the filtered list when there is one), by name.
            var accounts = settings.FilteredAccountList ?? KeePassManager.GetEntriesDirect(settings) ?? new KeePassAccount[0];
            // A null KeePassAccount means canceled, whether from Cancel or from Ok without a
            // selection.
            var account = SelectFromList("KeePass", accounts, a => a.Name);
            return new SelectKeePassEntryResult { Canceled = account == null, KeePassAccount = account };
        }

        public ISelectOnePasswordEntryResult ShowSelectOnePasswordEntry(CredentialsConnection credentialsConnection)
        {
            // The keychain of the entry's database; canceled when it can't be opened.
            var keyChain = OnePasswordManager.GetKeyChain(credentialsConnection);
            // A null keychain returns a cancel without opening the picker.
            return keyChain == null
                ? new SelectOnePasswordEntryResult { Canceled = true }
                : ShowSelectOnePasswordEntry(credentialsConnection.OnePasswordDatabase, keyChain);
        }

        public ISelectOnePasswordEntryResult ShowSelectOnePasswordEntry(string database, Keychain keyChain)
        {
            // The items of the opened keychain (folders left out), by name.
            var item = SelectFromList(database, keyChain.Items.Where(i => !i.IsFolder).ToArray(), i => i.Name);
            // The item's Id is returned as UuId.
            return item == null
                ? new SelectOnePasswordEntryResult { Canceled = true }
                : new SelectOnePasswordEntryResult { Name = item.Name, UuId = item.Id };
        }

        public PMProToken ShowSelectPMProAccount()
        {
            // One of the accounts of the user's settings; null when canceled.
            return SelectFromList("PMPro", DataSourceManager.UserSettings.PMProTokenArray, token => $"{token.UserName} ({token.Workstation})");
        }

        public ISelectRoboFormPasswordEntryResult ShowSelectRobotoRepository(string roboFormEmail, string password, string roboFormUsernameKey)
        {
            throw new NotSupportedException();
        }

        public ScreenConnectConnection ShowSelectScreenConnectSession(Business.Helpers.ScreenConnect.ScreenConnectServer screenConnectServer, IEnumerable<Business.Helpers.ScreenConnect.ScreenConnectSession> sessions)
        {
            throw new NotSupportedException();
        }

        public Core.ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string username, string password, IEnumerable<PasswordManagerAccess.StickyPassword.Account> accountList, string accountName)
        {
            // One line a credential of each account: "account\username"; the account named is listed first.
            var entries = accountList
                .OrderBy(account => account.Name != accountName)
                .SelectMany(account => account.Credentials.Select(credentials => new SelectStickyPasswordEntryResult { AccountId = account.Id, AccountName = account.Name, CredentialUsername = credentials.Username }))
                .ToArray();
            // OrderBy on account.Name != accountName sorts false before true, and the sort is
            // stable, so the named account comes first and the others keep their order.
            var selected = SelectFromList("Sticky Password", entries, entry => entry.AccountName + "\\" + entry.CredentialUsername);
            return selected ?? new SelectStickyPasswordEntryResult { Canceled = true };
        }

        public void ShowTrueKeyUI(CredentialsConnection credentialsConnection, Action<IOpenTrueKeyResult> done)
        {
            // The vault is opened with the entry's login; a failure is shown and gives no vault.
            PasswordManagerAccess.TrueKey.Vault vault = null;
            try
            {
                // The wait indicator covers only the open call. An exception is logged, shown, and
                // leaves vault null.
                using (new WaitProgressHandler(BusinessResources.CredentialResolverConnectionType_TrueKey, 500))
                {
                    vault = PasswordManagerAccess.TrueKey.Vault.Open(credentialsConnection.TrueKeyEmail, credentialsConnection.TrueKeyPassword);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                UIManager.ShowErrorMessage(ex.Message);
            }

            // done is called whether or not the open succeeded, with Canceled telling the two
            // apart.
            done(new OpenTrueKeyResult { Canceled = vault == null, Vault = vault });
        }

        public DialogResult ShowUpgradeNotAvailable(IDatabaseConnectionDataSource dataSource, IWindow parentWindow, Dictionary<string, int> values, bool showUpgrade, bool useSchema = true)
        {
            // The objects the database lacks, one a line; Retry (the first button) checks again.
            var message = MsgResources.ADatabaseUpgradeIsRequiredConnectTo + Environment.NewLine + string.Join(Environment.NewLine, values.Select(v => $"{v.Key}: {v.Value}"));
            // Each pair is written as key: value under the upgrade message; any answer other than
            // Retry is Cancel.
            return UIManager.ShowActionsMessage(null, message, UIResources.butRetry, UIResources.butCancel) == 0 ? DialogResult.Retry : DialogResult.Cancel;
        }

        public DialogResult ShowVPNAutocloseConfirmation(Connection connection)
        {
            // Yes closes the VPN (OK), No asks again later (None), Cancel stops asking.
            switch (UIManager.ShowYesNoCancelMessage(null, connection.Name + ": " + MsgResources.ClosingVPNConnection, UIResources.butYes, UIResources.butNo))
            {
                case DialogResult.Yes:
                    return DialogResult.OK;
                case DialogResult.No:
                    return DialogResult.None;
                default:
                    return DialogResult.Cancel;
            }
        }

        public IWaitingForAgent ShowWaitingForAgent(int delay)
        {
            throw new NotSupportedException();
        }

        public (DialogResult, string) ShowWaitingForKeeperCodeOrPush(bool isPush, bool invalidCode = false, bool isDataKeyChannelInfo = false, bool isDeviceApprovalChannelInfo = false, bool isTwoFactorAppCodeInfo = false)
        {
            // A push is waited for until Ok (given) or Cancel; otherwise the code sent is asked for.
            return ThreadManager.InvokeAndReturn(() =>
            {
                if (isPush)
                {
                    // The (string)null cast gives the tuple's second element a string type, so
                    // both branches return the same tuple type.
                    return (UIManager.ShowOkCancelWarningMessage(MsgResources.ARequestForThisActionIsCurrentlyWaitingForApproval) == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel, (string)null);
                }

                // After a failed code the label changes to the verification-failed message.
                var code = PromptText("Keeper", invalidCode ? MsgResources.VerificationCodeFailed : UIResources.lblCode, string.Empty, out var canceled);
                return (canceled ? DialogResult.Cancel : DialogResult.OK, code);
            });
        }

        public (DialogResult, IDataKeyChannelInfo) ShowWaitingForKeeperDataKeyChannelInfo(IDataKeyChannelInfo[] channels)
        {
            // The channel the data key is asked through; Cancel when none is chosen.
            var channel = ThreadManager.InvokeAndReturn(() => SelectFromList("Keeper", channels, c => c.Channel.ToString()));
            // A null channel from a cancel returns Cancel together with that null.
            return (channel == null ? DialogResult.Cancel : DialogResult.OK, channel);
        }

        public (DialogResult, IDeviceApprovalChannelInfo) ShowWaitingForKeeperDeviceApprovalChannelInfo(IDeviceApprovalChannelInfo[] channels)
        {
            // The channel the device is approved through; Cancel when none is chosen.
            var channel = ThreadManager.InvokeAndReturn(() => SelectFromList("Keeper", channels, c => c.Channel.ToString()));
            return (channel == null ? DialogResult.Cancel : DialogResult.OK, channel);
        }

        public IKeeperTwoFactorResult ShowWaitingForKeeperTwoFactor(bool invalidCode, KeeperSecurity.Authentication.ITwoFactorChannelInfo[] channels)
        {
            // The channel, then: a push channel sends the push action chosen (Retry), an app code
            // channel takes the code typed (OK); Cancel when nothing is chosen.
            return ThreadManager.InvokeAndReturn(() =>
            {
                var channel = SelectFromList("Keeper", channels, c => c.Channel.ToString());
                // A null channel fails the is test and falls through to the Cancel below.
                if (channel is ITwoFactorPushInfo)
                {
                    // None is left out so it can stand for no action. The actions are boxed to
                    // object so that SelectFromList can return null on cancel.
                    var actions = Enum.GetValues(typeof(TwoFactorPushAction)).Cast<TwoFactorPushAction>().Where(a => a != TwoFactorPushAction.None).ToArray();
                    var action = SelectFromList("Keeper", actions.Cast<object>().ToArray(), a => a.ToString());
                    // A canceled push still returns the channel, with PushAction None and Cancel
                    // as the result.
                    return new KeeperTwoFactorResult { DialogResult = action == null ? DialogResult.Cancel : DialogResult.Retry, ChannelInfo = channel, PushAction = (TwoFactorPushAction)(action ?? TwoFactorPushAction.None) };
                }

                if (channel == null)
                {
                    return new KeeperTwoFactorResult { DialogResult = DialogResult.Cancel };
                }

                var code = PromptText("Keeper", invalidCode ? MsgResources.VerificationCodeFailed : UIResources.lblCode, string.Empty, out var canceled);
                return new KeeperTwoFactorResult { DialogResult = canceled ? DialogResult.Cancel : DialogResult.OK, ChannelInfo = channel, Code = code };
            });
        }

        public IOneDriveAuthenticationResult ShowWaitingForOneDrive()
        {
            throw new NotSupportedException();
        }

        public void ShowWaitingForVPN(int waitTime, string customMessage = null)
        {
            // waitTime is in seconds; the wait keeps the window responsive.
            UIManager.ShowWaitProgress(customMessage ?? MsgResources.OpeningVPNConnection);
            try
            {
                // For example, waitTime 5 sleeps for 5000 ms. The finally block hides the wait
                // indicator even if the sleep throws.
                UIManager.Sleep(waitTime * 1000);
            }
            finally
            {
                UIManager.HideWaitProgress();
            }
        }

        public IUserChallengeResult ShowWaykChallenge(string friendlyName, string friendlyText)
        {
            throw new NotSupportedException();
        }

        public IUserChallengeQuestionResult ShowWaykChallengeQuestion(string question)
        {
            throw new NotSupportedException();
        }

        public WebCustomAutoFillHtmlItem[] ShowWebCustomAutoFillPrompt(WebCustomAutoFillHtmlItem[] items)
        {
            // One field an item, masked for a secure one; Ok gives copies holding the typed values
            // (SecureValue for a secure item), Cancel null.
            var dialog = new Gtk.Dialog(string.Empty, UIManager.GetCurrentModalWindow(), Gtk.DialogFlags.Modal, UIResources.butCancel, Gtk.ResponseType.Cancel, UIResources.butOk, Gtk.ResponseType.Ok);
            var grid = new Gtk.Grid { RowSpacing = 6, ColumnSpacing = 12, BorderWidth = 12 };
            var entries = new Gtk.Entry[items.Length];
            for (var i = 0; i < items.Length; i++)
            {
                // Each field starts with the item's resolved value, masked when the item is
                // secure.
                entries[i] = new Gtk.Entry { Visibility = !items[i].Secure, ActivatesDefault = true, Text = items[i].GetResolvedValue() ?? string.Empty };
                grid.Attach(new Gtk.Label(items[i].Name) { Xalign = 0 }, 0, i, 1, 1);
                grid.Attach(entries[i], 1, i, 1, 1);
            }

            dialog.ContentArea.PackStart(grid, true, true, 0);
            dialog.DefaultResponse = Gtk.ResponseType.Ok;
            dialog.ShowAll();
            try
            {
                if ((Gtk.ResponseType)dialog.Run() != Gtk.ResponseType.Ok)
                {
                    return null;
                }

                // Copies are returned and the items passed in are not changed. A secure item keeps
                // its Value and takes the typed text as SecureValue; a plain item does the
                // reverse.
                return items.Select((item, i) => new WebCustomAutoFillHtmlItem
                {
                    FormID = item.FormID,
                    HtmlControlID = item.HtmlControlID,
                    InputType = item.InputType,
                    Name = item.Name,
                    Prompt = item.Prompt,
                    Secure = item.Secure,
                    Value = item.Secure ? item.Value : entries[i].Text,
                    SecureValue = item.Secure ? entries[i].Text : item.SecureValue
                }).ToArray();
            }
            finally
            {
                dialog.Destroy();
            }
        }

        public void UpdateNavigationTabLocation()
        {
            throw new NotSupportedException();
        }

        #endregion
    }
#pragma warning restore 618
}
