/*
 * Builds the application's main ribbon-style menu from a builder layout and keeps its buttons in
 * step with the current selection. The constructor takes the native "MainWidget" from the builder
 * as this notebook and binds the builder-backed fields and layout handlers. It translates the
 * notebook and its submenu popovers, then wraps nearly every menu button in an ActionButton paired
 * with a rule set from ActionStateManager, and finally adjusts label texts across the widget tree.
 * SetControlStates must be called after construction and again whenever the selection or login
 * state changes. It re-evaluates every wrapped button against the main form's tree source and
 * updates the backup account label. The navigation toggle shares its state with
 * OptionManager.Options.ShowSessionSectionPane, which the handler flips and saves.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gtk;

namespace Client.Menus
{
    /// <summary>
    /// A GTK Notebook whose native handle comes from the builder layout rather than being created
    /// here, so its pages and children are whatever the layout defines.
    /// </summary>
    public class MainMenu : Notebook
    {
        /// <summary>
        /// Holds every button wrapped in the constructor, in the order they were added. The list is
        /// filled only during construction and is walked in full on each refresh, so a button that
        /// is never added here never changes its visible or enabled state.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();
        /// <summary>
        /// Fields marked Builder.Object are assigned by builder.Autoconnect, which matches each
        /// field name to an object id in the layout. They stay null until that call, even though
        /// they are readonly.
        /// </summary>
        [Builder.Object] private readonly Popover accountSettingsSubmenu;
        [Builder.Object] private readonly PopoverMenu importSubmenu;
        [Builder.Object] private readonly PopoverMenu exportSubmenu;
        [Builder.Object] private readonly Popover templatesSubmenu;
        [Builder.Object] private readonly Popover statusSubmenu;
        [Builder.Object] private readonly Popover playListSubmenu;
        [Builder.Object] private readonly Popover batchEditSubmenu;
        [Builder.Object] private readonly Popover openSessionSubmenu;
        [Builder.Object] private readonly Popover newEntrySubmenu;
        [Builder.Object] private readonly Popover backupSubmenu;
        [Builder.Object] private readonly ToggleButton butToggleNavigation;
        [Builder.Object] private readonly Label lblBackupAccount;

        /// <summary>
        /// The public constructor only creates the builder. The private overload exists because the
        /// base Notebook constructor needs an object from that builder before any constructor body
        /// can run.
        /// </summary>
        public MainMenu() : this(BuilderHelper.CreateBuilder())
        {
        }

        /// <summary>
        /// GetRawOwnedObject hands the native "MainWidget" to the base constructor, so this
        /// instance becomes that widget instead of a new empty notebook.
        /// </summary>
        private MainMenu(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must run first. It fills the Builder.Object fields used below and
            // connects the layout's signal handlers, including OnToggleDashboard, OnSaveAsTemplate
            // and OnToggleThumbnails, which nothing in this class calls directly.
            builder.Autoconnect(this);

            // The notebook and each submenu popover are passed to Translate one at a time. Several
            // popover fields are used nowhere else in this class.
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(accountSettingsSubmenu);
            BuilderHelper.Translate(importSubmenu);
            BuilderHelper.Translate(exportSubmenu);
            BuilderHelper.Translate(templatesSubmenu);
            BuilderHelper.Translate(statusSubmenu);
            BuilderHelper.Translate(playListSubmenu);
            BuilderHelper.Translate(batchEditSubmenu);
            BuilderHelper.Translate(openSessionSubmenu);
            BuilderHelper.Translate(newEntrySubmenu);
            BuilderHelper.Translate(backupSubmenu);

            // Each entry looks a button up by its layout id and casts it to Button, which throws
            // if the object with that id is of another type. It then attaches the ActionState
            // whose Visible and Enabled rules decide the button's state on each refresh.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuGoOffline"), true)
            {
                ActionState = ActionStateManager.GoOfflineState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuGoOnline"), true)
            {
                ActionState = ActionStateManager.GoOnlineState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAbout"), true)
            {
                ActionState = ActionStateManager.AboutState
            });

            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddConnection"), true)
            {
                ActionState = ActionStateManager.AddConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddCredential"), true)
            {
                ActionState = ActionStateManager.AddCredentialState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddEntry"), true)
            {
                ActionState = ActionStateManager.AddEntryState
            });
            // This button shares AddEntryState with mnuAddEntry, so both follow the same rules.
            // Unlike most entries it passes false as the second constructor argument.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddEntry2"), false)
            {
                ActionState = ActionStateManager.AddEntryState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddDataEntry"), true)
            {
                ActionState = ActionStateManager.AddDataEntryState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddDocument"), true)
            {
                ActionState = ActionStateManager.AddDocumentEntryState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAllConnection"), true)
            {
                ActionState = ActionStateManager.AllConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuDatabaseSettings"), true)
            {
                ActionState = ActionStateManager.DatabaseSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuDatabasePermissions"), true)
            {
                ActionState = ActionStateManager.DatabasePermissionsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuSecurityGroups"), true)
            {
                ActionState = ActionStateManager.SecurityGroupsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAddGroup"), true)
            {
                ActionState = ActionStateManager.AddGroupState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuCheckVersion"), true)
            {
                ActionState = ActionStateManager.CheckVersionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenConnection"), true)
            {
                ActionState = ActionStateManager.OpenSessionState
            });

            // This button shares OpenSessionState with mnuOpenConnection and, like mnuAddEntry2,
            // passes false as the second argument.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenConnection2"), false)
            {
                ActionState = ActionStateManager.OpenSessionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenedConnection"), true)
            {
                ActionState = ActionStateManager.OpenedConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuFavoriteConnection"), true)
            {
                ActionState = ActionStateManager.FavoriteConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenEmbeddedConnection"), true)
            {
                ActionState = ActionStateManager.OpenEmbeddedState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenFullScreenConnection"), true)
            {
                ActionState = ActionStateManager.OpenFullscreenState
            });
            // This button's state is named without the State suffix used by the others. It is
            // still an ActionStateManager member and is used the same way.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenFromCredentialEntry"), true)
            {
                ActionState = ActionStateManager.OpenFromCredentialEntry
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenFromTemplate"), true)
            {
                ActionState = ActionStateManager.OpenFromTemplateState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuPersonalConnection"), true)
            {
                ActionState = ActionStateManager.PersonalConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuQuickConnect"), true)
            {
                ActionState = ActionStateManager.ShowQuickConnectState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuPasswordGenerator"), true)
            {
                ActionState = ActionStateManager.PasswordGeneratorState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuRegisterVersion"), true)
            {
                ActionState = ActionStateManager.RegisterVersionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuRenameConnection"), true)
            {
                ActionState = ActionStateManager.RenameConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuDeleteConnection"), true)
            {
                ActionState = ActionStateManager.DeleteConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuEditConnection"), true)
            {
                ActionState = ActionStateManager.EditConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuForum"), true)
            {
                ActionState = ActionStateManager.ForumState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuHelpOnline"), true)
            {
                ActionState = ActionStateManager.HelpOnlineState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuHomePage"), true)
            {
                ActionState = ActionStateManager.HomePageState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuClipboardUrl"), true)
            {
                ActionState = ActionStateManager.ClipboardUrlState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuClipboardUserNameAndPassword"),
                true)
            {
                ActionState = ActionStateManager.ClipboardUserNameAndPasswordState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuClipboardUserName"), true)
            {
                ActionState = ActionStateManager.ClipboardUserNameState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuClipboardPassword"), true)
            {
                ActionState = ActionStateManager.ClipboardPasswordState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuClipboardHost"), true)
            {
                ActionState = ActionStateManager.ClipboardHostState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuClipboardDomain"), true)
            {
                ActionState = ActionStateManager.ClipboardDomainState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuFlagFavorite"), true)
            {
                ActionState = ActionStateManager.AddToLocalFavoritesState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuUnflagFavorite"), true)
            {
                ActionState = ActionStateManager.RemoveFromLocalFavoritesState
            });

            // These buttons cover the backup actions. Their visibility is decided by their own
            // states, separately from the lblBackupAccount text that SetControlStates sets.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackup"), true)
            {
                ActionState = ActionStateManager.BackupState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackupLogin"), true)
            {
                ActionState = ActionStateManager.BackupLoginState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackupLogout"), true)
            {
                ActionState = ActionStateManager.BackupLogoutState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackupViewSubscription"), true)
            {
                ActionState = ActionStateManager.BackupViewSubscriptionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackupExecute"), true)
            {
                ActionState = ActionStateManager.BackupExecuteState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackupViewHistory"), true)
            {
                ActionState = ActionStateManager.BackupViewHistoryState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBackupRestore"), true)
            {
                ActionState = ActionStateManager.BackupRestoreState
            });

            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuImport"), true)
            {
                ActionState = ActionStateManager.ImportState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuImportConnection"), true)
            {
                ActionState = ActionStateManager.ImportConnectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuImportRDP"), true)
            {
                ActionState = ActionStateManager.ImportRDPState
            });

            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExport"), true)
            {
                ActionState = ActionStateManager.ExportState
            });
            // mnuExportSelection and mnuExportSelection2 share ExportSelectionState, and below
            // mnuExportRDP and mnuExportAsRDP share ExportRDPState. Each pair therefore always
            // shows the same visibility and enabled state.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportSelection"), true)
            {
                ActionState = ActionStateManager.ExportSelectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportSelection2"), true)
            {
                ActionState = ActionStateManager.ExportSelectionState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportRDP"), true)
            {
                ActionState = ActionStateManager.ExportRDPState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportAsRDP"), true)
            {
                ActionState = ActionStateManager.ExportRDPState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportSelectionXml"), true)
            {
                ActionState = ActionStateManager.ExportSelectionXmlState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportAll"), true)
            {
                ActionState = ActionStateManager.ExportAllConnectionsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExportAllXml"), true)
            {
                ActionState = ActionStateManager.ExportAllConnectionsXmlState
            });

            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuRefresh"), true)
            {
                ActionState = ActionStateManager.RefreshState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuDataSources"), true)
            {
                ActionState = ActionStateManager.DataSourcesState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOptions"), true)
            {
                ActionState = ActionStateManager.OptionsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuMyAccountInfo"), true)
            {
                ActionState = ActionStateManager.MyAccountInfoState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuMyPersonalCredentials"), true)
            {
                ActionState = ActionStateManager.MyPersonalCredentialsState
            });
            // Account settings buttons, one per password or vault integration. Each is bound to
            // its own state, so they can appear or disappear independently.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuAzureKeyVaultMyAccountSettings"),
                true)
            {
                ActionState = ActionStateManager.AzureKeyVaultMyAccountSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuBitwardenMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.BitwardenMyAccountSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuCyberArkMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.CyberArkMyAccountSettingsState
            });
            actionButtons.Add(
                new ActionButton((Button) builder.GetObject("mnuCyberArkAimMyAccountSettings"), true)
                {
                    ActionState = ActionStateManager.CyberArkAimMyAccountSettingsState
                });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuDashlaneMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.DashlaneMyAccountSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuDPSMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.DPSMyAccountSettingsState
            });
            actionButtons.Add(
                new ActionButton((Button) builder.GetObject("mnuGoogleDriveMyAccountSettings"), true)
                {
                    ActionState = ActionStateManager.GoogleDriveMyAccountSettingsState
                });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuKasperskyMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.KasperskyMyAccountSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuKeeperMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.KeeperMyAccountSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOnePasswordMyAccountSettings"),
                true)
            {
                ActionState = ActionStateManager.OnePasswordMyAccountSettingsState
            });
            actionButtons.Add(
                new ActionButton((Button) builder.GetObject("mnuPasswordstateMyAccountSettings"), true)
                {
                    ActionState = ActionStateManager.PasswordStateMyAccountSettingsState
                });
            actionButtons.Add(
                new ActionButton((Button) builder.GetObject("mnuPleasantPasswordServerMyAccountSettings"), true)
                {
                    ActionState = ActionStateManager.PleasantPasswordMyAccountSettingsState
                });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuPMProUserSettingsManager"), true)
            {
                ActionState = ActionStateManager.PMProMyAccountSettingsState
            });
            actionButtons.Add(
                new ActionButton((Button) builder.GetObject("mnuSecretServerMyAccountSettings"), true)
                {
                    ActionState = ActionStateManager.SecretServerMyAccountSettingsState
                });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuTeamPassMyAccountSettings"), true)
            {
                ActionState = ActionStateManager.TeamPassMyAccountSettingsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuChangeMasterKey"), true)
            {
                ActionState = ActionStateManager.ChangeMasterKeyState
            });
            actionButtons.Add(
                new ActionButton((Button) builder.GetObject("mnuDaldevelPasswordHub"), true)
                {
                    ActionState = ActionStateManager.DaldevelPasswordHubState
                });

            // Application-wide commands follow: exit, log, layout reset, tree expand and collapse,
            // locking and viewing. They are refreshed together with the entry-specific buttons.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExit"), true)
            {
                ActionState = ActionStateManager.ExitState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuViewLog"), true)
            {
                ActionState = ActionStateManager.ViewLogState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuOpenExternalConnection"), true)
            {
                ActionState = ActionStateManager.OpenExternalState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuResetLayout"), true)
            {
                ActionState = ActionStateManager.ResetLayoutState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuExpandAll"), true)
            {
                ActionState = ActionStateManager.ExpandAllState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuCollapseAll"), true)
            {
                ActionState = ActionStateManager.CollapseAllState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuLockApplication"), true)
            {
                ActionState = ActionStateManager.LockApplicationState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuView"), true)
            {
                ActionState = ActionStateManager.ViewState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuViewPassword"), true)
            {
                ActionState = ActionStateManager.ViewPasswordState
            });

            // The remaining fixed buttons end with check-in and check-out. Those two states are
            // reused just below by the composite Status button.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuRootSettings"), true)
            {
                ActionState = ActionStateManager.EditRootState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuReports"), true)
            {
                ActionState = ActionStateManager.ReportsState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuEmailSupport"), true)
            {
                ActionState = ActionStateManager.EmailSupportState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuCheckIn"), true)
            {
                ActionState = ActionStateManager.CheckInState
            });
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuCheckOut"), true)
            {
                ActionState = ActionStateManager.CheckOutState
            });

            // The Status button is shown and enabled when one of its four items is.
            var statusStates = new[] { ActionStateManager.CheckInState, ActionStateManager.CheckOutState, ActionStateManager.GoOfflineState, ActionStateManager.GoOnlineState };
            // The Status button gets a state built here instead of one from ActionStateManager.
            // Its lambdas read statusStates on every refresh. Enabled needs a single item that is
            // both visible and enabled. For example, if CheckIn is visible but disabled and
            // GoOffline is enabled but hidden, Visible is true while Enabled is false.
            actionButtons.Add(new ActionButton((Button) builder.GetObject("mnuStatus"), false)
            {
                ActionState = new ActionState
                {
                    Visible = (source, states) => Array.Exists(statusStates, state => state.Visible(source, states)),
                    Enabled = (source, states) => Array.Exists(statusStates, state => state.Visible(source, states) && state.Enabled(source, states))
                }
            });

            // Active is set before the Toggled handler is attached, so restoring the saved value
            // does not run OnToggleNavigation. Otherwise that handler would flip and save the
            // option a second time.
            butToggleNavigation.Active = OptionManager.Options.ShowSessionSectionPane;
            butToggleNavigation.Toggled += OnToggleNavigation;

            // Runs last, once the widget tree is complete and translated, so the trimmed and
            // arrowed texts are built from the translated labels.
            PrepareWidgetLabels(this);
        }

        /// <summary>
        /// Call this after construction and whenever the selection or login changes. It refreshes
        /// every action button first, then the backup account label.
        /// </summary>
        public void SetControlStates()
        {
            RefreshActionButtons();

            // The label is changed only when logged in and account info is returned. A null result
            // or a UserCancelConnectionException leaves both its visibility and its text as they
            // were from the last call.
            if (RDMOManager.IsLogged)
                try
                {
                    var accountInfo = RDMOManager.GetAccountInfo();
                    if (accountInfo != null)
                    {
                        lblBackupAccount.Visible = true;
                        lblBackupAccount.Text = accountInfo.Email + "\n" + accountInfo.FirstName + " " +
                                                accountInfo.LastName;
                    }
                }
                catch (UserCancelConnectionException)
                {
                }
            else
            {
                // When logged out, the label is hidden and emptied, so stale account details do
                // not reappear when it is shown again.
                lblBackupAccount.Visible = false;
                lblBackupAccount.Text = string.Empty;
            }
        }

        /// <summary>
        /// This handler is connected by the layout. The sender is cast to ToggleButton, so it
        /// throws if the layout wires it to another widget type.
        /// </summary>
        private void OnToggleDashboard(object sender, EventArgs args)
        {
            if (((ToggleButton) sender).Active)
            {
                EmbeddedViewManager.OpenDashboard();
                // The dashboard is refreshed with the current tree source right after opening, so
                // it reflects the current selection. Closing does no refresh.
                EmbeddedViewManager.RefreshDashboard(UIManager.FrmMain.TreeSource);
            }
            else
            {
                EmbeddedViewManager.CloseDashboard();
            }
        }

        /// <summary>
        /// This handler flips the stored option instead of copying the button's Active value. The
        /// two stay matched only because the constructor set Active from that option before
        /// subscribing.
        /// </summary>
        private void OnToggleNavigation(object sender, EventArgs args)
        {
            // XOR with true inverts the flag, for example true becomes false. The option is then
            // saved and the main form's navigation pane is toggled to match.
            OptionManager.Options.ShowSessionSectionPane ^= true;
            OptionManager.SaveOptions(false);
            UIManager.FrmMain.ToggleNavigation();
        }

        /// <summary>
        /// The layout connects this handler: the selected entry is kept as a local template.
        /// </summary>
        private void OnSaveAsTemplate(object sender, EventArgs args)
        {
            // The main form's current tree source is passed, so the template reflects whatever is
            // selected at click time.
            ActionManager.SaveAsTemplate(UIManager.FrmMain.TreeSource);
        }

        /// <summary>
        /// This handler is connected by the layout. It opens the thumbnail overview when the toggle
        /// becomes active and closes it otherwise.
        /// </summary>
        private void OnToggleThumbnails(object sender, EventArgs args)
        {
            if (((ToggleButton) sender).Active)
                EmbeddedViewManager.OpenThumbnailOverview();
            else
                EmbeddedViewManager.CloseThumbnailOverview();
        }

        /// <summary>
        /// One ConnectionControlStates is built from the tree source per refresh and shared by
        /// every button. All buttons are judged against the same snapshot rather than recomputing
        /// it for each one.
        /// </summary>
        private void RefreshActionButtons()
        {
            var control = UIManager.FrmMain.TreeSource;
            var states = new ConnectionControlStates(control);

            // Each button receives the tree source together with the shared states object. Its own
            // ActionState decides what it does with them, so with an empty list this does nothing.
            actionButtons.ForEach(button => { button.SetControlState(UIManager.FrmMain.TreeSource, states); });
        }

        /// <summary>
        /// Recursively walks the widget tree through Container.Children. Nested containers are
        /// processed before a MenuButton's arrow is added, so the trimming sees the label text
        /// without the arrow.
        /// </summary>
        private void PrepareWidgetLabels(Container widget)
        {
            foreach (var child in widget.Children)
                if (child is Container subwidget)
                {
                    PrepareWidgetLabels(subwidget);
                    // A MenuButton is itself a Container, so its labels have already been trimmed
                    // by the recursive call above before the arrow suffix is appended.
                    if (child is MenuButton menuButton) AddArrowToWidgetLabels(menuButton);
                }
                else if (child is Label label)
                {
                    // Only labels reached as children of containers are changed. TrimDots is
                    // applied to each text once, during construction.
                    label.Text = label.Text.TrimDots();
                }
        }

        /// <summary>
        /// Appends the arrow to every label anywhere under the given container, not only to direct
        /// children. A label inside a MenuButton nested in another MenuButton gets the suffix once
        /// for each enclosing MenuButton.
        /// </summary>
        private void AddArrowToWidgetLabels(Container widget)
        {
            foreach (var child in widget.Children)
                if (child is Container subwidget)
                {
                    AddArrowToWidgetLabels(subwidget);
                }
                else if (child is Label label)
                {
                    // The suffix is added with a leading space, for example "Import" becomes
                    // "Import ▼". Running this again on the same widget would add a second arrow.
                    label.Text += " ▼";
                }
        }
    }
}
