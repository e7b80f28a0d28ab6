/*
 * Dashboard panel that shows one tile per allowed action in a flow box with up to three tiles per
 * row. The constructor maps each action type to a localized title, a large ribbon image and a
 * shared action state from ActionStateManager, then adds the tiles in list order.
 * RefreshActionButtons builds control states for the current Source and pushes them to every tile.
 * Source must therefore be assigned before a refresh gives meaningful states. The allowed list is
 * fixed at construction, so changing the set of actions requires a new panel.
 */
namespace Client.Views.Controls.Dashboard
{
    using System;
    using System.Collections.Generic;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Client.Enums;
    using Gdk;
    using Gtk;
    using Daldevel.Utils;

    public class DashboardActionList : FlowBox
    {
        public DashboardActionList(List<DashboardActionType> allowedActions)
        {
            // Start alignment keeps the tiles at the top instead of stretching them to fill the
            // available height.
            Valign = Align.Start;
            Orientation = Orientation.Horizontal;
            // Example: seven allowed actions fill rows of 3, 3 and 1 tiles.
            MaxChildrenPerLine = 3;

            // The list is stored as given; an empty list produces an empty panel, and a repeated
            // action type produces a repeated tile.
            AllowedActions = allowedActions;

            foreach (var action in AllowedActions)
            {
                // Each tile receives the ActionState object held by ActionStateManager, so the
                // same state instance backs both the tile and any other control that uses it. Some
                // titles are passed through TrimDots before display. Any action type without a
                // mapping throws InvalidOperationException and aborts construction of the whole
                // panel.
                var actionItem = action switch
                {
                    DashboardActionType.COPY_DOMAIN => new DashboardActionItem { Title = UIResources.mnuClipboardDomain, Image = ImageResources.RibbonCopyDomainLarge, ActionState = ActionStateManager.ClipboardDomainState },
                    DashboardActionType.COPY_USERNAME => new DashboardActionItem { Title = UIResources.mnuClipboardUserName, Image = ImageResources.RibbonCopyUserNameLarge, ActionState = ActionStateManager.ClipboardUserNameState },
                    DashboardActionType.COPY_PASSWORD => new DashboardActionItem { Title = UIResources.mnuClipboardPassword, Image = ImageResources.RibbonCopyPasswordLarge, ActionState = ActionStateManager.ClipboardPasswordState },
                    DashboardActionType.COPY_USERNAME_PASSWORD => new DashboardActionItem { Title = UIResources.mnuClipboardUserNameAndPassword, Image = ImageResources.RibbonCopyUserNamePasswordLarge, ActionState = ActionStateManager.ClipboardUserNameAndPasswordState },
                    DashboardActionType.OPEN_SESSION => new DashboardActionItem { Title = UIResources.mnuOpenConnection, Image = ImageResources.RibbonConnectLarge, ActionState = ActionStateManager.OpenSessionState },
                    DashboardActionType.CLOSE_SESSION => new DashboardActionItem { Title = UIResources.mnuClose, Image = ImageResources.RibbonDisconnectLarge, ActionState = ActionStateManager.CloseSessionState },
                    DashboardActionType.EDIT_SESSION => new DashboardActionItem { Title = UIResources.mnuEditConnection, Image = ImageResources.RibbonEditLarge, ActionState = ActionStateManager.EditConnectionState },
                    DashboardActionType.ADD_ENTRY => new DashboardActionItem { Title = UIResources.mnuAddEntry, Image = ImageResources.RibbonAddLarge, ActionState = ActionStateManager.AddEntryState },
                    DashboardActionType.ADD_SESSION => new DashboardActionItem { Title = UIResources.mnuAddConnection, Image = ImageResources.RibbonSessionLarge, ActionState = ActionStateManager.AddConnectionState },
                    DashboardActionType.ADD_FOLDER => new DashboardActionItem { Title = UIResources.mnuAddGroup, Image = ImageResources.RibbonGroupLarge, ActionState = ActionStateManager.AddGroupState },
                    DashboardActionType.ADD_CREDENTIALS => new DashboardActionItem { Title = UIResources.mnuAddCredential, Image = ImageResources.RibbonCredentialsLarge, ActionState = ActionStateManager.AddCredentialState },
                    DashboardActionType.ADD_DATA_ENTRY => new DashboardActionItem { Title = UIResources.mnuAddDataEntry, Image = ImageResources.RibbonDataEntryLarge, ActionState = ActionStateManager.AddDataEntryState },
                    DashboardActionType.ADMIN_SYSTEM_SETTINGS => new DashboardActionItem { Title = UIResources.mnuDatabaseSettings.TrimDots(), Image = ImageResources.RibbonDataSourceSettingsLarge, ActionState = ActionStateManager.DatabaseSettingsState },
                    DashboardActionType.NAVIGATE_URL => new DashboardActionItem { Title = UIResources.mnuDataEntryOpenUrl.TrimDots(), Image = ImageResources.RibbonWebLarge, ActionState = ActionStateManager.DataEntryOpenUrlState },
                    DashboardActionType.UPDATE_DOCUMENT => new DashboardActionItem { Title = UIResources.mnuUpdateDocument.TrimDots(), Image = ImageResources.RibbonUpdateDocumentLarge, ActionState = ActionStateManager.UpdateDocumentState },
                    DashboardActionType.SAVE_DOCUMENT_AS => new DashboardActionItem { Title = UIResources.mnuExportDocument.TrimDots(), Image = ImageResources.RibbonSaveAsLarge, ActionState = ActionStateManager.SaveDocumentAsState },
                    DashboardActionType.VIEW_PASSWORD => new DashboardActionItem { Title = UIResources.mnuDataEntryPasswordView, Image = ImageResources.RibbonViewPasswordLarge, ActionState = ActionStateManager.ViewPasswordState },
                    DashboardActionType.ADMIN_VAULT_SETTINGS => new DashboardActionItem { Title = UIResources.mnuRootSettings.TrimDots(), Image = ImageResources.RibbonAllEntriesLarge, ActionState = ActionStateManager.EditRootState },
                    DashboardActionType.REVOKE_TEMPORARY_ACCESS => new DashboardActionItem { Title = UIResources.mnuRevokeTemporaryAccess.TrimDots(), Image = ImageResources.RibbonStopLarge, ActionState = ActionStateManager.RevokeTemporaryAccess },
                    DashboardActionType.VIEW => new DashboardActionItem { Title = UIResources.mnuView, Image = ImageResources.RibbonViewLarge, ActionState = ActionStateManager.ViewState },
                    DashboardActionType.CHECK_IN => new DashboardActionItem { Title = UIResources.mnuCheckIn, Image = ImageResources.RibbonCheckInLarge, ActionState = ActionStateManager.CheckInState },
                    DashboardActionType.CHECK_OUT => new DashboardActionItem { Title = UIResources.mnuCheckOut, Image = ImageResources.RibbonCheckOutLarge, ActionState = ActionStateManager.CheckOutState },
                    _ => throw new InvalidOperationException()
                };
                // The tile is already a FlowBoxChild, so GTK adds it directly instead of wrapping
                // it in a new child.
                Add(actionItem);
            }
        }

        /// <summary>
        /// This is read on every refresh, so changing it has no visible effect until
        /// RefreshActionButtons is called again.
        /// </summary>
        public IConnectionSource Source { get; set; }

        /// <summary>
        /// The list is only read by the constructor; it is kept but never changed afterwards.
        /// </summary>
        private List<DashboardActionType> AllowedActions { get; }

        public void RefreshActionButtons()
        {
            // The states are computed once per refresh and shared by all tiles, instead of being
            // recomputed for each button.
            var states = new ConnectionControlStates(Source);
            // The `as` cast skips any child that is not a DashboardActionItem, so other widgets
            // added to the box are ignored here.
            Children.ForEach(widget => (widget as DashboardActionItem)?.ActionButton.SetControlState(Source, states));
        }
    }
}
