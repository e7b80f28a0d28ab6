/*
 * Declares the contract through which other layers of the application reach the user interface:
 * reading the main window's state, driving view refreshes and update batches, and raising blocking
 * prompts, pickers and messages. Most members hand the user's answer straight back as a bool,
 * string, int, DialogResult, entity, tuple or dedicated result interface. A few deliver it to a
 * caller-supplied callback instead, and two return a Task<string> that must be awaited. Several
 * state properties have setters, so callers can change them as well as read them. Many prompts
 * come as overload families that add one parameter at a time, with optional arguments filling in
 * the rest.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Aws;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Business.Models.DPS;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;
using Core;
using Core.Graphics;
using PasswordManagerAccess.OnePassword;
using PasswordManagerAccess.OnePassword.Ui;
using PasswordManagerAccess.Bitwarden.Ui;
using Daldevel.Hub.Lucid.Clients;
using OnePasswordManagement;
using KeeperSecurity.Authentication;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Extends IService, so a class implementing this interface must implement that interface's
    /// members too, and an IUIService reference can be passed wherever an IService is expected.
    /// </summary>
    public interface IUIService : IService
    {
        /// <summary>
        /// These first flags and references are get-only, so only the implementing class decides
        /// their values; callers can observe them but not change them.
        /// </summary>
        bool AllPhasesInitialized { get; }
        bool ControlPressed { get; }
        Connection[] CurrentConnections { get; }
        Client.ITreeList CurrentTreeView { get; }
        IMainForm FrmMain { get; }
        bool HasMainForm { get; }
        bool Initialized { get; }
        bool IsShowGroupDetails { get; }
        /// <summary>
        /// Unlike the read-only flags above, MainFormCreated, MainFormReady and MessageShown have
        /// setters, so code outside the implementation can change them. Anyone changing what these
        /// flags mean must check every writer, not only the implementing class.
        /// </summary>
        bool MainFormCreated { get; set; }
        bool MainFormReady { get; set; }
        bool MessageShown { get; set; }
        IntPtr ModalSession { get; }
        Theme Theme { get; }
        /// <summary>
        /// ViewMode and DisablePromptGoOffline are likewise writable from outside the
        /// implementation, so their current value may have been set by any caller.
        /// </summary>
        ViewMode ViewMode { get; set; }
        bool DisablePromptGoOffline { get; set; }

        void ActivateApp(string application);
        void ApplyFilter();
        /// <summary>
        /// BeginUpdate takes no arguments, while EndUpdate takes an optional checkOnline flag; a
        /// bare EndUpdate() call passes false.
        /// </summary>
        void BeginUpdate();
        IChangeVaultPasswordResult ShowChangeVaultMasterPassword();
        void CheckForUpdate();
        /// <summary>
        /// The two-factor setup members from here to ConfigureYubikeyPreconfigured form six pairs,
        /// twelve methods that all return bool. In each pair the plain method takes
        /// canConfigureLater and the Preconfigured method does not.
        /// </summary>
        bool ConfigureAzureMFA(TwoFactorInfo userTwoFactorInfo, bool canConfigureLater);
        bool ConfigureAzureMFAPreconfigured(TwoFactorInfo info);
        /// <summary>
        /// This method takes six parameters. Its Preconfigured counterpart on the next line drops
        /// canConfigureLater and the user name but keeps the two-factor info, data source, usage
        /// mode and security manager.
        /// </summary>
        bool ConfigureDuo(TwoFactorInfo info, bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager, string userName);
        bool ConfigureDuoPreconfigured(TwoFactorInfo userTwoFactorInfo, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager);
        bool ConfigureEmailAuthenticator(TwoFactorInfo info, ISecurityManager manager, bool canConfigureLater);
        bool ConfigureEmailAuthenticatorPreconfigured(TwoFactorInfo userTwoFactorInfo, string accountName, ISecurityManager manager, Guid userId);
        bool ConfigureGoogleAuthenticator(TwoFactorInfo info, bool canConfigureLater);
        /// <summary>
        /// accountName is optional and defaults to null, so a call that passes only the two-factor
        /// info compiles.
        /// </summary>
        bool ConfigureGoogleAuthenticatorPreconfigured(TwoFactorInfo userTwoFactorInfo, string accountName = null);
        /// <summary>
        /// The plain SMS setup method takes a Guid user id and a security manager. Its
        /// Preconfigured counterpart takes neither, only the two-factor info and a bool.
        /// </summary>
        bool ConfigureSms(TwoFactorInfo info, ISecurityManager manager, bool canConfigureLater, Guid userID);
        bool ConfigureSmsPreconfigured(TwoFactorInfo userTwoFactorInfo, bool isTwilioActivated);
        bool ConfigureYubikey(TwoFactorInfo info, bool canConfigureLater);
        bool ConfigureYubikeyPreconfigured(TwoFactorInfo userTwoFactorInfo);
        void DisableSetControlStates();
        void DoPromptRefreshAllVaults();
        void EditContactCredentials(CredentialInfo credentialInfo, bool isViewMode);
        /// <summary>
        /// shouldSetControlStates defaults to true, so EnableSetControlStates() with no argument is
        /// the same call as EnableSetControlStates(true).
        /// </summary>
        void EnableSetControlStates(bool shouldSetControlStates = true);
        void EndUpdate(bool checkOnline = false);
        void ExecuteEntry(Connection currentConnection, OpenConnectionMode openConnectionMode);
        void ExecuteMacroScript(Connection currentConnection, Connection sessionTool, ExecuteMacroScriptMode mode);
        void ExitApplication();
        /// <summary>
        /// The master key is passed as a SecureString, not a plain string.
        /// </summary>
        void ExportToUserFiles(Connection[] connections, string fileName, SecureString masterKey);
        Client.ITreeListNode FindTreeNodeGroup(Client.ITreeListNode treeNode, string groupName);
        /// <summary>
        /// Both parameters are optional and default to null, so GeneratePort() compiles with no
        /// arguments. What happens with a null excluded-port array is decided by the
        /// implementation.
        /// </summary>
        int GeneratePort(int[] excludedPorts = null, IWindow window = null);
        /// <summary>
        /// includeMissingGroups defaults to true. The same CanSaveResult type is what
        /// ShowAccessDenied takes, so one access check can feed either the message text or the
        /// shown dialog.
        /// </summary>
        string GetAccessDeniedMessage(CanSaveResult result, bool includeMissingGroups = true);
        string GetBatchActionCustomAppleScript();
        string GetSecretServerCommentary();
        void HideWaitProgress();
        void Initialize();
        /// <summary>
        /// Invoke takes a parameterless Action and returns nothing, so any value the action
        /// produces must be captured through the caller's closure.
        /// </summary>
        void Invoke(Action action);
        void LoadAllConnectionView(bool saveStates);
        void LockUI();
        bool PromptBeforeConnectionMessage(ConnectionEvents connectionEvents);
        IPromptCyberArkAIMResult PromptCyberArkAIMReason();
        IPamCheckOutApprovalResult PromptPamCheckoutApproval(Daldevel.Server.Pam.Dto.PamCheckout pamCheckout, bool isCheckIn);
        AccessRequestEntity PromptTemporaryAccessRequestDialog(Guid connectionID, AccessRequestAction action);
        AccessRequestEntity PromptTemporaryAccessResponseDialog(AccessRequestEntity request, AccessRequestStatus action);
        /// <summary>
        /// RefreshAllConnectionView requires both flags. RefreshView has a parameterless overload
        /// and one taking checkOnline alone.
        /// </summary>
        void RefreshAllConnectionView(bool saveState, bool checkOnline);
        void RefreshDataSources();
        void RefreshNavigationToolbar();
        void RefreshSelectedDataSource();
        void RefreshView();
        void RefreshView(bool checkOnline);
        void ResetLabels();
        /// <summary>
        /// The form to restore is passed in as an argument rather than taken from the FrmMain
        /// property, so the caller chooses which main form is affected.
        /// </summary>
        bool RestoreApplication(IMainForm mainForm, bool forceMaximize);
        Connection SelectCredential();
        ICredentialTypeResult SelectCredentialType();
        PasswordManagerAccess.Dashlane.Account SelectDashlaneEntry(PasswordManagerAccess.Dashlane.Vault vault);
        BaseConnectionDataSource SelectDataSource();
        string SelectDaldevelHubBusinessUrl(string[] urls);
        DuoDevice SelectDuoDevice(DuoDevice[] duoDevices);
        MfaMethod SelectBitwardenMfaMethod(MfaMethod[] availableMethods);
        /// <summary>
        /// Takes two callbacks, the work to run and a cancel action, and reports how the dialog
        /// closed through the returned DialogResult, not through either callback.
        /// </summary>
        DialogResult ShowCancellableWaitProgress(string message, Action action, Action cancelAction);
        bool ShowHubCredentialsMyAccountSettings();
        bool ShowOnePasswordMyAccountSettings();
        bool ShowPassPortalMyAccountSettings();
        IDashlaneLoginResult ShowDashlaneTwoFactorLogin(DashlanePasscodeType passcodeType);
        bool ShowDashlaneMyAccountSettings();
        IGoogleDriveAuthenticationResult ShowGoogleDriveAuthentication();
        Passcode ShowOnePasswordTwoFactorLogin();
        EntrySummary SelectDpsEntry(IRDMSConnectionDataSource datasource, Guid repositoryId);
        string SelectGoToAssistComputer(string companyId, string acessToken);
        string SelectHost(IWindow window = null);
        /// <summary>
        /// importer is optional and defaults to null.
        /// </summary>
        void SelectImportSessionList(Connection[] connections, CsvPasswordImporter importer = null);
        ISelectPamEntry SelectPamEntry(Daldevel.Server.ApiWrapper.Models.Pam.Dto.BrokeringTreeItem pamCredentials);
        IRebexTargetTypeResult SelectRebexTargetType();
        ISelectRoboFormPasswordEntryResult SelectRoboFormPassword();
        ISelectRoboFormPasswordEntryResult SelectRoboFormTwoFactorPassword();
        ITerminalTargetTypeResult SelectTerminalTargetType();
        string SelectVariable(SelectVariableParameter parameter);
        void SetToolbarItemsVisibility();
        void ShowAccessDenied(CanSaveResult result);
        void ShowAsteriskMessage(string message, IWindow inWindow = null);
        DialogResult ShowAttachment(AttachmentItem attachment, bool isNew, string filename = "");
        IAwsCreateConnectionOptionsResult ShowAwsCreateConnectionOptions(List<KeyValuePair<AwsHostType, string>> availableHostTypes);
        DialogResult ShowAwsQuickConnect(AwsInstance awsInstance, Connection connection);
        IDuo2FAResult ShowPasswordManagerAccessDuo2FA(PasswordManagerAccess.Common.DuoDevice[] devices, bool showUsePasscode, bool showRememberMe, bool showPhone = true);
        bool ShowAzureKeyVaultMyAccountSettings();
        void ShowBatchActionResults(BatchActionResults batchActionResults);
        bool ShowBitwardenMyAccountSettings();
        (bool Canceled, BackupCleanUpOptions Result) ShowSelectBackupCleanUpOption();
        ISelectBitwardenPasswordEntryResult ShowSelectBitwardenEntry();
        bool ShowKasperskyMyAccountSettings();
        ISelectKasperskyPasswordManagerEntryResult ShowSelectKasperskyPasswordManagerEntry();
        /// <summary>
        /// user defaults to null, isCustomUser to false and canCancel to true. For example,
        /// ShowChangePassword(dataSource) passes null, false and true for those three.
        /// </summary>
        bool ShowChangePassword(SecuritySubDataSource securitySubDataSource, UserEntity user = null, bool isCustomUser = false, bool canCancel = true);
        DialogResult ShowCompareView(string html);
        /// <summary>
        /// Overload choice follows the second argument. ShowConfirmationMessage("Delete?", true)
        /// binds here with the Question icon. ShowConfirmationMessage("Delete?", window) binds to
        /// the next overload. ShowConfirmationMessage("Delete?", "details", window) binds to the
        /// third.
        /// </summary>
        bool ShowConfirmationMessage(string message, bool defaultYesButton = false, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Question);
        bool ShowConfirmationMessage(string message, IWindow inWindow, bool defaultYesButton = false);
        bool ShowConfirmationMessage(string message, string informativeText, IWindow inWindow, bool defaultYesButton = false);
        DialogResult ShowConfirmationMessageWithButtonYesAll(string message);
        /// <summary>
        /// After the connection come seven string parameters in a row. The compiler cannot catch
        /// two of them passed in the wrong order, so named arguments are the way to keep callers
        /// correct.
        /// </summary>
        bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string databaseUsername, string connectionUser, string computerName, string openedSince, string comment, string session);
        IConnectionEditorResult ShowConnectionEditor(IConnectionEditorParameters connectionEditorParameters);
        (string logComment, string logTicket) ShowConnectionLogCloseConnectionCommentView(string connectionName, DateTime startDate, string logTicketNumber, bool commentIsRequired, bool ticketNumberIsRequired);
        void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog);
        void ShowConnectionLogEntryView(ConnectionLogEntity connectionLogRow);
        /// <summary>
        /// isOpenCredentialComment defaults to false.
        /// </summary>
        ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string connectionName, bool commentIsRequired, bool ticketNumberIsRequired, bool isOpenCredentialComment = false);
        void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog);
        /// <summary>
        /// Four override views share the same three leading parameters and return a
        /// BaseConnectionOverride. This one alone adds supportPamCredentials.
        /// </summary>
        BaseConnectionOverride ShowConnectionOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode, bool supportPamCredentials);
        IStatusMessageResult ShowConnectionStatusMessage(Connection connection, string message);
        BaseConnectionOverride ShowCredentialOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode);
        bool ShowCyberArkAimMyAccountSettings();
        bool ShowCyberArkMyAccountSettings();
        BaseConnectionOverride ShowDataEntryOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode);
        void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource);
        void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache);
        bool ShowDownloadFreeEditionMessage();
        bool ShowDownloadProgress(string sourceUrl, string destinationPath);
        DialogResult ShowWaitingForDropBox();
        DialogResult ShowWaitingForLucid();
        /// <summary>
        /// The optional callback defaults to null. It takes a capability, two strings and a
        /// nullable CancellationToken, so callers may pass null for the token, and it returns the
        /// login info.
        /// </summary>
        IDuoAuthenticationResult ShowDuoAuthenticationLogin(DuoDevice device, TwoFactorUsageMode usageMode, string accountName, Func<DuoCapability, string, string, CancellationToken?, RDMSLoginInfo> getDuoAuthenticationChoice = null);
        bool ShowDPSMyAccountSettings();
        DuplicateAction ShowDuplicateActionMessage(string message, bool addAllOptions);
        IConnectionLogResult ShowEditConnectionLogCloseConnectionCommentView(ConnectionLogEntity connectionLog);
        IConnectionLogResult ShowEditConnectionLogNote(ConnectionLogEntity connectionLog);
        IConnectionLogResult ShowEditConnectionLogOpenConnectionComment(ConnectionLogEntity connectionLog);
        ConnectionPlayList ShowEditPlayList(ConnectionPlayList playList);
        void ShowEmbeddedTerminalSessions(Connection connection, string host, string domain, string username, string password);
        bool ShowErrorDetailMessage(Exception exception);
        /// <summary>
        /// ShowErrorMessage("a", "b") binds here with direct false, and ShowErrorMessage("a", true)
        /// binds to the next overload. ShowErrorMessage("a", null) does not compile, because null
        /// fits both this string parameter and the IWindow parameter two overloads down, and the
        /// caller must cast it to pick one.
        /// </summary>
        bool ShowErrorMessage(string message, string informativeText, bool direct = false);
        bool ShowErrorMessage(string message, bool direct = false);
        bool ShowErrorMessage(string message, IWindow inWindow, bool direct = false);
        bool ShowErrorMessage(string message, string informativeText, IWindow inWindow, bool direct = false);
        bool ShowExpiredSubscriptionMessage();
        /// <summary>
        /// Three overloads: no arguments, a message, or a message plus downloadPreviousVersion.
        /// None has optional parameters, so each argument count selects exactly one overload.
        /// </summary>
        bool ShowFeatureNotSupported();
        bool ShowFeatureNotSupported(string message);
        bool ShowFeatureNotSupported(string message, bool downloadPreviousVersion);
        bool ShowFreeRegistration();
        void ShowFreeUpgradePeriodOver();
        ISharePasswordResult ShowGoogleAuthenticatorLogin(string account);
        string ShowGoToAssistLogin(string username, string password, bool autoLogin, string redirectUrl, string authenticationUrl);
        BaseConnectionOverride ShowGroupOverrideView(Connection currentConnection, BaseConnectionOverride connectionOverride, ConnectionOverrideMode connectionOverrideMode);
        IHubOfflinePasswordResult ShowHubOfflinePassword(EncryptionContext lucidEncryptionContext);
        DialogResult ShowKeePassMyAccountSettings();
        bool ShowKeeperMyAccountSettings();
        ConnectionPlayList ShowLastOpenPlayList(Connection[] connections);
        ISharePasswordResult ShowLastPassLogin(string accountName);
        /// <summary>
        /// mode is a nullable enum, so callers may pass null. rememberMeVisible defaults to true.
        /// </summary>
        IPasscodeResult ShowPasswordManagementTwoFactorLogin(PasswordManagerAccessTwoFactorMode? mode, bool rememberMeVisible = true);
        IPasscodeResult ShowPasswordManagerAccessOOB2FA(string title);
        /// <summary>
        /// Every parameter of these login prompts is optional. ShowLoginPassword() and
        /// ShowLoginUsername() pass null for title, icon and label.
        /// </summary>
        string ShowLoginPassword(string title = null, IImage icon = null, string passwordLabel = null);
        string ShowLoginUsername(string title = null, IImage icon = null);
        /// <summary>
        /// All five parameters are optional. The strings and icon default to null, and
        /// hideClearButton defaults to true.
        /// </summary>
        IUserLoginResult ShowLoginUsernamePassword(string username = null, string password = null, string title = null, IImage icon = null, bool hideClearButton = true);
        void ShowMessage(string message);
        void ShowMessage(string message, IWindow window);
        void ShowMessage(string message, string informativeText);
        void ShowMessageWithAction(string message, string informationText, string actionButtonText, EventHandler action);
        IMySQLLoginResult ShowMySQLLogin(string userName, bool userNameEditable, string database, bool isOfflinePrompt = false);
        /// <summary>
        /// isForceClearVisible defaults to false.
        /// </summary>
        IOfflinePasswordResult ShowOfflinePassword(string password, bool isForceClearVisible = false);
        bool ShowOKCancelConfirmationMessage(string message);
        DialogResult ShowOKCancelWarningMessage(string message);
        IOneDriveAuthenticationResult ShowWaitingForOneDrive();
        ISharePasswordResult ShowOnePasswordLogin(string database);
        /// <summary>
        /// Returns void and hands the chosen paths to the Action&lt;string[]&gt; callback. Both
        /// asynchronous and resolveAliases default to true, so callers that need the paths must
        /// work inside the callback rather than after the call.
        /// </summary>
        void ShowOpenPanel(string[] extensions, bool mutipleSelection, Action<string[]> action, bool asynchronous = true, bool resolveAliases = true);
        bool ShowPackDataSource();
        string ShowPassPortalOrganizationPassphrase();
        string ShowPassPortalTwoFactorLogin(string twoFactorType);
        string ShowPasswordGenerator(bool withSelectButton);
        /// <summary>
        /// security is typed as object, so any value compiles here. The other overload takes only
        /// withSelectButton.
        /// </summary>
        string ShowPasswordGenerator(bool withSelectButton, object security);
        void ShowPasswordHistory(Connection connection);
        bool ShowPleasantPasswordServerMyAccountSettings(CredentialsConnection connection);
        PMProToken ShowPMProAccountEditor(PMProToken[] tokens, PMProToken currentToken, bool isNew, bool tokenOnly = false);
        ISharePasswordResult ShowPrivateKeyPassphrase();
        /// <summary>
        /// This and ShowProxyPassword are the only members returning Task&lt;string&gt;. Callers
        /// must await them or read the task's result to get the entered text.
        /// </summary>
        Task<string> ShowPrivateKeyPassword();
        Task<string> ShowProxyPassword();
        DialogResult ShowQuestionMessage(string message, string defaultButtonText, string alternateButtonText);
        string ShowRecordingFileNamePrompt(string customFileName);
        void ShowRDMOExpiredSubscriptionMessage(string message);
        IRDMOLoginResult ShowRDMOLogin(string email, string password, RDMOLoginMode mode, bool hideAutomaticSignIn = false);
        void ShowRDMOMessage(string message);
        EmailInfo ShowRDMOSendDBSchemaMessageView(EmailInfo emailInfo, string body = null, IWindow window = null);
        EmailInfo ShowRDMOSendErrorMessageView(EmailInfo emailInfo, IWindow window = null);
        ISupportMessageResult ShowRDMOSendSupportMessageView(EmailInfo emailInfo, bool includeInfo, IWindow window = null);
        bool ShowRDMSChangePassword(Guid changePasswordID, SecuritySubDataSource securitySubDataSource, bool isCustomUser, CustomUserPasswordPolicy customUserPasswordPolicy);
        /// <summary>
        /// Only userName and password are required. ShowRDMSLogin("u", "p") passes
        /// canChangeUserName as true and offlinePromptMode, showGoOffline and unlockMode as false.
        /// </summary>
        IRDMSLoginResult ShowRDMSLogin(string userName, string password, bool canChangeUserName = true, bool offlinePromptMode = false, bool showGoOffline = false, bool unlockMode = false);
        IRDMS2FLoginResult ShowRDMSTwoFactorLogin(TwoFactorInfo twoFactorInfo, bool showGoOffline, bool isTwoFactor, bool firstAttempt);
        IRefactoringConvertToResult ShowRefactoringConvertToCredential(string connectionName);
        IRefactoringConvertToResult ShowRefactoringConvertToDataEntry(string connectionName);
        IRefactoringConvertToResult ShowRefactoringConvertToWebEntry(string connectionName);
        IConvertWithTemplateResult ShowRefactoringConvertWithTemplate();
        IConvertWithTypeResult ShowRefactoringConvertWithType();
        IExtractCredentialResult ShowRefactoringExtractCredentialEntry(Connection connection);
        Connection[] ShowRefactoringMatchingEntryList(Connection[] matchingConnections);
        string ShowRefactoringNewVPNEntry(Connection connection);
        IRefactoringSelectParentResult ShowRefactoringSelectConnectionForParent(Connection[] availableParents);
        /// <summary>
        /// The only member with an out parameter. It returns a bool and also sets hasChanges, which
        /// the caller must declare before calling.
        /// </summary>
        bool ShowRegistrationOption(out bool hasChanges);
        void ShowRequiredInstall(string message, string url, IImage image);
        IResetPasswordResult ShowResetPassword();
        bool ShowRetryMessage(string message);
        bool ShowRetryMessage(string message, bool defaultRetryButton);
        string ShowRoyalTSPasswordDialog();
        bool ShowRSASecurIDMyAccountSettings();
        IRSASecurIDOTPResult ShowRSASecurIDPrompt();
        IS3LoginResult ShowS3Login(string email, string password);
        /// <summary>
        /// Returns void and passes the chosen path to fileSelected. asynchronous defaults to true,
        /// as in ShowOpenPanel.
        /// </summary>
        void ShowSavePanel(string[] extensions, string defaultFileName, bool allowOtherExtensions, bool canCreateDirectories, Action<string> fileSelected, bool asynchronous = true);
        DialogResult ShowSchemaError(Exception ex);
        SecretServerCredential ShowSecretServerPasswordView(string organization, string domain, string username, bool useRadius);
        Connection ShowSelectCredentialsFromList(Connection[] connections, string groupName, bool promptFromPrivateVault, bool isPrivateVaultSearch);
        /// <summary>
        /// Both flags default to false, so only the group name is required.
        /// </summary>
        Connection ShowSelectCredentialsFromListReturnConnection(string group, bool showCredentialsFromPrivateVault = false, bool isPrivateVaultSearch = false);
        CyberArkAccountV10 ShowSelectCyberArkAccount(CyberArkSafe[] safes, string url, string virtualAppName, string token);
        Connection ShowSelectEntry(Connection[] connections, bool disableLoadSubConnectionInTreeView = false);
        /// <summary>
        /// Both overloads report through the processResult callback. The second also takes an
        /// IWindow, and the first has no window parameter at all.
        /// </summary>
        void ShowSelectExportMode(bool isXml, string fileName, Action<IExportModeResult> processResult);
        void ShowSelectExportMode(bool isXml, string fileName, Action<IExportModeResult> processResult, IWindow window);
        string ShowSelectFromAlternateHostList(string[] alternateHosts);
        /// <summary>
        /// The picked item arrives as an object through the callback, so the caller must cast it
        /// back to the type it put in the list.
        /// </summary>
        void ShowSelectFromObjectList(string title, IEnumerable<object> list, Action<object> result);
        ISelectAzureKeyVaultResult ShowSelectAzureKeyVaultEntry(string url, string clientID, string clientSecret);
        ISelectLastPassResult ShowSelectLastPassEntry(IEnumerable<PasswordManagerAccess.LastPass.Account> accountList, string accountName);
        ISelectLastPassResult ShowSelectLastPassEntry(CredentialsConnection credentialsConnection);
        ISelectOnePasswordEntryResult ShowSelectOnePasswordEntry(CredentialsConnection credentialsConnection);
        ISelectOnePasswordEntryResult ShowSelectOnePasswordEntry(string database, Keychain keyChain);
        ISelectOnePasswordWebEntryResult ShowSelectOnePasswordWebEntry(PasswordManagerAccess.OnePassword.VaultInfo[] vaults, PasswordManagerAccess.OnePassword.Session session);
        ISelectPassPortalEntryResult ShowSelectPassPortalEntry(string url, string username, string password, string passphrase, PassPortalRequestUserResult requestUserResult);
        ISelectPasswordListEntryResult ShowSelectPasswordListEntry(IEnumerable<PasswordListItem> passwords, Connection owner);
        ISelectPasswordSafeEntryResult SelectPasswordSafeEntry(CredentialsConnection credentialsConnection);
        /// <summary>
        /// Returns an int rather than an entry object. showClear defaults to false, as in the list
        /// variant below.
        /// </summary>
        int ShowSelectPasswordstatePasswordEntry(CredentialsConnection credentialsConnection, bool showClear = false);
        int ShowSelectPasswordstatePasswordListEntry(CredentialsConnection credentialsConnection, bool showClear = false);
        ISelectPleasantPasswordServerEntry ShowSelectPleasantPasswordServerEntry(CredentialsConnection connection);
        PMProToken ShowSelectPMProAccount();
        ISelectPMProEntry ShowSelectPMProEntry(CredentialsConnection connection);
        ReportDescriptor ShowSelectReport();
        ISelectRepositoryResult ShowSelectRepository(IEnumerable<RepositoryEntity> repositories);
        ISelectRoboFormPasswordEntryResult ShowSelectRobotoRepository(string roboFormEmail, string password, string roboFormUsernameKey);
        ScreenConnectConnection ShowSelectScreenConnectSession(Business.Helpers.ScreenConnect.ScreenConnectServer screenConnectServer, IEnumerable<Business.Helpers.ScreenConnect.ScreenConnectSession> sessions);
        int ShowSelectScreenDisplay(Core.DataTable dataTable);
        Business.SecretServer.SecretServerEntry ShowSelectSecretServerEntry(CredentialsConnection credential, SecretServerReader reader);
        Core.ISelectStickyPasswordEntryResult ShowSelectStickyPasswordEntry(string username, string password, IEnumerable<PasswordManagerAccess.StickyPassword.Account> accountList, string accountName);
        /// <summary>
        /// Every flag but allowLocalTemplates defaults to false, giving a single-select picker with
        /// no blank template button.
        /// </summary>
        ISelectTemplateResult ShowSelectTemplate(Connection[] templates, bool addBlankTemplateButton = false, bool multiSelect = false, bool isOpenWithParameters = false, bool allowLocalTemplates = true);
        ISelectTrueKeyEntryResult ShowSelectTrueKeyEntry(CredentialsConnection credentialsConnection);
        /// <summary>
        /// Shares its name and return type with the parameterless picker declared earlier. This
        /// overload takes the user name, password and custom URL up front.
        /// </summary>
        ISelectBitwardenPasswordEntryResult ShowSelectBitwardenEntry(string userName, string password, string customUrl);
        ISelectedZohoVaultEntry ShowSelectZohoVaulEntry(string userName, string password, string passphrase);
        ISelectKeePassEntry ShowSelectKeePassEntry(KeePassSettings settings);
        ISelectKeeperEntry ShowSelectKeeperEntry(KeeperSecurity.Vault.VaultOnline vault, KeeperRecord[] records, string userName, string password);
        ISelectDaldevelHubEntry ShowSelectDaldevelHubEntry(string server, string username, Daldevel.Hub.Clients.Vault vault);
        ISharePasswordResult ShowSharePasswordPrompt();
        ISQLiteLoginResult ShowSQLiteChangePassword(bool hideNoPassword = false);
        ISQLiteLoginResult ShowSQLiteLogin();
        /// <summary>
        /// Five parameters are required. A call with only those passes isOfflinePrompt and
        /// isUnlockMode as false and rememberCredentialsVisible as true.
        /// </summary>
        ISQLServerLoginResult ShowSQLServerLogin(string userName, bool userNameEditable, string database, string domain, bool integratedSecurity, bool isOfflinePrompt = false, bool isUnlockMode = false, bool rememberCredentialsVisible = true);
        ISSHLoginResult ShowSshLogin(string userName);
        int ShowSSHServerAuthenticationDialog(int code, string fingerprint);
        IStickyPasswordLoginResult ShowStickyPasswordLogin();
        bool ShowSyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline);
        ISystemMessageResult ShowSystemMessage(string message);
        ITeamPassCredentialSelectionResult ShowTeamPassCredentialsSelection(string host, string apikey, string username, bool usePersonal);
        /// <summary>
        /// Only title is required. defaultValue, label and window default to null.
        /// </summary>
        string ShowTextFieldDialog(string title, string defaultValue = null, string label = null, IWindow window = null);
        /// <summary>
        /// predicate receives the entered text and returns a bool. secure defaults to false, and
        /// initialText is required.
        /// </summary>
        string ShowTextFieldSheetAlert(string title, string message, Func<string, bool> predicate, string initialText, bool secure = false);
        string ShowZohoVaultTwoFactorAuthentification();
        bool ShowTimedMessage(string message, int seconds);
        void ShowTrueKeyUI(CredentialsConnection credentialsConnection, Action<IOpenTrueKeyResult> done);
        /// <summary>
        /// Two overloads. The second adds an Exception before the message and a largeMode flag
        /// defaulting to false. offlineModeAvailable defaults to true in both.
        /// </summary>
        DialogResult ShowUnableToConnectToDataSource(BaseConnectionDataSource connectionDataSource, string message, bool offlineModeAvailable = true);
        DialogResult ShowUnableToConnectToDataSource(BaseConnectionDataSource connectionDataSource, Exception ex, string message, bool offlineModeAvailable = true, bool largeMode = false);
        /// <summary>
        /// values maps string keys to ints, and useSchema defaults to true. The other four
        /// parameters are required.
        /// </summary>
        DialogResult ShowUpgradeNotAvailable(IDatabaseConnectionDataSource dataSource, IWindow parentWindow, Dictionary<string, int> values, bool showUpgrade, bool useSchema = true);
        IUserLoginResult ShowUserLogin(string userName, string domain, string password);
        IUserLoginResult ShowUserLogin(string password);
        void ShowValidationMessage(string message);
        string ShowVaultLogin(string vaultName, IImage vaultImage);
        IUserLoginResult ShowVNCLogin(string host, bool allowSetUser, string user = null, bool isARD = false);
        DialogResult ShowVPNAutocloseConfirmation(Connection connection);
        IWaitingForAgent ShowWaitingForAgent(int delay);
        void ShowWaitingForPortKnock();
        void ShowWaitingForVPN(int waitTime, string customMessage = null);
        /// <summary>
        /// Four overloads. The first two take only a message, or a message and an int delay. The
        /// other two also take a callback, an optional window defaulting to null and, in the last,
        /// a maximum progress value.
        /// </summary>
        void ShowWaitProgress(string message);
        void ShowWaitProgress(string message, int delay);
        [Obfuscation(Exclude = true)]
        void ShowWaitProgress(string message, Action action, IWindow window = null);
        /// <summary>
        /// The callback receives an IWaitProgressWindow, so the work it runs can reach the progress
        /// window, with maxProgress as the top of the range.
        /// </summary>
        void ShowWaitProgress(string message, int maxProgress, Action<IWaitProgressWindow> action, IWindow window = null);
        /// <summary>
        /// forceModal defaults to false. The two overloads below take extra text or a window and
        /// have no optional parameters.
        /// </summary>
        void ShowWarningMessage(string message, bool forceModal = false);
        void ShowWarningMessage(string message, string additionalInformation);
        void ShowWarningMessage(string message, IWindow window);
        IUserChallengeResult ShowWaykChallenge(string friendlyName, string friendlyText);
        IUserChallengeQuestionResult ShowWaykChallengeQuestion(string question);
        WebCustomAutoFillHtmlItem[] ShowWebCustomAutoFillPrompt(WebCustomAutoFillHtmlItem[] items);
        IXmlMasterKeyResult ShowXmlMasteyKeyLogin();
        DialogResult ShowYesNoCancelErrorMessage(string message);
        /// <summary>
        /// Four overloads that each add one required string or window to the previous one: cancel
        /// text, then informative text, then window. For example, passing five arguments selects
        /// the cancelText overload.
        /// </summary>
        DialogResult ShowYesNoCancelMessage(IImage largeImage, string message, string yesText, string noText);
        DialogResult ShowYesNoCancelMessage(IImage largeImage, string message, string yesText, string noText, string cancelText);
        DialogResult ShowYesNoCancelMessage(IImage largeImage, string message, string yesText, string noText, string cancelText, string informativeText);
        DialogResult ShowYesNoCancelMessage(IImage largeImage, string message, string yesText, string noText, string cancelText, string informativeText, IWindow window);
        DialogResult ShowYesNoCancelWarningMessage(string message);
        DialogResult ShowYesNoQuestionMessage(string message);
        DialogResult ShowYesNoWarningMessage(string message);
        ISharePasswordResult ShowYubikeyLogin();
        IZohoLoginResult ShowZohoLogin();
        void Sleep(int sleepTime);
        void TryFocus(Connection connection);
        bool UnlockUI();
        void UpdateNavigationTabLocation();
        IBaseMenuManager MainMenuEditMenuManager { get; }
        bool IsMinimized { get; }
        bool PromptForCertificate(X509Certificate certificate, string host);
        /// <summary>
        /// exclude is a params array, so ShowFileExists(name) is valid and passes an empty array.
        /// Any number of FileExistsResult values can follow the file name.
        /// </summary>
        FileExistsResult ShowFileExists(string filename, params FileExistsResult[] exclude);
        string ShowKeeperSSOLogin(string actionInfoSsoLoginUrl);
        void ShowSilentErrorMessage(string message);
        void ShowUpdateAvailable(Version version, string versionHistoryUrl, bool isBeta);
        (DialogResult, string) ShowWaitingForKeeperCodeOrPush(bool isPush, bool invalidCode = false, bool isDataKeyChannelInfo = false, bool isDeviceApprovalChannelInfo = false, bool isTwoFactorAppCodeInfo = false);
        (DialogResult, IDataKeyChannelInfo) ShowWaitingForKeeperDataKeyChannelInfo(IDataKeyChannelInfo[] channels);
        (DialogResult, IDeviceApprovalChannelInfo) ShowWaitingForKeeperDeviceApprovalChannelInfo(IDeviceApprovalChannelInfo[] channels);
        /// <summary>
        /// Unlike the three tuple-returning waiting prompts declared just above, this one returns a
        /// result interface. It takes an invalidCode flag with no default plus the array of
        /// channels.
        /// </summary>
        IKeeperTwoFactorResult ShowWaitingForKeeperTwoFactor(bool invalidCode, KeeperSecurity.Authentication.ITwoFactorChannelInfo[] channels);
    }
}
