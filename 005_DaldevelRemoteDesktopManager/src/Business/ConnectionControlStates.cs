/*
 * Computes the enable and visibility flags for connection commands from an IConnectionSource
 * snapshot of the current selection. The constructor copies the source's selection arrays and
 * derives the first connection, the single connection and the first entry with groups. It then
 * fills most flags in a fixed order, because later flags read earlier ones such as SupportOpen,
 * CanEdit, IsDocument and the type descriptor. Any exception in that pass is logged and swallowed,
 * so flags not yet reached keep their defaults. Check-out, child and clipboard properties are
 * computed on each read instead; HasCrossDepartmentGroup is computed once and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Holds the state for one selection; it is built once by the constructor and most flags have
    /// private setters, so a changed selection needs a new instance.
    /// </summary>
    public class ConnectionControlStates
    {
        /// <summary>
        /// Descriptor looked up for Connection (the first selected entry); the clipboard getters
        /// and SupportCredentials return null or false when it is null.
        /// </summary>
        private readonly ConnectionTypeDescriptor connectionTypeDescriptor;
        /// <summary>
        /// The source's CurrentConnection, kept apart from Connection (the first element of
        /// CurrentConnections); it is read only for IsTypeAvailable and through the
        /// CurrentConnection getter.
        /// </summary>
        private readonly Connection currentConnection;
        /// <summary>
        /// Replaced by an empty array when the source gives null or an empty array, so the
        /// constructor can index and loop without null checks.
        /// </summary>
        private readonly Connection[] currentConnections;
        private Connection[] currentConnectionsWithGroups;
        /// <summary>
        /// Cache for HasCrossDepartmentGroup; null means not yet computed.
        /// </summary>
        private bool? hasCrossDepartmentGroup;

        private void InitPlatformSpecificValues()
        {
        }

        private bool InitSupportOpen()
        {
            // HasValidConnection is checked first, so Connection is known to be non-null before
            // its type fields are read.
            return HasValidConnection && ConnectionTypeService.SupportOpen(Connection.ConnectionType, Connection.ConnectionSubType);

        }

        public bool CurrentConnectionSupported { get; private set; }
        public bool CurrentSelectionSupported { get; private set; }

        /// <summary>
        /// Public, so it can also be called again after CurrentConnectionsWithGroups is reassigned
        /// through its public setter.
        /// </summary>
        public void SetSupported()
        {
            // With no group entry the current connection counts as supported.
            CurrentConnectionSupported = ConnectionWithGroup == null || ConnectionTypeService.IsSupported(ConnectionWithGroup);
            // Starts as true and is cleared by the first unsupported entry; an empty group
            // selection stays supported.
            CurrentSelectionSupported = true;

            foreach (var connection in CurrentConnectionsWithGroups)
            {
                if (!ConnectionTypeService.IsSupported(connection))
                {
                    CurrentSelectionSupported = false;
                    break;
                }
            }
        }

        /// <summary>
        /// A null source returns at once and leaves every flag false and every connection null.
        /// Assignments below run top to bottom; reordering them can make a flag read a value that
        /// is not computed yet.
        /// </summary>
        public ConnectionControlStates(IConnectionSource source)
        {
            if (source == null)
                return;

            try
            {
                // Each array is copied into this instance, so later reads do not go back to the
                // source.
                CurrentFocusedConnection = source.CurrentFocusedConnection;
                this.currentConnections = source.CurrentConnections;
                this.currentConnection = source.CurrentConnection;
                CurrentConnectionsWithGroups = source.CurrentConnectionsWithGroups;
                IsSingle = false;

                // After this branch currentConnections is never null, and Connection is set only
                // when at least one entry exists.
                if (ArrayUtils.IsNullOrEmpty(CurrentConnections))
                {
                    this.currentConnections = new Connection[0];
                }
                else
                {
                    Connection = CurrentConnections[0];

                }

                // For an empty selection Length is 0, so IsSingle stays false and SingleConnection
                // stays null. Multi-selection flags below therefore see SingleConnection as null.
                if (CurrentConnections.Length == 1)
                {
                    IsSingle = true;
                    SingleConnection = Connection;
                }

                if (!ArrayUtils.IsNullOrEmpty(CurrentConnectionsWithGroups))
                {
                    ConnectionWithGroup = CurrentConnectionsWithGroups[0];
                }

                // For a non-null Connection, IsExternalRepository and HasValidConnection are
                // opposites; with no Connection both are false.
                IsExternalRepository = Connection != null && Connection.IsExternalRepository;

                HasValidConnection = Connection != null && !Connection.IsExternalRepository;

                // The guard keeps Connection.Children from being read on a null Connection.
                if (HasValidConnection)
                {
                    IsChildSelected = Connection != null && Connection.Parent != null;
                    IsParentSelected = Connection != null && Connection.Children.Length != 0;
                }

                // Must run after CurrentConnectionsWithGroups and ConnectionWithGroup are set,
                // because it reads both.
                SetSupported();

                IsRootSelected = source.IsConnectionRootSelected;
                IsGroupSelected = source.IsGroupSelected;

                // SupportOpen is read later by BatchEditOpenEnabled, NeedToInstallAddOn and
                // JumpEnabled, so it must be computed before them.
                SupportOpen = InitSupportOpen();

                IsDataEntry = HasValidConnection && ConnectionDefinitionManager.IsDataEntryType(Connection);
                IsContact = HasValidConnection && ConnectionDefinitionManager.IsContactType(Connection);
                IsSessionType = HasValidConnection && ConnectionDefinitionManager.IsSessionType(Connection);
                IsCredentials = HasValidConnection && ConnectionDefinitionManager.IsCredentialType(Connection);
                IsDocument = HasValidConnection && ConnectionDefinitionManager.IsDocumentType(Connection);

                IsMacroOrScriptOnly = HasValidConnection && SessionToolManager.IsMacroOrScriptOnly(Connection);
                IsMacroScriptTool = HasValidConnection && SessionToolManager.IsMacroScriptTool(Connection);
                IsSessionScriptTools = HasValidConnection && ConnectionDefinitionManager.IsSessionScriptToolType(Connection);
                // Relies on IsSessionType and IsDocument being assigned just above.
                IsSessionTypeOrDocument = IsSessionType || IsDocument;
                IsPlayList = HasValidConnection && ConnectionDefinitionManager.IsPlaylistType(Connection);

                HasConnection = HasValidConnection;

                // Requires exactly one selected entry that is a document.
                HasEmbeddedDataInAttachment = SingleConnection != null && (IsDocument && DocumentTypeService.IsEmbeddedDataInAttachment(SingleConnection));

                // Starts from the first entry. A single document needs both embedded and external
                // support, and a multi-selection is ANDed over every entry. Example: three entries
                // where the second has no embedded support give false, even if the first and third
                // support it.
                SupportOpenEmbedded = ConnectionTypeService.SupportEmbedded(Connection);
                if (IsSingle)
                {
                    if (IsDocument)
                    {
                        SupportOpenEmbedded = ConnectionTypeService.SupportEmbedded(Connection) && ConnectionTypeService.SupportExternal(Connection);
                    }
                }
                // For Selection
                else
                {
                    // The loop also re-checks the first entry; with zero entries it runs no
                    // iterations and the starting value is kept.
                    foreach (var connection in CurrentConnections)
                    {
                        SupportOpenEmbedded = SupportOpenEmbedded && ConnectionTypeService.SupportEmbedded(connection);
                    }
                }

                // Same rule as SupportOpenEmbedded, with external support ANDed across a
                // multi-selection; a single document still needs both support checks.
                SupportOpenExternal = ConnectionTypeService.SupportExternal(Connection);
                if (IsSingle)
                {
                    if (IsDocument)
                        SupportOpenExternal = ConnectionTypeService.SupportEmbedded(Connection) && ConnectionTypeService.SupportExternal(Connection);
                }
                else
                {
                    foreach (var connection in CurrentConnections)
                    {
                        SupportOpenExternal = SupportOpenExternal && ConnectionTypeService.SupportExternal(connection);
                    }
                }

                SupportLogOff = HasValidConnection && !Connection.IsExternalRepository && ConnectionTypeService.SupportLogOff(Connection.ConnectionType, Connection.ConnectionSubType);
                SupportReconnectEmbedded = HasValidConnection && ConnectionTypeService.SupportReconnectEmbedded(Connection.ConnectionType, Connection.ConnectionSubType);

                // Looked up after the type flags, before SupportCredentials and the group-copy
                // flags that read it.
                connectionTypeDescriptor = ConnectionTypeService.Find(Connection);

                if (HasValidConnection)
                {
                    HasContact = Connection.HasContact;
                }

                // Not guarded by HasValidConnection, so it is evaluated for external repository
                // entries as well.
                HasUserName = !string.IsNullOrEmpty(ConnectionService.ExtractUserName(Connection, false));

                // True only for a valid entry whose VPN mode is active, that is not itself a VPN
                // session, and whose VPN application is not ExistingSession, Command or
                // SoftEtherVPNClient.
                HasNoExistingSessionVPN = HasValidConnection && Connection.VPN.Mode != VPNMode.Inactive && Connection.ConnectionType != ConnectionType.SessionVPN && Connection.VPN.Application != VPNApplication.ExistingSession && Connection.VPN.Application != VPNApplication.Command && Connection.VPN.Application != VPNApplication.SoftEtherVPNClient;

                CanPaste = ClipboardService.CanPaste;

                // The SingleConnection check is needed because DataEntry is read from it;
                // IsDataEntry alone is also true in a multi-selection whose first entry is a data
                // entry.
                CanOpenUrl = IsDataEntry && SingleConnection != null && !string.IsNullOrEmpty(SingleConnection.DataEntry.Url);

                CanSendKey = IsDataEntry && SingleConnection != null && !string.IsNullOrWhiteSpace(SingleConnection.DataEntry.ApplicationSendKeyPath);

                // Computed once and shared by the user name, password and domain copy flags.
                bool supportCredentialsForSingleConnection = SupportCredentials(SingleConnection, connectionTypeDescriptor);

                CanCopyUserName = IsSingle && supportCredentialsForSingleConnection && ActionService.CanCopyUserName(SingleConnection);

                CanCopyPassword = IsSingle && supportCredentialsForSingleConnection && ActionService.CanCopyPassword(SingleConnection);

                // The with-group variants default to the single-entry results.
                CanCopyUserNameWithGroup = CanCopyUserName;
                CanCopyPasswordWithGroup = CanCopyPassword;

                // Reference comparison. When the first group entry is a different object, for
                // example when a group is selected or a multi-selection leaves SingleConnection
                // null, the copy rights are taken from that group entry instead.
                if (ConnectionWithGroup != SingleConnection)
                {
                    CanCopyUserNameWithGroup = ActionService.CanCopyUserName(ConnectionWithGroup);
                    CanCopyPasswordWithGroup = ActionService.CanCopyPassword(ConnectionWithGroup);
                }

                CanCopyDomain = IsSingle && supportCredentialsForSingleConnection && ActionService.CanCopyDomain(SingleConnection);
                // Also requires the data entry to carry the serial number type.
                CanCopySerial = IsDataEntry && IsSingle && ActionService.CanCopySerial(SingleConnection) && SingleConnection.DataEntry.HasType(DataEntryConnectionType.SerialNumber);
                CanCopyGroupUserName = ActionService.CanCopyUserName(ConnectionWithGroup) && connectionTypeDescriptor != null && connectionTypeDescriptor.SupportCredentials;
                CanCopyGroupPassword = IsGroupSelected && ActionService.CanCopyPassword(ConnectionWithGroup) && connectionTypeDescriptor != null && connectionTypeDescriptor.SupportCredentials;
                CanCopyGroupHost = IsGroupSelected && ConnectionWithGroup != null && HostTypeManager.HasHost(ConnectionWithGroup) && ActionService.CanCopyHostName(ConnectionWithGroup);
                HasJumpSession = ApplicationService.IsRemoteDesktopManager && CurrentConnections.Any(c => c.IsJump);

                // IsReady queries several services, so it is read once here, and CanEdit, CanAdd
                // and CanEditRoot all see the same answer.
                var isReady = IsReady;
                // When the root is selected, editing additionally needs the data source not to be
                // offline.
                CanEdit = IsRootSelected
                    ? isReady && SecurityManager.EnableEdit(ConnectionWithGroup) &&
                    !OfflineManager.IsOffline
                    : isReady && SecurityManager.EnableEdit(ConnectionWithGroup);

                // Adding is refused while the favorites, most recently used or opened-connections
                // view is current, even when security allows it.
                CanAdd = isReady && SecurityManager.EnableAdd(ConnectionWithGroup, IsRootSelected) &&
                    !FavoriteManager.IsCurrent &&
                    !MRUConnectionManager.IsCurrent &&
                    !OpenedConnectionService.IsCurrent;

                // Parsed as IsSingle && ((IsDataEntry && macro text present) ||
                // IsMacroScriptTool), so a macro script tool qualifies without a typing macro.
                CanExecuteDataEntryMacro = IsSingle && (IsDataEntry && !string.IsNullOrEmpty(SingleConnection.Events.AfterConnectionTypingMacro) || IsMacroScriptTool);


                // These selection-wide checks are given the whole array, which may be empty, and
                // the decision is left to ConnectionService.
                CanCloseConnection = ConnectionService.CanCloseConnection(CurrentConnections);
                LogOffEnabled = ConnectionService.CanLogOffConnections(CurrentConnections);
                CanFocusConnection = ConnectionService.CanFocusConnection(CurrentConnections);

                CanExecuteScript = ConnectionService.CanExecuteScript(CurrentConnections);
                CanExecuteQuickScript = ConnectionService.CanExecuteQuickScript(CurrentConnections);
                CanExecuteTerminalScript = ConnectionService.CanExecuteTerminalScript(CurrentConnections);
                // Parsed as IsRootSelected || (group entry present && (single or group selection)
                // && the type supports user settings); a root selection alone is enough.
                HasOverrideAvailableSelection = IsRootSelected || ConnectionWithGroup != null && (IsSingle || IsGroupSelected) && ConnectionTypeService.SupportUserSettings(ConnectionWithGroup.ConnectionType, ConnectionWithGroup.ConnectionSubType);

                // SingleConnection is null for empty or multi selections; that value is passed
                // through unchanged.
                AllowInventoryReport = SecurityRoleManager.CanExecuteInventoryReport(SingleConnection);

                // Any count other than one, zero included, yields true; only a single entry is
                // checked for session type and type support.
                SupportUserSettings = CurrentConnections.Length != 1 || (IsSessionType && ConnectionTypeService.SupportUserSettings(Connection.ConnectionType, Connection.ConnectionSubType));

                // Needs at least two entries and reads CanEdit, so it must follow that assignment.
                BatchEditEnabled = CurrentConnections.Length > 1 && CanEdit;

                AllowRemoteTools = SecurityRoleManager.CanExecuteRemoteTools(SingleConnection);

                // Visible when the first valid entry is not a document and has an active VPN mode,
                // or when a group is selected whose first group entry has an active VPN mode.
                IsVPNVisible = (HasConnection && Connection.VPN.Mode != VPNMode.Inactive && IsDocument == false)
                || (IsGroupSelected && ConnectionWithGroup != null && ConnectionWithGroup.VPN.Mode != VPNMode.Inactive);

                // Reads CanEdit, which must already be assigned.
                CanEditRoot = isReady && IsRootSelected
                     && RootConnectionManager.CanEditRoot
                     && CanEdit;

                BatchEditOpenEnabled = CurrentConnections.Length > 1 && CanEdit && SupportOpen;

                // Depends only on tool visibility, not on the selection.
                IsIntelEnabled = SessionToolManager.IsThirdPartyToolVisible("INTEL_AMT");

                // A single entry qualifies with a host, or as a web browser entry with a non-empty
                // URL.
                ToolSingleExecuteAreAvailable = IsSingle && HasConnection && (HostTypeManager.HasHost(Connection) || (Connection.ConnectionType == ConnectionType.WebBrowser && !string.IsNullOrEmpty(Connection.WebBrowserUrl)));
                // True when at least one selected entry has a host (see HasHost).
                ToolMultiExecuteAreAvailable = CurrentConnections.Length != 0 && HasConnection && HasHost(CurrentConnections);

                // Checked only when the entry cannot be opened.
                NeedToInstallAddOn = !SupportOpen && AddOnService.IsMissingAddOn(Connection);
                JumpVisible = JumpManager.IsSupported && !IsDataEntry && !IsContact;
                // Depends on SupportOpen and the data source setting, not on JumpVisible.
                JumpEnabled = SupportOpen && !ConnectionManager.DataSourceSettings.DisableRdmAgentAndJump;

                // Uses the source's CurrentConnection, not Connection; when it is null or has no
                // descriptor, IsTypeAvailable stays false.
                if (currentConnection != null)
                {
                    var connectionDescriptor = ConnectionTypeService.GetDescriptor(currentConnection);

                    if (connectionDescriptor != null)
                        IsTypeAvailable = !ConnectionService.IsExcludedType(connectionDescriptor);
                }

                InitPlatformSpecificValues();
            }
            catch (Exception e)
            {
                // Development machines also get a silent error log; the debug log is written in
                // every case.
                if (SystemService.IsDevelopmentComputer)
                {
                    LogManager.LogSilentError(e);
                }

                LogManager.LogDebug(e);
            }
        }

        /// <summary>
        /// Static, so it can be read without an instance. Registration must be ready first. When
        /// the private vault is current its readiness decides; otherwise the connection service
        /// must be ready or offline.
        /// </summary>
        public static bool IsReady
        {
            get
            {
                if (!RegistrationService.IsReady)
                {
                    return false;
                }

                if (PrivateConnectionService.IsCurrent)
                {
                    return PrivateConnectionService.IsReady;
                }
                    
                return ConnectionService.IsReadyOrOffline;
            }
        }

        public bool AllowInventoryReport { get; private set; }
        public bool AllowRemoteTools { get; private set; }

        /// <summary>
        /// Reads the stored array on each call; an empty selection returns true.
        /// </summary>
        public bool AreAllContacts
        {
            get
            {
                foreach (var connection in CurrentConnections)
                {
                    if (connection.ConnectionType != ConnectionType.Contact)
                        return false;
                }

                return true;
            }
        }
        
        public bool BatchEditEnabled { get; private set; }
        public bool BatchEditOpenEnabled { get; private set; }

        public bool CanAdd { get; private set; }

        /// <summary>
        /// True as soon as one entry's type allows check-out; an empty selection returns false.
        /// </summary>
        public bool CanCheckOut
        {
            get
            {
                if (CurrentConnections == null)
                {
                    return false;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (ConnectionStateManager.IsConnetionTypeAllowedForCheckOut(connection))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// A non-child entry returns true. A child returns true only when its parent is set and
        /// uses manual check-out.
        /// </summary>
        public bool CanCheckOutChildConnectionManually
        {
            get
            {
                if (CurrentConnection == null)
                {
                    return false;
                }

                if (!CurrentConnection.IsChild)
                    return true;

                if (CurrentConnection.Parent != null && ConnectionStateManager.IsManualCheckOut(CurrentConnection.Parent))
                {
                    return true;
                }

                return false;
            }
        }


        public bool CanCloseConnection { get; private set; }
        public bool CanCopyDomain { get; private set; }
        public bool CanCopyGroupHost { get; private set; }
        public bool CanCopyGroupPassword { get; private set; }
        public bool CanCopyGroupUserName { get; private set; }
        public bool CanCopyPassword { get; private set; }
        public bool CanCopyPasswordWithGroup { get; private set; }
        public bool CanCopySerial { get; private set; }
        public bool CanCopyUserName { get; private set; }
        public bool CanCopyUserNameWithGroup { get; private set; }
        public bool CanEdit { get; private set; }
        public bool CanEditRoot { get; private set; }
        public bool CanExecuteDataEntryMacro { get; private set; }
        public QuickScriptActionState CanExecuteQuickScript { get; private set; }
        public bool CanExecuteScript { get; private set; }
        public bool CanExecuteTerminalScript { get; private set; }
        public bool CanFocusConnection { get; private set; }
        public bool CanOpenUrl { get; private set; }
        public bool CanPaste { get; private set; }
        public bool CanSendKey { get; private set; }
        public Connection Connection { get; private set; }
        public Connection ConnectionWithGroup { get; private set; }

        /// <summary>
        /// False when state tracking is unsupported or has no state information. The second
        /// argument to IsCheckedOut is true only for the first entry, and the loop stops at the
        /// first checked-out entry.
        /// </summary>
        public bool ContainsCheckedOut
        {
            get
            {

                if (!ConnectionStateManager.IsSupported)
                {
                    return false;
                }

                if (CurrentConnections == null)
                {
                    return false;
                }

                if (ConnectionStateManager.ConnectionStateInformations == null)
                {
                    return false;
                }

                var firstIteration = true;

                foreach (var connection in CurrentConnections)
                {
                    if (ConnectionStateManager.IsCheckedOut(connection, firstIteration))
                    {
                        return true;
                    }

                    firstIteration = false;
                }

                return false;
            }
        }

        /// <summary>
        /// Same guards as ContainsCheckedOut; true when any entry is checked out by another user.
        /// </summary>
        public bool ContainsCheckedOutByOtherUser
        {
            get
            {
                if (!ConnectionStateManager.IsSupported)
                {
                    return false;
                }

                if (CurrentConnections == null)
                {
                    return false;
                }

                if (ConnectionStateManager.ConnectionStateInformations == null)
                {
                    return false;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (ConnectionStateManager.IsCheckedOutByOtherUser(connection))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// True when some entry supports check-out and is not checked out. The first-iteration flag
        /// is passed as in ContainsCheckedOut.
        /// </summary>
        public bool ContainsCheckOutReadyEntry
        {
            get
            {
                if (!ConnectionStateManager.IsSupported)
                {
                    return false;
                }

                if (CurrentConnections == null)
                {
                    return false;
                }

                var firstIteration = true;

                foreach (var connection in CurrentConnections)
                {
                    if (!ConnectionStateManager.IsNotSupportedCheckOut(connection) && !ConnectionStateManager.IsCheckedOut(connection, firstIteration))
                    {
                        return true;
                    }

                    firstIteration = false;
                }

                return false;
            }
        }

        /// <summary>
        /// Unlike the properties above, this one skips the IsSupported guard and asks the state
        /// manager directly.
        /// </summary>
        public bool ContainsCurrentUserCheckOut
        {
            get
            {
                if (CurrentConnections == null)
                {
                    return false;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (ConnectionStateManager.IsCheckOutFromCurrentUser(connection))
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Returns a new empty Connection each call when none was given, so callers never get null,
        /// but the instance is not shared between calls.
        /// </summary>
        public Connection CurrentConnection => currentConnection ?? new Connection();
        /// <summary>
        /// Never returns null; an empty array stands for no selection.
        /// </summary>
        public Connection [] CurrentConnections => currentConnections ?? new Connection[0];

        /// <summary>
        /// Scans the group-inclusive array, so a private group counts as well as a private entry.
        /// </summary>
        public bool CurrentConnectionsContainsPrivateEntry
        {
            get
            {
                foreach (var connection in CurrentConnectionsWithGroups)
                {
                    if (connection.IsPrivate)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The only public setter among the arrays. Reassigning it does not recompute flags or
        /// clear the HasCrossDepartmentGroup cache.
        /// </summary>
        public Connection[] CurrentConnectionsWithGroups
        {
            get => currentConnectionsWithGroups ?? new Connection[0];
            set { currentConnectionsWithGroups = value; }
        }

        public Connection CurrentFocusedConnection { get; private set; }

        /// <summary>
        /// The clipboard getters use slots 0, 1 and 2 of the descriptor for Connection. The SVG
        /// name getters ignore root selection; the text getters return null for it.
        /// </summary>
        public string CustomClipboard1SvgName
        {
            get
            {
                if (connectionTypeDescriptor == null)
                {
                    return null;
                }

                return connectionTypeDescriptor.GetCustomClipboardSvgName(Connection, 0);
            }
        }

        /// <summary>
        /// Returns null when no descriptor was found or the root is selected, so no text is shown
        /// for the root.
        /// </summary>
        public string CustomClipboard1Text
        {
            get
            {
                if (connectionTypeDescriptor == null || IsRootSelected)
                {
                    return null;
                }

                return connectionTypeDescriptor.GetCustomClipboardText(Connection, 0);
            }
        }

        public string CustomClipboard2SvgName
        {
            get
            {
                if (connectionTypeDescriptor == null)
                {
                    return null;
                }

                return connectionTypeDescriptor.GetCustomClipboardSvgName(Connection, 1);
            }
        }

        public string CustomClipboard2Text
        {
            get
            {
                if (connectionTypeDescriptor == null || IsRootSelected)
                {
                    return null;
                }

                return connectionTypeDescriptor.GetCustomClipboardText(Connection, 1);
            }
        }

        public string CustomClipboard3SvgName
        {
            get
            {
                if (connectionTypeDescriptor == null)
                {
                    return null;
                }

                return connectionTypeDescriptor.GetCustomClipboardSvgName(Connection, 2);
            }
        }

        public string CustomClipboard3Text
        {
            get
            {
                if (connectionTypeDescriptor == null || IsRootSelected)
                {
                    return null;
                }

                return connectionTypeDescriptor.GetCustomClipboardText(Connection, 2);
            }
        }

        public bool HasConnection { get; set; }

        public bool HasContact { get; private set; }

        /// <summary>
        /// Computed on first read and cached; later changes to CurrentConnectionsWithGroups do not
        /// refresh it. An empty array gives false.
        /// </summary>
        public bool HasCrossDepartmentGroup
        {
            get
            {
                if (!hasCrossDepartmentGroup.HasValue)
                {
                    hasCrossDepartmentGroup = CurrentConnectionsWithGroups.Length > 0 && CurrentConnectionsWithGroups.Any(c => GroupConnectionTypeManager.IsCrossDepartment(c.Group));
                }

                return hasCrossDepartmentGroup.Value;
            }
        }
        
        public bool HasEmbeddedDataInAttachment { get; set; }

        public bool HasJumpSession { get; private set; }
        
        public bool HasNoExistingSessionVPN { get; private set; }

        public bool HasOverrideAvailableSelection { get; private set; }
        public bool HasUserName { get; private set; }
        public bool HasValidConnection { get; private set; }

        /// <summary>
        /// An empty selection returns false; otherwise every entry must be a child.
        /// </summary>
        public bool IsAllChildren
        {
            get
            {
                if (CurrentConnections == null || CurrentConnections.Length == 0)
                {
                    return false;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (!connection.IsChild)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// False only when the private vault is current and the policy setting
        /// OnlyAllowCredentialsInPrivateVault is on.
        /// </summary>
        public bool IsAllowedByPrivateVaultCredentialPolicy
        {
            get
            {
                if (PrivateConnectionService.IsCurrent && PolicyManager.Policy.OnlyAllowCredentialsInPrivateVault)
                {
                    return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// True when state tracking is unsupported; otherwise only CurrentConnection is asked, not
        /// each selected entry.
        /// </summary>
        public bool IsAllowOffline
        {
            get
            {
                if (!ConnectionStateManager.IsSupported)
                {
                    return true;
                }

                if (CurrentConnections == null)
                {
                    return true;
                }
                
                if (ConnectionStateManager.IsAllowedOffline(CurrentConnection))
                {
                    return true;
                }

                return false;
            }
        }
        
        /// <summary>
        /// An empty selection returns true, since no entry fails the check.
        /// </summary>
        public bool IsAllSessionType
        {
            get
            {
                if (CurrentConnections == null)
                {
                    return false;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (!ConnectionDefinitionManager.IsSessionType(connection))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        
        /// <summary>
        /// Fails when any entry is a group, a document, already a child, or already has children;
        /// an empty selection returns true.
        /// </summary>
        public bool IsChildable
        {
            get
            {
                if (CurrentConnections == null)
                {
                    return false;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (
                        ConnectionDefinitionManager.IsGroupType(connection) ||
                        ConnectionDefinitionManager.IsDocumentType(connection) ||
                        connection.IsChild ||
                        connection.Children.Any())
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        
        public bool IsChildSelected { get; private set; }
        public bool IsContact { get; private set; }
        public bool IsCredentials { get; private set; }
        public bool IsDataEntry { get; private set; }
        public bool IsDocument { get; private set; }
        public bool IsExternalRepository { get; private set; }
        public bool IsGroupSelected { get; private set; }
        public bool IsIntelEnabled { get; private set; }
        public bool IsMacroOrScriptOnly { get; private set; }
        public bool IsMacroScriptTool { get; private set; }
        public bool IsParentSelected { get; private set; }
        public bool IsPlayList { get; private set; }

        /// <summary>
        /// Checks run in order. Tracking unsupported, or CurrentConnection not supporting
        /// check-out, returns true. A selected group whose CurrentConnection is fulfilled also
        /// returns true. Otherwise every entry must be fulfilled, and an empty selection returns
        /// true.
        /// </summary>
        public bool IsRequiredCheckOutFulfilled
        {
            get
            {

                if (!ConnectionStateManager.IsSupported)
                {
                    return true;
                }

                if (CurrentConnections == null)
                {
                    return true;
                }

                if (ConnectionStateManager.IsNotSupportedCheckOut(CurrentConnection))
                {
                    return true;
                }

                if (IsGroupSelected && ConnectionStateManager.IsRequiredCheckOutFulfilled(CurrentConnection))
                {
                    return true;
                }

                foreach (var connection in CurrentConnections)
                {
                    if (!ConnectionStateManager.IsRequiredCheckOutFulfilled(connection))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool IsRootSelected { get; private set; }
        public bool IsSessionScriptTools { get; private set; }
        public bool IsSessionType { get; private set; }
        public bool IsSessionTypeOrDocument { get; private set; }
        public bool IsSingle { get; private set; }
        public bool IsTypeAvailable { get; private set; }
        public bool IsVPNVisible { get; private set; }
        public bool JumpEnabled { get; private set; }

        public bool JumpVisible { get; private set; }
        public bool LogOffEnabled { get; private set; }
        public bool NeedToInstallAddOn { get; private set; }

        public Connection SingleConnection { get; private set; }
        public bool SupportLogOff { get; private set; }
        public bool SupportOpen { get; private set; }
        public bool SupportOpenEmbedded { get; set; }
        public bool SupportOpenExternal { get; set; }
        public bool SupportReconnectEmbedded { get; private set; }
        public bool SupportUserSettings { get; private set; }

        public bool ToolMultiExecuteAreAvailable { get; private set; }
        public bool ToolSingleExecuteAreAvailable { get; private set; }

        /// <summary>
        /// Returns on the first entry with a host; null or empty input gives false.
        /// </summary>
        private static bool HasHost(IEnumerable<Connection> currentConnections)
        {
            if (currentConnections == null)
            {
                return false;
            }

            foreach (var connection in currentConnections)
            {
                if (HostTypeManager.HasHost(connection))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives credential copy rights for one entry: both arguments must be non-null, the
        /// descriptor must support credentials, and data entries whose credentials resolve through
        /// KeePass are excluded.
        /// </summary>
        private bool SupportCredentials(Connection singleConnection, ConnectionTypeDescriptor descriptor)
        {
            if (singleConnection == null || descriptor == null)
            {
                return false;
            }

            if (!descriptor.SupportCredentials)
                return false;

            if ((singleConnection.ConnectionType == ConnectionType.DataEntry) && (singleConnection.Credentials.CredentialType == CredentialResolverConnectionType.KeePass))
                return false;

            return true;
        }
    }
}
