// The client's UIManager, not Gtk's deprecated Gtk.UIManager, in every file that imports both
// Gtk and Daldevel.RemoteDesktopManager.Managers.
global using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Client.Views.Controls;
using Client.Views.Login;
using Client.Windows;
using Client.Windows.MyAccountSettings;
using Client.Windows.PasswordGenerator;
using Client.Windows.RDMO;
using Client.Windows.Reports;
using Client.Windows.Select;
using Client.Windows.TwoFactorAuthentication;
using Core;
using Core.Graphics;
using Daldevel.Drawing;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Lucid.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Action = System.Action;
using DialogFlags = Gtk.DialogFlags;
using Image = Daldevel.Drawing.Image;
using MessageType = Gtk.MessageType;
using Stock = Gtk.Stock;
using Thread = System.Threading.Thread;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Static front for the client's GTK dialogs and main-window refreshes. Dialogs take their
    /// parent from the top of a stack of registered modal windows, and each `Show…` method builds a
    /// window, runs it to a response, reads its fields before `Destroy`, and maps the response to a
    /// result. Two counters gate work: one holds back view refreshes between `BeginUpdate` and
    /// `EndUpdate`, the other shares a single wait window among nested `ShowWaitProgress` calls.
    /// </summary>
    public static class UIManager
    {
        /// <summary>
        /// Modal windows in the order they registered; the top one parents new dialogs, so
        /// `RegisterModalWindow` and `UnregisterModalWindow` calls must nest last-in, first-out.
        /// </summary>
        private static Stack<Window> parents = new Stack<Window>();

        /// <summary>
        /// Gates `DisableSetControlStates` and `EnableSetControlStates`: until this is true, both
        /// calls do nothing even when `FrmMain` is set.
        /// </summary>
        public static bool AllPhasesInitialized { get; set; }

        /// <summary>
        /// Main window used for refreshes and control states; while it is null, `RefreshView`,
        /// `ViewMode`'s setter and the control-state calls skip their main-window work.
        /// </summary>
        public static ILinuxMainForm FrmMain { get; set; }

        public static bool IsShowGroupDetails { get { return true; } }

        public static bool DisablePromptGoOffline { get; set; }

        /// <summary>
        /// Guards only `ready`; the other static fields here are read and written without this
        /// lock.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Nesting depth of `BeginUpdate` calls; while above zero, `RefreshView` does not refresh
        /// the main window, and `EndUpdate` never lowers it below zero.
        /// </summary>
        private static int beginUpdateCount;
        private static bool ready = false;
        /// <summary>
        /// Get and set and signal if application ready to be use.
        /// </summary>
        public static bool Ready
        {
            // Reads and writes of `ready` both take `lockObject`, so a value set on one thread is
            // the one another thread reads.
            get { lock (lockObject) { return ready; } }
            set { lock (lockObject) { ready = value; } }
        }

        public static Theme Theme
        {
            get
            {
                // Only the MacDark and XpBlue Linux themes count as dark; any other `LinuxTheme`
                // value, including ones added later, yields `Theme.Light`.
                if (OptionManager.Options.LinuxTheme == LinuxUITheme.MacDark || OptionManager.Options.LinuxTheme == LinuxUITheme.XpBlue)
                { return Theme.Dark; }

                return Theme.Light;

            }
        }

        /// <summary>
        /// Null until first set; the getter then reports the enum's default value, so unset and
        /// explicitly set to the default look the same to callers.
        /// </summary>
        private static ViewMode? viewMode;

        public static ViewMode ViewMode
        {
            get => viewMode ?? default(ViewMode);
            set
            {
                // The new mode is stored before the refresh, so `RefreshView` on the main window
                // already sees it; the refresh passes false and so never checks online.
                viewMode = value;
                FrmMain?.RefreshView(false);
            }
        }

        public static void BeginUpdate()
        {
            // Each call must be paired with one `EndUpdate`; the counter is not locked, so pairs
            // are expected on one thread.
            beginUpdateCount++;
        }


        public static void DisableSetControlStates()
        {
            // Both conditions must hold; before startup finishes, the main window is not asked to
            // change its control states.
            if (FrmMain != null && AllPhasesInitialized)
            {
                FrmMain.DisableSetControlStates();
            }
        }

        public static void EnableSetControlStates(bool shouldSetControlStates = true)
        {
            if (FrmMain != null && AllPhasesInitialized)
            {
                FrmMain.EnableSetControlStates(shouldSetControlStates);
            }
        }

        public static void EndUpdate(bool checkOnline = false)
        {
            // Decrement floors at zero: an extra `EndUpdate` with no matching `BeginUpdate` does
            // not go negative and still reaches the refresh below.
            if (beginUpdateCount > 0)
            {
                beginUpdateCount--;
            }

            // Only the outermost `EndUpdate` refreshes. Example: Begin, Begin (count 2), End
            // (count 1, no refresh), End (count 0, `RefreshView(checkOnline)` runs once).
            if (beginUpdateCount == 0)
            {
                RefreshView(checkOnline);
            }
        }

        public static void RegisterModalWindow(Window window)
        {
            // Pushes without a duplicate check, so registering the same window twice needs two
            // unregisters to remove it.
            parents.Push(window);
        }

        public static Window GetCurrentModalWindow()
        {
            // Before the main window registers (the start's first phase, a command line), dialogs
            // open without a parent.
            return parents.Count == 0 ? null : parents.Peek();
        }

        public static void UnregisterModalWindow()
        {
            // Unregistering with nothing registered is ignored rather than letting `Stack.Pop`
            // throw `InvalidOperationException`.
            if (parents.Count == 0)
            {
                return;
            }

            // Pops whatever is on top; the argument-less call assumes the window closing is the
            // most recently registered one.
            parents.Pop();
        }

        public static int GeneratePort(params int[] excludedPorts)
        {
            // -1 means no port was chosen; any response other than Accept, including closing the
            // window, returns it.
            var result = -1;
            var window = new PortGeneratorWindow(excludedPorts);
            if (window.Run() == (int)ResponseType.Accept)
            {
                result = window.SelectedPort;
            }
            // `SelectedPort` is read before `Destroy`, since the window's state is not used after
            // it is destroyed.
            window.Destroy();

            return result;
        }

        public static string GetAccessDeniedMessage(CanSaveResult result, bool includeMissingGroups = true)
        {
            // A null result still yields the generic access-denied text, so callers always get a
            // message for a missing check.
            if (result == null)
            {
                return MsgResources.ShowAccessDenied;
            }

            // A successful check returns null, so callers can treat a non-null return as denied.
            if (result.Result)
            {
                return null;
            }

            string message;
            switch (result.Error)
            {
                // The three specific validation errors get their own text and skip the mode-based
                // text and the user-security note below.
                case CanSaveResult.ValidationError.DifferentDepartment:
                    message = MsgResources.AddingEntryToADifferentDepartmentIsNotAllowed;
                    break;
                case CanSaveResult.ValidationError.RootEditNotAllowed:
                    message = MsgResources.ShowAccessDeniedInRoot;
                    break;
                case CanSaveResult.ValidationError.AddingEntryNotAllowed:
                    message = MsgResources.AddingEntryIsNotAllowedInThisGroup;
                    break;
                default:
                    // Any other error falls back to text chosen by the save mode: Insert gives the
                    // add text, Delete the delete text, and every other mode (updates included)
                    // the edit text.
                    switch (result.Mode)
                    {
                        case SaveMode.Insert:
                            message = MsgResources.ShowAccessDeniedAdd;
                            break;
                        case SaveMode.Delete:
                            message = MsgResources.ShowAccessDeniedDelete;
                            break;
                        default:
                            message = MsgResources.ShowAccessDeniedEdit;
                            break;
                    }

                    // Only a plain permission failure (no validation error) adds the note about
                    // user security rights, separated by a blank line.
                    if (result.Error == CanSaveResult.ValidationError.None)
                    {
                        message += "\r\n\r\n" + MsgResources.YouDontHaveTheRightInUserSecurity + "\r\n";
                    }
                    break;
            }

            // Appended whatever branch ran. Example: Insert mode, Error None, DeniedGroupName
            // "Servers" gives the add text, a blank line, the rights note, then a line from
            // `UnableToSaveInGroup` formatted with "Servers".
            if (!string.IsNullOrEmpty(result.DeniedGroupName))
            {
                message += "\r\n" + string.Format(MsgResources.UnableToSaveInGroup, result.DeniedGroupName);
            }

            // When security groups are missing, their names follow a blank line, one per line,
            // joined with "\r\n".
            if (!ArrayUtils.IsNullOrEmpty(result.MissingSecurityGroups))

            {
                message += "\r\n\r\n" + StringUtils.Concat(result.MissingSecurityGroupNames, "\r\n");
            }

            return message;
        }

        public static void HideWaitProgress()
        {
            // Hiding with no wait window open is ignored, so an unmatched `HideWaitProgress` is
            // harmless.
            if (waitProgressWindow == null)
            {
                return;
            }

            // Nested shows only raised the count, so each hide undoes one level; the window closes
            // on the hide that finds the count already at zero.
            if (waitProgressCount >= 1)
            {
                waitProgressCount--;
            }
            else
            {
                waitProgressWindow.Hide();
                waitProgressWindow.Destroy();
                // Cleared so the next `ShowWaitProgress` builds a fresh window instead of counting
                // against a destroyed one.
                waitProgressWindow = null;
            }
        }

        /// <summary>
        /// Called when application is about to minimize
        /// </summary>
        public static void MinimizeApplication()
        {
            // Locks only when the option is on and the application is not already locked, so
            // repeated minimizes do not lock again.
            if (OptionManager.Options.AutoLockOnMinimize && !LockService.IsLocked)
            {
                LockService.Lock(false, true);
            }
        }

        public static void RefreshView()
        {
            // The parameterless overload never checks online and never resets the connection
            // cache.
            RefreshView(false);
        }

        public static void RefreshView(bool checkOnline, bool forceRefresh = false)
        {
            // Nothing happens at all without a main window, not even the cache reset below.
            if (FrmMain == null)
            {
                return;
            }

            if (forceRefresh)
            {
                // The cache reset runs even when `beginUpdateCount` holds the view refresh back,
                // so a forced refresh inside an update block still drops cached connection data.
                ConnectionManager.ResetCache();
            }

            // Inside a `BeginUpdate`/`EndUpdate` block the refresh is skipped; `EndUpdate` issues
            // it once the count reaches zero.
            if (beginUpdateCount == 0)
            {
                FrmMain.RefreshView(checkOnline);
            }
        }

        public static void ShowAbout()
        {
            using (var window = new AboutWindow())
            {
                // The window is run and destroyed inside `using`, so it is also disposed when the
                // block exits.
                window.Run();
                window.Destroy();
            }
        }

        public static bool ShowBeforeConnectionPromptMessage(ConnectionEvents connectionEvents)
        {
            using (var window = new BeforeConnectionPromptMessageWindow(connectionEvents))
            {
                var result = window.Run();
                window.Destroy();
                // True only for the Ok response; closing the window or any other response counts
                // as not confirmed.
                return result == (int)ResponseType.Ok;
            }
        }

        public static void ShowAccessDenied(CanSaveResult result)
        {
            // A result whose `Result` is true produces a null message here, so callers are
            // expected to call this only for failed checks.
            ShowErrorMessage(GetAccessDeniedMessage(result));
        }

        public static DialogResult ShowAddEntryAsChild(Connection connection)
        {
            using (var window = new AddEntryAsChildWindow(connection))
            {
                // Cancel maps to Cancel, Accept to Yes, and Reject to No; any other response, such
                // as closing the window, falls through to `DialogResult.None` after disposal.
                switch (window.Run())
                {
                    case (int)ResponseType.Cancel:
                        {
                            return DialogResult.Cancel;
                        }
                    case (int)ResponseType.Accept:
                        {
                            return DialogResult.Yes;
                        }
                    case (int)ResponseType.Reject:
                        {
                            return DialogResult.No;
                        }
                }
            }

            return DialogResult.None;
        }

        public static DialogResult ShowCancellableWaitProgress(string message, Action action, Action cancelAction)
        {
            var window = new Client.Windows.CancellableWaitProgressWindow(message, action, cancelAction);
            // Only an explicit Cancel response counts as cancelled; every other response,
            // including the window finishing on its own, reports OK.
            if (window.Run() != (int)ResponseType.Cancel)
            {
                return DialogResult.OK;
            }

            return DialogResult.Cancel;
        }

        public static bool ShowConnectionAlreadyOpenedConfirmation(Connection connection, string userName, string databaseUsername, string connectionUser, string computerName, string openedSince, string comment, string session)
        {
            // A named connection replaces the passed session text. Example: name "Web01" with
            // group "Prod" gives "Web01 (Prod)"; with no group just "Web01"; an empty name keeps
            // the caller's session.
            if (!string.IsNullOrEmpty(connection.Name))
            {
                session = connection.Name;
                if (!string.IsNullOrEmpty(connection.GroupMain))
                {
                    session += " (" + connection.GroupMain + ")";
                }
            }

            var window = new AlreadyOpenedConfirmationWindow(connection) { UserName = userName, DatabaseUsername = databaseUsername, ConnectionUser = connectionUser, MachineName = computerName, OpenedSince = openedSince, Comment = comment, Session = session };
            try
            {
                // The `finally` destroys the window on both the normal return and an exception
                // from `Run`.
                return window.Run() == (int)ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static bool ShowErrorMessage(string message,
            string informativeText = null, IWindow inWindow = null)
        {
            var messageToShow = message;
            // Informative text follows the message after a blank line; null or empty informative
            // text leaves the message unchanged.
            if (!string.IsNullOrEmpty(informativeText))
            {
                messageToShow = message + "\n\n" + informativeText;
            }

            // The splash screen is hidden first so the error dialog is not shown while it is still
            // up.
            SplashScreenManager.HideSplashScreen();

            // The message goes in as the argument to a "{0}" format, so braces or markup-like text
            // in it are shown as written rather than parsed as format.
            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal, MessageType.Error, ButtonsType.Ok, false, "{0}", messageToShow))
            {
                dialog.Run();
                dialog.Destroy();
                // Always false, so callers can write `return ShowErrorMessage(...)` where false
                // means the operation did not proceed.
                return false;
            }
        }

        public static bool ShowExpiredSubscriptionMessage()
        {
            return ShowErrorMessage(MsgResources.TheCurrentSubscriptionIsExpired);
        }

        /// <summary>
        /// An information message (the asterisk icon), over parent or the current modal window.
        /// </summary>
        public static void ShowAsteriskMessage(string message, Gtk.Window parent)
        {
            SplashScreenManager.HideSplashScreen();

            // An explicit parent wins; with null the dialog falls back to the top registered modal
            // window, or no parent if none is registered.
            using (var dialog = new MessageDialog(parent ?? GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Info, ButtonsType.Ok, false, "{0}", message))
            {
                dialog.Run();
                dialog.Destroy();
            }
        }

        /// <summary>
        /// The data source error with its Go offline button; true when the user chose to go
        /// offline.
        /// </summary>
        public static bool ShowGoOfflinePrompt(BaseConnectionDataSource dataSource, Exception exception, string message, bool largeMode = false)
        {
            // The `UIService` dialog is shown with its Go offline option enabled; only its Yes
            // response is read as choosing to go offline.
            return Kernel.Kernel.UIService.ShowUnableToConnectToDataSource(dataSource, exception, message, true, largeMode) == DialogResult.Yes;
        }

        public static bool ShowOKCancelConfirmationMessage(string message)
        {
            // Any response other than OK, including closing the dialog, returns false.
            return ShowOkCancelWarningMessage(message) == DialogResult.OK;
        }

        /// <summary>
        /// The online data source's subscription is expired or disabled: the message, as an error.
        /// </summary>
        public static bool ShowRDMOExpiredSubscriptionMessage(string message)
        {
            return ShowErrorMessage(message);
        }

        public static IXmlMasterKeyResult ShowXmlDataSourceMasterKey()
        {
            IXmlMasterKeyResult result;

            using (var window = new AskMasterKeyWindow())
            {
                switch (window.Run())
                {
                    case (int)ResponseType.Cancel:
                        {
                            // An explicit Cancel leaves `MasterKey` null, while any unrecognised
                            // response yields an empty key; both are marked Canceled.
                            result = new XmlMasterKeyResult { Canceled = true };
                            break;
                        }
                    case (int)ResponseType.Ok:
                        result = new XmlMasterKeyResult
                        {
                            Canceled = false,
                            MasterKey = window.MasterKey
                        };
                        break;
                    default:
                        result = new XmlMasterKeyResult
                        {
                            Canceled = true,
                            MasterKey = string.Empty
                        };
                        break;
                }
                window.Destroy();
            }

            return result;
        }

        public static string ShowDropboxAuthenticator(string appKey)
        {
            var window = new DropboxValidationView(appKey);
            window.Run();
            // The token is read whatever the response, so callers get whatever the view holds
            // after it closes, which can be empty.
            var token = window.Token;
            window.Destroy();
            return token;
        }

        public static IHubOfflinePasswordResult ShowHubOfflinePassword(EncryptionContext lucidEncryptionContext)
        {
            var window = new HubOfflinePasswordView(lucidEncryptionContext);
            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                {
                    // A cancelled result leaves `PrivateKeyBytes` null; callers must test
                    // `Canceled` before using the bytes.
                    return new HubOfflinePasswordResult { Canceled = true };
                }

                return new HubOfflinePasswordResult { Canceled = false, PrivateKeyBytes = window.PrivateKeyBytes };
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Private property bags like this one carry a dialog's outcome back through the public
        /// result interfaces; callers only see the interface.
        /// </summary>
        private class HubOfflinePasswordResult : IHubOfflinePasswordResult
        {
            public bool Canceled { get; set; }
            public byte[] PrivateKeyBytes { get; set; }
        }

        public static ILogOpenConnectionComment ShowLogOpenConnectionComment(string connectionName, bool isRequired, bool isRequiredTicket, bool isOpenCredentialComment = false)
        {
            var result = new LogOpenConnectionComment
            {
                Canceled = false,
                Message = string.Empty,
                TicketNumber = string.Empty
            };
            return result;
        }

        private class LogOpenConnectionComment : ILogOpenConnectionComment
        {
            public bool Canceled { get; set; }
            public string TicketNumber { get; set; }
            public string Message { get; set; }
        }

        public static bool ShowMessage(string message)
        {
            // Same pattern as `ShowErrorMessage` but with an info icon and no informative text;
            // the return is always false.
            SplashScreenManager.HideSplashScreen();

            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Info, ButtonsType.Ok, false, "{0}", message))
            {
                dialog.Run();
                dialog.Destroy();
            }

            return false;
        }

        public static bool ShowErrorDetailMessage(Exception exception)
        {
            // `ErrorDetailWindow` takes the exception itself, and the method always returns false
            // once it closes.
            using (var window = new ErrorDetailWindow(exception))
            {
                window.Run();
                window.Destroy();
            }

            return false;
        }

        /// <summary>
        /// The file-exists prompt of a protocol transfer, with only the choices a transfer acts on.
        /// </summary>
        public static Daldevel.Protocols.FileExistsResponse ShowFileExistsMessage(string filename)
        {
            // Four choices are excluded from the window, and the result is cast to the protocol
            // enum by numeric value, so the two enums must share values for the remaining choices.
            return (Daldevel.Protocols.FileExistsResponse)ShowFileExists(filename, FileExistsResult.OverwriteAllOlder, FileExistsResult.OverwriteIfSizeDiffer, FileExistsResult.Rename, FileExistsResult.Retry);
        }

        public static FileExistsResult ShowFileExists(string filename, params FileExistsResult[] exclude)
        {
            var window = new FileExistsWindow(filename, exclude);
            try
            {
                // The window's `Result` is read after `Run` whatever the response; the `finally`
                // destroys the window even if reading it throws.
                window.Run();
                return window.Result;
            }
            finally
            {
                window.Destroy();
            }
        }


        public static bool ShowFreeRegistration()
        {
            using (var window = new RegistrationFreeOptionWindow())
            {
                var result = window.Run();
                // The window is destroyed before acting on the response, so the exit path does not
                // leave it open.
                window.Destroy();

                switch (result)
                {
                    // Close exits the application and then returns false; Ok returns true; every
                    // other response returns false without exiting.
                    case (int)ResponseType.Close:
                        ApplicationManager.Exit();
                        break;

                    case (int)ResponseType.Ok:
                        return true;
                }

                return false;
            }
        }

        public static IMySQLLoginResult ShowMySQLLogin(string userName, bool userNameEditable, string database, bool isOfflinePrompt)
        {
            
            // Starts as cancelled, so only an Ok response below changes the outcome; on cancel
            // `UserName` and `Password` stay null.
            var result = new MYSQLLoginResult
            {
                Cancel = true
            };
            var view = new MySQLLoginView(isOfflinePrompt)
            {
                Username = userName,
                Schema = database,
                UsernameEditable = userNameEditable
            };
            try
            {
                if (view.Run() == (int)ResponseType.Ok)
                {
                    result.UserName = view.Username;
                    // The typed password is converted to a `SecureString` before the view is
                    // destroyed in the `finally`.
                    result.Password = view.Password.ToSecureString();
                    result.Cancel = false;
                }
            }
            finally
            {
                view.Destroy();
            }

            return result;
        }

        private class MYSQLLoginResult : IMySQLLoginResult
        {
            public bool Cancel { get; set; }
            public SecureString Password { get; set; }
            public string UserName { get; set; }
        }

        public static Connection ShowSelectEntry(Connection[] connections, string title = "", IImage image = null)
        {
            var selectEntryWindow = new SelectEntryWindow();

            // Header title and image are only overridden when given; otherwise the window keeps
            // its own defaults.
            if (!string.IsNullOrEmpty(title))
            {
                selectEntryWindow.HeaderTitle = title;
            }

            if (image != null)
            {
                selectEntryWindow.HeaderImage = image.ToPixbuf();
            }

            selectEntryWindow.LoadConnectionList(connections);
            try
            {
                // Null is returned for any response other than Ok; the selected connection is read
                // before the `finally` destroys the window.
                if (selectEntryWindow.Run() == (int)ResponseType.Ok)
                {
                    return selectEntryWindow.SelectedConnection;
                }
            }
            finally
            {
                selectEntryWindow.Destroy();
            }

            return null;
        }



        public static string ShowSelectFromAlternateHostList(string[] alternateHosts)
        {
            var window = new SelectAlternateHostWindow(alternateHosts);
            try
            {
                if (window.Run() == (int)ResponseType.Ok)
                {
                    return window.SelectedItem;
                }

                // A cancelled selection returns an empty string, not null, so callers test with
                // `string.IsNullOrEmpty`.
                return string.Empty;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static ISelectPasswordListEntryResult ShowSelectPasswordListEntry(IEnumerable<PasswordListItem> passwords,
            Connection owner)
        {
            // A null sequence becomes an empty array, so the window always receives an array.
            var window = new SelectPasswordListEntryWindow(passwords == null ? new PasswordListItem[0] : passwords.ToArray(), owner);
            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return new SelectPasswordListEntryResult { Canceled = true };
                }

                return new SelectPasswordListEntryResult { Canceled = false, Result = window.CurrentItem };
            }
            finally
            {
                window.Destroy();
            }
        }

        private class SelectPasswordListEntryResult : ISelectPasswordListEntryResult
        {
            public bool Canceled { get; set; }
            public PasswordListItem Result { get; set; }
        }

        public static ReportDescriptor ShowSelectReport()
        {
            var window = new ReportListWindow();
            try
            {
                // Any response other than Ok yields null instead of a descriptor.
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return null;
                }

                return window.ReportDescriptor;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static int ShowSelectScreenDisplay(DataTable table)
        {
            var window = new DisplaySelectionWindow(table);
            var response = window.Run();
            // The selection is read before `Destroy`, since the window is not used after it is
            // destroyed.
            var selectedDisplay = window.SelectedDisplay;
            window.Destroy();

            // -1 means no display chosen: either the response was not Apply or no row was
            // selected.
            if (response != (int)ResponseType.Apply || selectedDisplay == null)
            {
                return -1;
            }

            // `DisplayNo` is one-based in the table and converted to a zero-based index. Example:
            // "2" gives 1. A value that is not an integer makes `Convert.ToInt32` throw
            // `FormatException`.
            return Convert.ToInt32(selectedDisplay["DisplayNo"].ToString()) - 1;
        }

        public static bool ShowSystemMessage(string message)
        {
            using (var window = new SystemMessageWindow(message))
            {
                window.Show();
                window.Destroy();
            }
            return false;
        }

        public static void ShowValidationMessage(string message)
        {
            // This warning dialog does not hide the splash screen first, unlike the error, info
            // and yes/no dialogs here.
            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Warning, ButtonsType.Ok, false, "{0}", message))
            {
                dialog.Run();
                dialog.Destroy();
            }
        }

        public static string ShowVaultLogin(string vaultName, IImage vaultImage)
        {
            using (var windows = new VaultLoginView(vaultName, vaultImage))
            {
                var result = windows.Run();
                // The password is read before `Destroy`; it is returned only for Ok, and null
                // means the login was cancelled.
                var password = windows.Password;
                windows.Destroy();
                return result == (int)ResponseType.Ok ? password : null;
            }
        }

        public static DialogResult ShowYesNoQuestionMessage(string message)
        {
            SplashScreenManager.HideSplashScreen();

            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Question, ButtonsType.YesNo, false, "{0}", message))
            {
                var response = dialog.Run();
                dialog.Destroy();
                // Only Yes maps to Yes; No, closing the dialog or any other response all become
                // No.
                return response == (int)ResponseType.Yes ? DialogResult.Yes : DialogResult.No;
            }
        }

        /// <summary>
        /// Without cancelButtonText the Cancel button reads Cancel.
        /// </summary>
        public static DialogResult ShowYesNoCancelMessage(Image image, string message, string yesButtonText, string noButtonText, string cancelButtonText = null, string informativeText = null)
        {
            // Without `cancelButtonText` the label comes from `UIResources.butCancel`.
            var window = new YesNoCancelMessageDialog(image, message, yesButtonText, noButtonText, cancelButtonText ?? UIResources.butCancel, informativeText);
            var result = window.Run();
            window.Destroy();

            // Yes and No map straight across; every other response, including closing the dialog,
            // becomes Cancel.
            switch ((ResponseType)result)
            {
                case ResponseType.No:
                    return DialogResult.No;
                case ResponseType.Yes:
                    return DialogResult.Yes;
            }
            return DialogResult.Cancel;
        }

        public static DialogResult ShowYesNoWarningMessage(string message)
        {
            SplashScreenManager.HideSplashScreen();

            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Warning, ButtonsType.YesNo, false, "{0}", message))
            {
                var response = dialog.Run();
                dialog.Destroy();
                return response == (int)ResponseType.Yes ? DialogResult.Yes : DialogResult.No;
            }
        }

        /// <summary>
        /// Single wait window shared by nested `ShowWaitProgress` calls; null when no wait is
        /// showing.
        /// </summary>
        private static WaitProgressWindow waitProgressWindow;
        /// <summary>
        /// Extra `ShowWaitProgress` calls made while the window is already open; zero while only
        /// one is active.
        /// </summary>
        private static int waitProgressCount;

        public static void ShowWaitProgress(string message)
        {
            // Nothing is shown or counted while the splash screen is up, so a later
            // `HideWaitProgress` finds no window and returns without unbalancing the count.
            if (SplashScreenManager.IsSplashScreenVisible)
            {
                return;
            }

            if (waitProgressWindow != null)
            {
                // A second show keeps the first message and only counts the nesting. Example:
                // Show, Show (count 1), Hide (count 0, window stays), Hide (window destroyed).
                waitProgressCount++;
            }
            else
            {
                waitProgressWindow = new WaitProgressWindow(message);
                // The window is constructed on the calling thread, but `Show` is passed through
                // `ThreadManager.Invoke`.
                ThreadManager.Invoke(() => waitProgressWindow.Show());
            }
        }

        public static (DialogResult, string friendlyName, string friendlyText) ShowWaykAuthChallengeDialog(string friendlyName)
        {
            var window = new WaykAuthChallengeDialog(UIResources.butOk, UIResources.butCancel)
            {
                FriendlyName = friendlyName,
            };

            var response = window.Run();
            // Name and text are read before `Destroy`; they are only returned on Ok, while Cancel
            // returns nulls for both.
            friendlyName = window.FriendlyName;
            var friendlyText = window.FriendlyText;
            window.Destroy();

            return response == (int)ResponseType.Ok
                ? (DialogResult.OK, friendlyName, friendlyText)
                : (DialogResult.Cancel, null, null);
        }

        public static DialogResult ShowOkCancelWarningMessage(string message)
        {
            SplashScreenManager.HideSplashScreen();

            int result;
            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Info, ButtonsType.OkCancel, false, "{0}", message))
            {
                result = dialog.Run();
                dialog.Destroy();
            }

            // Only the Ok response reports OK; Cancel, closing the dialog, or any other response
            // reports Cancel.
            if (result != (int)ResponseType.Ok)
            {
                return DialogResult.Cancel;
            }

            return DialogResult.OK;
        }

        public static int ShowActionsMessage(Image image, string message, params string[] buttons)
        {
            var window = new ActionsMessageDialog(image, message, buttons);
            try
            {
                // Returns the dialog's raw response code; callers compare it against the codes the
                // dialog gives its buttons, and the `finally` destroys the window even if `Run`
                // throws.
                return window.Run();
            }
            finally
            {
                window.Destroy();
            }
        }

        public static string ShowPrivateKeyPassphrase()
        {
            // Empty unless the user confirms with Ok, so an empty result covers both cancel and an
            // empty passphrase.
            var result = String.Empty;
            using (var window = new PrivateKeyPassphraseWindow())
            {
                if (window.Run() == (int)ResponseType.Ok)
                {
                    result = window.Passphrase;
                }

                window.Destroy();
                return result;
            }
        }

        public static IRDMSLoginResult ShowRDMSLogin(string userName, string password, bool canChangeUserName, bool offlinePromptMode, bool showGoOffline, bool unlockMode)
        {
            using (var window = new RDMSLoginView
            {
                Username = userName,
                Password = password,
                CanChangeUser = canChangeUserName,
                IsOfflinePrompt = offlinePromptMode,
                ShowGoOffline = showGoOffline,
                UnlockMode = unlockMode
            })
            {
                window.SetControlStates();

                window.SetControlStates();

                IRDMSLoginResult result;
                switch (window.Run())
                {
                    // Ok returns the entered credentials; Reject is the Go offline choice and
                    // carries no credentials; any other response is a cancel.
                    case (int)ResponseType.Ok:
                        result = new RDMSLoginResult
                        {
                            Canceled = false,
                            GoOffline = false,
                            UserName = window.Username,
                            Password = window.Password,
                        };
                        break;

                    case (int)ResponseType.Reject:
                        result = new RDMSLoginResult
                        {
                            Canceled = false,
                            GoOffline = true,
                        };
                        break;

                    default:
                        result = new RDMSLoginResult
                        {
                            Canceled = true,
                            GoOffline = false,
                        };
                        break;
                }

                window.Destroy();
                return result;
            }
        }

        /// <summary>
        /// `RememberPassword` is never set by `ShowRDMSLogin`, so callers always receive false from
        /// it.
        /// </summary>
        private class RDMSLoginResult : IRDMSLoginResult
        {
            public bool Canceled { get; set; }
            public bool GoOffline { get; set; }
            public string Password { get; set; }
            public bool RememberPassword { get; set; }
            public string UserName { get; set; }
        }

        public static bool ShowRegistrationOption(out bool hasChanges)
        {
            using (var window = new RegistrationOptionWindow())
            {
                int x = window.Run();
                // `hasChanges` is read whatever the response, so a cancelled window can still
                // report changes.
                hasChanges = window.HasChanged;
                window.Destroy();
                return x == (int)ResponseType.Ok;
            }
        }

        public static bool ShowWarningMessage(string message)
        {
            SplashScreenManager.HideSplashScreen();

            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                MessageType.Warning, ButtonsType.Ok, false, "{0}", message))
            {
                dialog.Run();
                dialog.Destroy();
            }

            return false;
        }

        public static void Sleep(int sleepTime)
        {
            // Zero or negative durations return at once without sleeping.
            if (sleepTime <= 0)
            {
                return;
            }

            if (sleepTime < 1000)
            {
                Thread.Sleep(sleepTime);
            }
            else
            {
                // Long waits sleep in whole seconds and stop early once the application is
                // closing. Example: 2500 ms gives count 2, so two 1000 ms sleeps; the remaining
                // 500 ms is not slept.
                var count = sleepTime / 1000;
                for (var index = 0; index < count; index++)
                {
                    Thread.Sleep(1000);
                    if (ApplicationManager.IsClosing)
                    {
                        break;
                    }
                }
            }
        }

        public static bool ConfigureGoogleAuthenticator(TwoFactorInfo info, bool canConfigureLater)
        {
            var window = new GoogleAuthenticatorFactorWindow(canConfigureLater) { AccountName = info.AccountName };
            window.SetQRCodeImage();

            // On any response other than Accept, `info` is left exactly as it was passed in.
            if (window.Run() == (int)ResponseType.Accept)
            {
                // `Reset` runs before the new values are written, so the fields set after it
                // reflect this dialog rather than the earlier configuration.
                info.Reset();
                info.AccountName = window.AccountName;
                // Choosing to configure later marks the info pre-configured without storing a key;
                // otherwise the raw key from the window is stored and marked configured.
                if (window.CanConfigureLater)
                {
                    info.IsPreConfigured = true;
                    info.IsConfigured = false;
                }
                else
                {
                    info.Key = window.RawKey;
                    info.IsConfigured = true;
                    info.IsPreConfigured = false;
                }

                info.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;

                window.Destroy();
                return true;
            }
            else
            {
                window.Destroy();
                return false;
            }
        }

       

        public static bool ConfigureGoogleAuthenticatorPreconfigured(TwoFactorInfo userTwoFactorInfo, string accountName = null)
        {
            var window = new GoogleAuthenticatorFactorWindow(false);

            // A null `accountName` leaves the window's own default account name in place.
            if (accountName != null)
            {
                window.AccountName = accountName;
            }

            window.SetQRCodeImage();

            // Unlike `ConfigureGoogleAuthenticator`, no `Reset` runs and `IsPreConfigured` is not
            // touched; only account, key, type and the configured flag are overwritten.
            if (window.Run() == (int)ResponseType.Accept)
            {
                userTwoFactorInfo.AccountName = window.AccountName;
                userTwoFactorInfo.Key = window.RawKey;
                userTwoFactorInfo.AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator;
                userTwoFactorInfo.IsConfigured = true;
                window.Destroy();
                return true;
            }

            window.Destroy();
            return false;
        }

        public static bool ConfigureYubikey(TwoFactorInfo info, bool canConfigureLater)
        {
            // The window is prefilled with the currently stored key, so a reconfiguration starts
            // from the existing value.
            var window = new YubikeyFactorWindow(canConfigureLater) { Yubikey = info.Key };

            if (window.Run() == (int)ResponseType.Accept)
            {
                // Same sequence as the Google Authenticator path: reset on Accept, then either
                // pre-configured with no key or configured with the window's key.
                info.Reset();

                if (window.CanConfigureLater)
                {
                    info.IsPreConfigured = true;
                    info.IsConfigured = false;
                }
                else
                {
                    info.Key = window.Yubikey;
                    info.IsConfigured = true;
                    info.IsPreConfigured = false;
                }

                info.AuthenticationType = TwoFactorAuthenticationType.Yubikey;
                window.Destroy();
                return true;
            }
            else
            {
                window.Destroy();
                return false;
            }
        }

        public static bool ConfigureYubikeyPreconfigured(TwoFactorInfo userTwoFactorInfo)
        {
            var window = new YubikeyFactorWindow();

            // Only key, configured flag and type change on Accept; other fields, including
            // `IsPreConfigured`, keep their values.
            if (window.Run() == (int)ResponseType.Accept)
            {
                userTwoFactorInfo.Key = window.Yubikey;
                userTwoFactorInfo.IsConfigured = true;
                userTwoFactorInfo.AuthenticationType = TwoFactorAuthenticationType.Yubikey;
                window.Destroy();
                return true;
            }

            window.Destroy();
            return false;
        }

        public static bool ConfigureDuo(TwoFactorInfo info, bool canConfigureLater, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager, string userName)
        {
            
            var window = new DuoFactorWindow(canConfigureLater, dataSource, twoFactorUsageMode, manager);
            // The private vault for the current user uses the login name; every other mode uses
            // the data source's Duo username.
            info.AccountName = (twoFactorUsageMode == TwoFactorUsageMode.PrivateVaultForCurrentUser) ? userName : dataSource.DuoUsername;
            // `info.AccountName` is written before the dialog runs, so it stays changed even when
            // the user cancels.
            window.AccountName = info.AccountName;

            if (window.Run() == (int)ResponseType.Accept)
            {
                info.Reset();
                info.AccountName = window.AccountName;
                if (window.CanConfigureLater)
                {
                    info.IsPreConfigured = true;
                    info.IsConfigured = false;
                }
                else
                {
                    info.Key = window.Key;
                    info.IsConfigured = true;
                    info.IsPreConfigured = false;
                }

                info.AuthenticationType = TwoFactorAuthenticationType.Duo;
                window.Destroy();
                return true;
            }
            else
            {
                window.Destroy();
                return false;
            }
        }

        public static bool ConfigureDuoPreconfigured(TwoFactorInfo info, BaseConnectionDataSource dataSource, TwoFactorUsageMode twoFactorUsageMode, ISecurityManager manager)
        {

            var window = new DuoFactorWindow(false, dataSource, twoFactorUsageMode, manager);
            window.AccountName = info.AccountName;

            // Only `Key` is updated on Accept; account name, flags and authentication type are
            // left as they were.
            if (window.Run() == (int)ResponseType.Accept)
            {
                info.Key = window.Key;
                window.Destroy();
                return true;
            }
            else
            {
                window.Destroy();
                return false;
            }
        }

        public static bool ShowConfirmationMessage(string message, bool defaultYesButton = false, MessageBoxIcon messageBoxIcon = MessageBoxIcon.Information)
        {
            MessageType type;
            // Error and Warning icons both use the error message type, Information and Question
            // map to their own types, and any other icon shows the plain Other type.
            switch (messageBoxIcon)
            {
                case MessageBoxIcon.Error:
                case MessageBoxIcon.Warning:
                    type = MessageType.Error;
                    break;
                case MessageBoxIcon.Information:
                    type = MessageType.Info;
                    break;
                case MessageBoxIcon.Question:
                    type = MessageType.Question;
                    break;
                default:
                    type = MessageType.Other;
                    break;
            }

            SplashScreenManager.HideSplashScreen();

            using (var dialog = new MessageDialog(UIManager.GetCurrentModalWindow(), DialogFlags.Modal,
                type, ButtonsType.YesNo, false, "{0}", message))
            {
                var response = dialog.Run();
                dialog.Destroy();
                // True only for Yes; No or closing the dialog returns false.
                return response == (int)ResponseType.Yes;
            }
        }

        public static ISharePasswordResult ShowGoogleAuthenticatorLogin(string account)
        {
            var view = new GoogleAuthenticatorLoginWindow
            {
                Account = account
            };

            try
            {
                if (view.Run() != (int)ResponseType.Ok)
                {
                    return new SharePasswordResult { Canceled = true };
                }

                // The entered code is placed in both `Passphrase` and `Key`, so callers reading
                // either field get the same value.
                return new SharePasswordResult { Canceled = false, Passphrase = view.Key, Key = view.Key, TrustThisDevice = view.TrustThisDevice };
            }
            finally
            {
                view.Destroy();
            }
        }

        public static ISharePasswordResult ShowYubikeyLogin()
        {
            var view = new YubikeyLoginWindow();
            try
            {
                if (view.Run() != (int)ResponseType.Ok)
                {
                    return new SharePasswordResult { Canceled = true };
                }

                // As with Google Authenticator, the Yubikey value fills both `Passphrase` and
                // `Key`, with the device-trust choice alongside.
                return new SharePasswordResult { Canceled = false, Passphrase = view.Yubikey, Key = view.Yubikey, TrustThisDevice = view.TrustThisDevice };
            }
            finally
            {
                view.Destroy();
            }
        }

        private class SharePasswordResult : ISharePasswordResult
        {
            public bool Canceled { get; set; }
            public string Key { get; set; }
            public string Passphrase { get; set; }
            public bool TrustThisDevice { get; set; }
        }

        private class XmlMasterKeyResult : IXmlMasterKeyResult
        {
            public bool Canceled { get; set; }
            public string MasterKey { get; set; }
        }

        public static string ShowPasswordGenerator(bool withSelectButton = true, PasswordComplexity complexity = null)
        {
            var window = new PasswordGeneratorWindow(withSelectButton, complexity);
            var result = String.Empty;
            // An empty string is returned unless the window is accepted.
            if (window.Run() == (int)ResponseType.Accept)
            {
                result = window.SelectedPassword;
            }
            window.Destroy();
            return result;
        }

        public static ISharePasswordResult ShowOnePasswordLogin(string database)
        {
            var window = new OnePasswordPassphraseWindow
            {
                Database = database
            };

            if (window.Run() != (int)ResponseType.Ok)
            {
                window.Destroy();
                return new SharePasswordResult { Canceled = true };
            }

            // The password is read before `Destroy`; on cancel the result carries no passphrase.
            var password = window.Password;
            window.Destroy();
            return new SharePasswordResult { Canceled = false, Passphrase = password };
        }

        public static bool ShowOnePasswordMyAccountSettings()
        {
            var window = new OnePasswordMyAccountSettingWindow();
            var response = window.Run();
            window.Destroy();
            return response == (int)ResponseType.Ok;
        }

        public static bool ShowBitwardenMyAccountSettings()
        {
            var window = new BitWardenMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static bool ShowKasperskyMyAccountSettings()
        {
            var window = new KasperskyMyAccountSettingsWindow();
            try
            {
                return window.Run() == (int)ResponseType.Ok;
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowUpdateAvailable(Version version, string versionHistoryUrl, bool isBeta)
        {
            using (var window = new UpdateAvailableWindow(version, versionHistoryUrl))
            {
                window.Run();
                window.Destroy();
            }
        }

        public static bool ShowKeyboardSelector(out string keyboardLayout)
        {
            keyboardLayout = null;
            var table = RDPService.GetKeyboardLayoutDataTable();
            // Rows are sorted by `Name` ignoring case before the window loads them, so the list is
            // shown alphabetically.
            table.Rows.Sort(delegate(DataRow x, DataRow y) { return string.Compare((string)x["Name"], (string)y["Name"], StringComparison.OrdinalIgnoreCase); });

            var window = new KeyboardSelectionWindow(table);
            var result = window.Run();
            // Ok gives the chosen layout code; a None response gives an empty string, which still
            // counts as a choice; any other response leaves null, so the method returns false.
            if (result == (int)ResponseType.Ok)
            {
                keyboardLayout = (string)window.Keyboard["LayoutCode"];
            }
            else if (result == (int)ResponseType.None)
            {
                keyboardLayout = String.Empty;
            }

            window.Destroy();
            return keyboardLayout != null;
        }

        public static bool ShowFeatureNotSupported()
        {
            // " Free" is stripped from the application name so the message names the base product
            // next to the Enterprise edition label.
            return ShowFeatureNotSupported(string.Format(MsgResources.ThisFeatureIsOnlyAvailableInXYEdition,
                ApplicationManager.ApplicationName.Replace(" Free", String.Empty), RegistrationService.GetEditionLabel(ApplicationEdition.Enterprise)));
        }

        public static bool ShowFeatureNotSupported(string message)
        {
            var dialog = new YesNoCancelMessageDialog(null, message, UIResources.butBuyEnterpriseEdition, UIResources.butRequestTrial, UIResources.butClose);
            var response = (ResponseType)dialog.Run();
            // The three buttons map as Yes to buy and No to request a trial; Close or any other
            // response does nothing, and the method always returns false.
            switch (response)
            {
                case ResponseType.No:
                    RegistrationManager.RequestTrial();
                    break;
                case ResponseType.Yes:
                    RegistrationManager.Buy();
                    break;
            }

            dialog.Destroy();

            return false;
        }

        public static string SelectHost(IWindow window = null)
        {
            var result = string.Empty;
            var view = new SelectComputerWindow();
            // An empty string is returned unless the window is accepted.
            if (view.Run() == (int)ResponseType.Accept)
            {
                result = view.SelectedHost;
            }

            view.Destroy();
            return result;
        }

        public static ILogOpenConnectionComment ShowConnectionLogOpenConnectionCommentView(string connectionName, bool commentIsRequired, bool ticketNumberIsRequired, bool isOpenCredentialComment)
        {
            var window = new ConnectionLogOpenConnectionCommentWindow(isOpenCredentialComment, false)
            {
                Name = connectionName,
                IsRequired = commentIsRequired,
                IsTicketRequired = ticketNumberIsRequired
            };

            try
            {
                // Any response other than Ok is a cancel with no message or ticket number.
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return new LogOpenConnectionComment { Canceled = true };
                }

                return new LogOpenConnectionComment { Canceled = false, Message = window.Comment, TicketNumber = window.TicketNumber };
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowConnectionLogOpenPrompt(ConnectionLogEntity connectionLog)
        {
            // Shows the comment and ticket already stored on the log entry; the response is not
            // read.
            var window = new ConnectionLogOpenConnectionCommentWindow(false, true)
            {
                Name = connectionLog.ConnectionName,
                TicketNumber = connectionLog.TicketNumber,
                Comment = connectionLog.Prompt
            };

            window.Run();
            window.Destroy();
        }

        public static (string comment, string ticketNumber) ShowConnectionLogCloseConnectionCommentView(string connectionName, DateTime startDate, string logTicketNumber, bool commentIsRequired, bool ticketNumberIsRequired)
        {
            // The end time is taken as now, when the dialog opens, not when the user confirms.
            var window = new ConnectionLogCloseConnectionCommentWindow(startDate, DateTime.Now, false)
            {
                Name = connectionName,
                IsRequired = commentIsRequired,
                IsTicketRequired = ticketNumberIsRequired,
                TicketNumber = logTicketNumber
            };

            // A ticket already set when the connection opened is shown but cannot be edited here.
            if (!string.IsNullOrEmpty(logTicketNumber))
            {
                window.DisableEditTicketNumber();
            }

            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                {
                    // On cancel the comment is null, but the original ticket number is still
                    // returned so callers keep it.
                    return (null, logTicketNumber);
                }

                return (window.Comment, window.TicketNumber);
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowConnectionLogClosePrompt(ConnectionLogEntity connectionLog)
        {
            // Unlike the close-comment view, this uses the log's own start and end times instead
            // of the current time.
            var window = new ConnectionLogCloseConnectionCommentWindow(connectionLog.StartDateTime,
                connectionLog.EndDateTime, true)
            {
                Name = connectionLog.ConnectionName,
                TicketNumber = connectionLog.TicketNumber,
                Comment = connectionLog.ClosePrompt
            };

            window.Run();
            window.Destroy();
        }

        private class ConnectionLogResult : IConnectionLogResult
        {
            public bool Canceled { get; set; }
            public string Message { get; set; }
            public string TicketNumber { get; set; }
        }

        public static IConnectionLogResult ShowEditConnectionLogOpenConnectionComment(
            ConnectionLogEntity connectionLog)
        {
            // A null log entry is treated as cancelled without opening a window.
            if (connectionLog == null)
            {
                return new ConnectionLogResult { Canceled = true };
            }

            var window = new ConnectionLogOpenConnectionCommentWindow(false, false)
            {
                Name = connectionLog.ConnectionName,
                Comment = connectionLog.Prompt,
                TicketNumber = connectionLog.TicketNumber
            };

            try
            {
                if (window.Run() != (int)ResponseType.Ok)
                {
                    return new ConnectionLogResult { Canceled = true };
                }

                return new ConnectionLogResult { Canceled = false, Message = window.Comment, TicketNumber = window.TicketNumber };
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            // Empty text falls back to the contents of the log file, but only when that file
            // exists; otherwise the window gets the empty text.
            if (String.IsNullOrEmpty(text) && System.IO.File.Exists(FileManager.LogFileName))
            {
                text = FileUtils.ReadAllText(FileManager.LogFileName);
            }

            // Only the LogsWindows setting opens the viewer; LogsFile and Nothing go to
            // `ActionManager.ApplicationLogs`, and any other setting does neither.
            if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.LogsWindows)
            {
                var viewLog = new ViewLogWindow(text, fileName, scrollToEnd, canClear);
                viewLog.Run();
                viewLog.Destroy();
            }

            if (OptionManager.Options.LocalLogRecord == LocalLogRecordType.LogsFile ||
                OptionManager.Options.LocalLogRecord == LocalLogRecordType.Nothing)
            {
                ActionManager.ApplicationLogs();
            }
        }

        public static string ShowLoginPassword(string title, IImage icon, string passwordLabel = null)
        {
            using (var windows = new LoginPasswordView(title, icon, passwordLabel))
            {
                // The password is returned whatever the response, so a cancelled dialog still
                // returns the field's content.
                windows.Run();
                var result = windows.Password;
                windows.Destroy();
                return result;
            }
        }

        public static void ShowOpenPanel(string[] extensions, bool multipleSelection, Action<string[]> action, string startingFolder = null)
        {
            // The button list pairs each label with the response it returns: Cancel gives Cancel
            // and Open gives Accept, which is the only response acted on below.
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                FileChooserAction.Open, new object[]
                {
                    UIResources.lblCancel, ResponseType.Cancel,
                    UIResources.lblOpen, ResponseType.Accept
                }) { Filter = new FileFilter(), SelectMultiple = multipleSelection };

            if (!string.IsNullOrEmpty(startingFolder))
            {
                dialog.SetCurrentFolder(startingFolder);
            }
            else
            {
                // Without a starting folder the dialog opens in the user's home folder.
                dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            }

            // Each extension becomes a "*.ext" pattern. Example: {"rdm", "xml"} gives "*.rdm" and
            // "*.xml". Extensions are given without a dot, and a null array makes `Array.ForEach`
            // throw `ArgumentNullException`.
            Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));

            var result = dialog.Run();
            // File names are read before `Destroy`; the callback runs only after the dialog is
            // gone and only on Accept.
            var filenames = dialog.Filenames;
            dialog.Destroy();

            if (result != (int)ResponseType.Accept)
            {
                return;
            }

            if (action != null)
            {
                action(filenames);
            }
        }

        public static (string userName, string password) ShowLoginUsernamePassword(string title, IImage icon)
        {
            using (var windows = new LoginUsernamePasswordView(title, icon))
            {
                // Both fields are returned whatever the response; callers cannot tell a cancel
                // from empty input.
                windows.Run();
                var userName = windows.Username;
                var password = windows.Password;
                windows.Destroy();
                return (userName, password);
            }
        }

        public static EmailInfo ShowRDMOSendDBSchemaMessageView(EmailInfo emailInfo, string body, IWindow window)
        {
       
                var view = new RDMOSendSchemaMessageWindow(emailInfo, body, window);
                int result;
                // The view is run again until it returns Accept or Cancel; any other response
                // reopens it on the same window.
                do
                {
                    result = view.Run();
                    if (result == (int)ResponseType.Cancel)
                    {
                        view.Destroy();
                        return null;
                    }
                }
                while (result != (int)ResponseType.Accept);

                // The edited email info is read before `Destroy` and returned; Cancel returns null
                // instead.
                var editedEmailInfo = view.EmailInfo;
                view.Destroy();
                return editedEmailInfo;
            
        }

        public static void ShowSavePanel(string[] extensions, string defaultFileName, Action<string> fileSelected)
        {
            var dialog = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(),
                FileChooserAction.Save, new object[]
                {
                    UIResources.lblCancel, ResponseType.Cancel,
                    UIResources.lblSave, ResponseType.Accept
                }) { Filter = new FileFilter(), CurrentName = defaultFileName };

            // Save always starts in the user's home folder, with `defaultFileName` prefilled as
            // the name.
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

            Array.ForEach(extensions, ext => dialog.Filter.AddPattern("*." + ext));

            var result = dialog.Run();
            // Only one file name is read; `fileSelected` runs after the dialog is destroyed and
            // only on Accept.
            var fileName = dialog.Filename;
            dialog.Destroy();

            if (result != (int)ResponseType.Accept)
            {
                return;
            }

            if (fileSelected != null)
            {
                fileSelected(fileName);
            }
        }

        public static bool RestoreApplication(IMainForm mainForm, bool forceMaximize)
        {
            var window = mainForm as MainWindow;
            // Only the GTK `MainWindow` can be restored; any other `IMainForm` returns false.
            if (window == null)
            {
                return false;
            }
            if (forceMaximize || window.IsMaximized)
            {
                window.Maximize();
                return true;
            }

            // A window that was not maximized is maximized and then unmaximized, in that order,
            // leaving it in its normal size.
            window.Maximize();
            window.Unmaximize();
            return true;
        }

        public static Connection ShowSelectCredentialsFromList(Connection[] credentials, string groupName,
            bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            Connection connection = null;
            var canceled = false;

            // All work runs inside `UIService.Invoke`; `connection` and `canceled` are read after
            // it returns, so this relies on the delegate having run by then.
            UIService.Invoke(() =>
            {
                if (groupName.StartsWith("(PrivateVault)\\", StringComparison.InvariantCulture))
                {
                    // The private-vault prefix is stripped before display. Example:
                    // "(PrivateVault)\Servers" becomes "Servers". `groupName` must not be null, or
                    // `StartsWith` throws.
                    groupName = groupName.Replace("(PrivateVault)\\", string.Empty);
                }

                var view = new SelectCredentialWindow(credentials, groupName, true, true, true)
                {
                    HideSharedCredentials = promptFromPrivateVault && PrivateConnectionManager.IsCurrent || !string.IsNullOrEmpty(groupName) && groupName.StartsWith("(PrivateVault)\\", StringComparison.InvariantCulture),
                };

                try
                {
                    if (view.Run() == (int)ResponseType.Accept)
                    {
                        connection = view.SelectedConnection;
                    }
                    else
                    {
                        canceled = true;
                    }
                }
                finally
                {
                    view.Destroy();
                }
            });

            // Cancelling does not return null: it throws `UserCancelConnectionException`, so
            // callers can tell a cancel from an accepted empty choice.
            if (canceled)
            {
                throw new UserCancelConnectionException();
            }

            return connection;
        }

        public static ISharePasswordResult ShowSharePasswordPrompt()
        {
            var view = new PromptSharePasswordView();

            var result = (ResponseType)view.Run();
            // The passphrase is read before `Destroy`; it is only returned when the response is
            // Ok.
            var passphrase = view.Passphrase;
            view.Destroy();

            if (result == ResponseType.Ok)
            {
                return new SharePasswordResult { Canceled = false, Passphrase = passphrase };
            }

            return new SharePasswordResult { Canceled = true };
        }

        public static ISQLServerLoginResult ShowSQLServerLogin(string userName, bool userNameEditable,
            string database, string domain, bool integratedSecurity, bool isOfflinePrompt = false, bool isUnlockMode = false, bool rememberCredentialsVisible = true)
        {
            // The view is constructed on the calling thread; only `Run` and `Destroy` happen
            // inside the `ThreadManager.Invoke` below.
            var view = new SQLServerLoginView(userName, userNameEditable, database, domain, integratedSecurity, isOfflinePrompt, isUnlockMode, rememberCredentialsVisible);
            ISQLServerLoginResult result = new SQLServerLoginResult
            {
                Cancel = true
            };

            ThreadManager.Invoke(() =>
            {
                // Records which managed thread ran the view through the silent error log.
                LogManager.LogSilentError("SQLServerLoginView Run from " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), true);
                if (view.Run() == (int)ResponseType.Ok)
                {
                    // On Ok the default cancelled result is replaced; `RememberCredentials` is
                    // always false here. The result is read after `Invoke` returns, so this relies
                    // on the delegate having run by then.
                    result = new SQLServerLoginResult
                    {
                        Cancel = false,
                        Domain = view.Domain,
                        Password = view.Password,
                        RememberCredentials = false,
                        UserName = view.UserName,
                    };
                }
                view.Destroy();
            });
            return result;
        }

        private class SQLServerLoginResult : ISQLServerLoginResult
        {
            public bool Cancel { get; set; }
            public string Domain { get; set; }
            public string Password { get; set; }
            public bool RememberCredentials { get; set; }
            public string UserName { get; set; }
        }

        public static ISelectRepositoryResult ShowSelectRepository(IEnumerable<RepositoryEntity> repositories)
        {
            // The array is copied once and its first element goes to the window, so an empty
            // sequence makes `repositoryArray[0]` throw `IndexOutOfRangeException`.
            var repositoryArray = repositories.ToArray();
            var view = new SelectRepositoryWindow(repositoryArray, repositoryArray[0]);
            try
            {
                if (view.Run() != (int)ResponseType.Ok)
                {
                    return new SelectRepositoryResult { Canceled = true };
                }

                // The repository is read from the view before the `finally` destroys it.
                return new SelectRepositoryResult { Canceled = false, Repository = view.Repository };
            }
            finally
            {
                view.Destroy();
            }
        }

        private class SelectRepositoryResult : ISelectRepositoryResult
        {
            public bool Canceled { get; set; }
            public RepositoryEntity Repository { get; set; }
        }

        public static void ShowNotificationMessage(string message, Widget parent)
        {
            // While a notification box is in use, the new message is dropped rather than queued.
            if (NotificationBox.InUse)
            {
                return;
            }

            // The box is created and shown through `ThreadManager.Invoke`, placed relative to
            // `parent`.
            ThreadManager.Invoke(() => new NotificationBox(message) { RelativeTo = parent }.Popup());
        }
    }
}
