/*
 * Runs the client's main GTK window. It builds itself from a Builder definition, registers itself
 * and its tab notebook with static managers, and defers startup work to a one-shot main-loop
 * timeout. The navigation radio buttons set UIManager.ViewMode. RefreshViewBase switches on that
 * mode to create the matching view lazily inside navigationStack and load it. TreeSource picks the
 * tree for the current mode, and most selection and current-connection members forward to it.
 * Search text is stored in Filter and applied by ApplyFilter, after a 500 ms debounce or on Enter
 * depending on an option. Lock and Unlock swap mainStack children, and control-state updates can
 * be suspended by a nesting counter.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Menus;
using Client.Objects;
using Client.Properties;
using Client.Views;
using Client.Views.Controls;
using Client.Views.Navigation;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services.Managers;
using Gdk;
using GLib;
using Gtk;
using Timer = System.Timers.Timer;
using Task = System.Threading.Tasks.Task;

namespace Client.Windows
{
    public class MainWindow : BaseWindow, ILinuxMainForm
    {
        /// <summary>
        /// These readonly fields are filled by builder.Autoconnect in the constructor from objects
        /// with matching IDs in the builder definition, so none of them may be used before that
        /// call.
        /// </summary>
        [Builder.Object] private readonly Button butLockApplication;
        [Builder.Object] private readonly RadioButton butNavFavorites;
        [Builder.Object] private readonly RadioButton butNavMRU;
        [Builder.Object] private readonly RadioButton butNavMyVault;
        [Builder.Object] private readonly RadioButton butNavOpenedSessions;
        [Builder.Object] private readonly RadioButton butNavVault;
        [Builder.Object] private readonly ToggleButton butToggleMenu;
        [Builder.Object] private readonly Button butQuickConnect;
        [Builder.Object] private readonly Notebook tabContainer;
        [Builder.Object] private readonly Box headerBox;
        [Builder.Object] private readonly Stack mainStack;
        [Builder.Object] private readonly Box navigationPanel;
        [Builder.Object] private readonly Stack navigationStack;
        [Builder.Object] private readonly Entry txtSearchEntry;
        [Builder.Object] private readonly Paned splitView;
        [Builder.Object] private readonly Button butSearchMenu;

        /// <summary>
        /// Debounce timer for typing in the search box; it is stopped and restarted on each change
        /// and applies the filter once when it elapses.
        /// </summary>
        private readonly Timer searchTimer;
        /// <summary>
        /// Filled in AfterWindowShown; RefreshActionButtons recomputes each button's state from the
        /// current tree selection.
        /// </summary>
        private readonly List<ActionButton> actionButtons = new List<ActionButton>();
        private readonly MainMenu mainMenu = new MainMenu();
        private NavigationConnectionTreeView connectionTreeView;
        /// <summary>
        /// Nesting depth of DisableSetControlStates calls; SetControlStates does nothing while it
        /// is above zero.
        /// </summary>
        private int disableSetControlStatesCount;
        /// <summary>
        /// False until the first full connection load in RefreshAllConnectionView;
        /// ResetFirstLoadedConnections clears it to force another full load.
        /// </summary>
        private bool firstloadedConnections;
        private NavigationOpenedSessionsView openedSessionsView;
        private NavigationPersonalConnectionTreeView personalConnectionTreeView;
        /// <summary>
        /// Like the other navigation views, created on first use and then kept in navigationStack
        /// under its type name.
        /// </summary>
        private NavigationFavoritesConnectionTreeView navigationFavoritesView = null;

        /// <summary>
        /// Drop target accepting uri-list data only from other applications, with info value 2;
        /// registered on the window in AfterWindowShown.
        /// </summary>
        private readonly TargetEntry[] targetsOtherApp = new TargetEntry[]
        {
            new TargetEntry("text/uri-list", TargetFlags.OtherApp, 2),
        };

        /// <summary>
        /// Created on the first Lock and added to mainStack as "LockScreen"; later locks reuse it.
        /// </summary>
        private LockedScreenView lockedScreenView;

        public MainWindow()
            : this(BuilderHelper.CreateBuilder())
        {

        }

        #region Constructor

        /// <summary>
        /// Takes the window widget from the builder and binds fields and signal handlers to this
        /// instance before anything touches those fields.
        /// </summary>
        private MainWindow(Builder builder) : base(builder.GetRawOwnedObject("MainWindow"))
        {
            
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            headerBox.PackStart(mainMenu, false, true, 0);

            // The notebook is handed to the static manager before the dashboard is opened, and the
            // right-click handler reads it back from there.
            EmbeddedViewManager.TabContainer = this.tabContainer;
            EmbeddedViewManager.OpenDashboard();

            UIManager.FrmMain = this;

            // A System.Timers.Timer raises Elapsed on a thread-pool thread, not the GTK thread,
            // which is why SearchTimer_Tick marshals ApplyFilter through ThreadManager.
            searchTimer = new Timer(500);
            searchTimer.Elapsed += SearchTimer_Tick;

            SplashScreenManager.ShowSplashScreen(this);

            // GLib runs AfterWindowShown on the main loop about 100 ms later, after the
            // constructor has returned and the splash screen is up.
            Timeout.Add(100, AfterWindowShown);
        }

        /// <summary>
        /// Deferred startup: registration and update checks, action buttons, the initial view mode
        /// and layout, the lock state, the browser linker and drag-and-drop. Returning false
        /// removes the GLib timeout so this runs once.
        /// </summary>
        private bool AfterWindowShown()
        {
            MainFormManager.CheckRegistration();

            // An update check runs only when check-at-startup is on and auto-update is not
            // disabled.
            if (OptionManager.Options.CheckForUpdateAtStartup)
            {
                if (!OptionManager.Options.DisableAutoUpdate)
                    UpdateService.CheckForUpdateAsync(true, true);
            }

            UIService.MainFormReady = true;

            actionButtons.Add(new ActionButton(butLockApplication, true) { ActionState = ActionStateManager.LockApplicationState });
            actionButtons.Add(new ActionButton(butQuickConnect, true) { ActionState = ActionStateManager.ShowQuickConnectState });

            // The view mode is set to All before RestoreLayout, so the vault tree is the starting
            // navigation view.
            UIManager.ViewMode = ViewMode.All;
            RestoreLayout();

            // A session that is already locked at startup shows the lock screen at once.
            if (LockService.IsLocked)
                Lock();

            HttpBrowserLinkerManager.Start();

            // Files dropped from other applications are passed to the import manager; DestSet with
            // DestDefaults.All lets GTK handle highlight, motion and drop for the uri-list target.
            DragDataReceived += ImportExportManager.ImportDropppedFiles;
            Gtk.Drag.DestSet(this, DestDefaults.All, targetsOtherApp, DragAction.Default | DragAction.Copy | DragAction.Move | DragAction.Link | DragAction.Private | DragAction.Ask);

            UIManager.Ready = true;
            return false;
        }
        #endregion
        #region private
        /// <summary>
        /// Toggled fires for the button being deactivated as well as the one being activated; only
        /// activation of a mode that is not already current changes the view mode.
        /// </summary>
        private void OnNavFavorites(object sender, EventArgs args)
        {
            var btn = sender as RadioButton;
            if (btn == null)
                return;

            if (!btn.Active)
                return;
            else if (UIManager.ViewMode == ViewMode.Favorite)
                return;

            UIManager.ViewMode = ViewMode.Favorite;
        }

        /// <summary>
        /// Creates the favorites view once and shows it instantly; the stack child name is the
        /// view's type name, so each view type has exactly one page.
        /// </summary>
        private void OnNavFavoritesConnection()
        {
         
            if (navigationFavoritesView == null)
            {
                navigationFavoritesView = new NavigationFavoritesConnectionTreeView();
                navigationStack.AddNamed(navigationFavoritesView, navigationFavoritesView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(navigationFavoritesView.GetType().ToString(), StackTransitionType.None);
        }

        #endregion
        /// <summary>
        /// Leaving the search menu button insensitive in the opened-sessions mode; the vault
        /// handlers turn it back on.
        /// </summary>
        private void OnNavOpenedSessions(object sender, EventArgs args)
        {
            var btn = sender as RadioButton;
            if (btn == null)
                return;

            if (!btn.Active)
                return;
            else if (UIManager.ViewMode == ViewMode.OpenedSessions)
                return;

            butSearchMenu.Sensitive = false;
            UIManager.ViewMode = ViewMode.OpenedSessions;
        }
        #region private
        private void OnNavOpenedSessions()
        {
            if (openedSessionsView == null)
            {
                openedSessionsView = new NavigationOpenedSessionsView();
                navigationStack.AddNamed(openedSessionsView, openedSessionsView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(openedSessionsView.GetType().ToString(), StackTransitionType.None);
        }
        #endregion
        /// <summary>
        /// Clears the search text and re-enables the search menu before switching to the personal
        /// vault mode.
        /// </summary>
        private void OnNavPersonalVault(object sender, EventArgs args)
        {
            var btn = sender as RadioButton;
            if (btn == null)
                return;

            if (!btn.Active)
                return;
            else if (UIManager.ViewMode == ViewMode.PersonalVault)
                return;

            txtSearchEntry.Text = string.Empty;
            butSearchMenu.Sensitive = true;
            UIManager.ViewMode = ViewMode.PersonalVault;

        }
        #region private
        private void OnNavPersonalVault()
        {
            if (personalConnectionTreeView == null)
            {
                personalConnectionTreeView = new NavigationPersonalConnectionTreeView();
                navigationStack.AddNamed(personalConnectionTreeView, personalConnectionTreeView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(personalConnectionTreeView.GetType().ToString(), StackTransitionType.None);
        }
        #endregion
        /// <summary>
        /// Same guard as the other navigation handlers; unlike them, this one also shows the vault
        /// view directly after setting the mode.
        /// </summary>
        private void OnNavVault(object sender, EventArgs args)
        {
            var btn = sender as RadioButton;
            if (btn == null)
                return;

            if (!btn.Active)
                return;
            else if (UIManager.ViewMode == ViewMode.All)
                return;

            txtSearchEntry.Text = string.Empty;
            butSearchMenu.Sensitive = true;
            UIManager.ViewMode = ViewMode.All;
            OnNavVault();
        }
        #region private
        private void OnNavVault()
        {
            if (connectionTreeView == null)
            {
                connectionTreeView = new NavigationConnectionTreeView();
                navigationStack.AddNamed(connectionTreeView, connectionTreeView.GetType().ToString());
            }
            navigationStack.SetVisibleChildFull(connectionTreeView.GetType().ToString(), StackTransitionType.None);
        }
        #endregion
        /// <summary>
        /// Stores the typed text as Filter. Unless filtering is limited to Enter, each change
        /// restarts the timer, so the filter runs 500 ms after the last keystroke: keys at 0, 200
        /// and 400 ms apply it once at about 900 ms.
        /// </summary>
        private void OnSearchChanged(object sender, EventArgs args)
        {
            var txt = sender as SearchEntry;
            if (txt == null)
                return;

            Filter = txt.Text;

            if (!OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption)
            {
                searchTimer.Stop();
                searchTimer.Start();
            }
        }

        /// <summary>
        /// Only a release of mouse button 3 (right click) on the tab area opens the embedded-view
        /// menu.
        /// </summary>
        private void OnTabClicked(object sender, ButtonReleaseEventArgs args)
        {
            if (args.Event.Button != 3)
                return;

            EmbeddedViewManager.OpenEmbeddedMenu(EmbeddedViewManager.TabContainer);
        }

        /// <summary>
        /// Handles the notebook's create-window signal when a tab is dragged out: it sizes an
        /// undocked window to the page's current allocation, places it at the drop point, and
        /// returns a fresh notebook through RetVal so GTK moves the page into it.
        /// </summary>
        private void OnTabNeedsWindow(object sender, CreateWindowArgs args)
        {
            var container = EmbeddedViewManager.GetUndockedWindow();

            container.SetDefaultSize(args.Page.AllocatedWidth, args.Page.AllocatedHeight);
            var notebook = EmbeddedViewManager.InsertNewNotebookInWindow(container);

            container.Move(args.X, args.Y);
            container.ShowAll();

            args.RetVal = notebook;
        }
        #region private
        /// <summary>
        /// Builds one ConnectionControlStates from the current tree and applies it to every action
        /// button.
        /// </summary>
        private void RefreshActionButtons()
        {
            ConnectionControlStates states = new ConnectionControlStates(TreeSource);

            actionButtons.ForEach(button => button.SetControlState(TreeSource, states));
        }
        #endregion
        /// <summary>
        /// With null, only redraws the opened sessions. Otherwise it reloads connections first and
        /// redraws with AutoRefresh off, then sets AutoRefresh to the given value.
        /// </summary>
        private void RefreshOpenedConnectionView(bool? autoRefresh)
        {
            if(autoRefresh == null)
            {
                openedSessionsView.RefreshOpenedSessions();
            }
            else
            {
                ConnectionManager.RefreshConnections();
                openedSessionsView.AutoRefresh = false;
                openedSessionsView.RefreshOpenedSessions();
                openedSessionsView.AutoRefresh = (bool)autoRefresh;
            }
        }
        #region private
        /// <summary>
        /// Shared body of RefreshView and RefreshViewChangeRepository. Exceptions are written to
        /// the console, and SetControlStates runs in the finally block whether or not loading
        /// failed.
        /// </summary>
        private void RefreshViewBase(bool checkOnline)
        {   try
            {
                switch (UIManager.ViewMode)
                {
                    case ViewMode.All:
                        // Setting Active fires the radio handler, but the mode already equals this
                        // case, so the handler returns without changing anything.
                        butNavVault.Active = true;
                        OnNavVault();
                        RefreshAllConnectionView(saveState: true, checkOnline: checkOnline);
                        break;
                    case ViewMode.PersonalVault:
                        butNavMyVault.Active = true;
                        OnNavPersonalVault();
                        personalConnectionTreeView.LoadPersonalConnections();
                        break;
                    case ViewMode.OpenedSessions:
                        butNavOpenedSessions.Active = true;
                        OnNavOpenedSessions();
                        openedSessionsView.RefreshOpenedSessions();
                        break;
                    case ViewMode.Favorite:
                        butNavFavorites.Active = true;
                        OnNavFavoritesConnection();
                        navigationFavoritesView.LoadFavoriteConnections();
                        break;
                    default:
                        break;
                }

                // The current Filter is reapplied after the view reloads, so a refresh keeps the
                // user's search.
                ApplyFilter();

            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                SetControlStates();
            }
        }
        #endregion
        /// <summary>
        /// When auto-focus is on, a tab switch selects that tab's connection in the tree, unless
        /// the connection already has focus or is already the tree's current connection.
        /// </summary>
        private void OnTabChanged(object sender, SwitchPageArgs args)
        {
            if (!OptionManager.Options.AutoFocusItemOnTabSelect)
                return;

            if (EmbeddedViewManager.IsConnectionFocused(CurrentConnection))
                return;

            if (!(tabContainer.CurrentPageWidget is IFormConnectionContainer container))
                return;

            // Reads the vault tree's current connection whatever the view mode is.
            var connectionId = connectionTreeView.ConnectionTree.CurrentConnection?.ID;
            var embeddedViewConnectionID = container.EmbeddedView?.Connection?.ID;

            if (connectionId == embeddedViewConnectionID)
                return;

            SelectConnection(container.EmbeddedView.Connection, false);
        }

        /// <summary>
        /// Flips and saves the top-pane option, then mirrors it on the menu's visibility.
        /// </summary>
        private void OnToggleTopPane(object sender, EventArgs args)
        {
            OptionManager.Options.ShowTopSectionPane = !OptionManager.Options.ShowTopSectionPane;
            OptionManager.SaveOptions(false);
            this.mainMenu.Visible = !this.mainMenu.Visible;
        }

        #region private
        /// <summary>
        /// Applies saved pane visibility, then the saved divider and window size. The startup state
        /// decides between maximize, which skips the resize, and resize followed by an optional
        /// iconify.
        /// </summary>
        private void RestoreLayout()
        {
            if (!OptionManager.Options.ShowSessionSectionPane)
                ToggleNavigation();

            if (!OptionManager.Options.ShowTopSectionPane)
            {
                // The handler is detached while Active is set to false; otherwise the toggle would
                // run OnToggleTopPane and flip and save the option back on.
                this.butToggleMenu.Toggled -= OnToggleTopPane;

                this.mainMenu.Visible = false;
                this.butToggleMenu.Active = false;

                this.butToggleMenu.Toggled += OnToggleTopPane;
            }

            LayoutInfo layout = LayoutManager.LoadLayout<LayoutInfo>();
            // With no saved layout, the divider, window size and startup maximize or minimize are
            // all left as they are.
            if (layout == null)
                return;

            this.splitView.Position = layout.SplitViewDividerX;

            if (OptionManager.Options.StartupFormState == StartupFormState.Maximized)
            {
                this.Maximize();
                return;
            }

            this.Window.Resize(layout.WindowWidth, layout.WindowHeight);
            if (OptionManager.Options.StartupFormState == StartupFormState.Minimized)
                this.Iconify();
        }
        #endregion
        /// <summary>
        /// Stopping here makes the debounce timer fire once per burst of typing.
        /// </summary>
        private void SearchTimer_Tick(object sender, EventArgs args)
        {
            searchTimer.Stop();

            ThreadManager.Invoke(ApplyFilter, false, false);
        }

        /// <summary>
        /// Returning true in RetVal cancels the close when QuitApplication declines to quit.
        /// </summary>
        private void Window_DeleteEvent(object sender, DeleteEventArgs args)
        {
            if (!ActionManager.QuitApplication())
                args.RetVal = true;
        }

        /// <summary>
        /// Reacts only when the new state includes the iconified bit, whatever other state bits
        /// change.
        /// </summary>
        private void Window_StateEvent(object sender, WindowStateEventArgs args)
        {
            if ((args.Event.NewWindowState & WindowState.Iconified) != 0)
                UIManager.MinimizeApplication();
        }


        private void OnSearchMenu(object sender, EventArgs args)
        {
            var searchMenu = new SearchMenu();
            searchMenu.Popup();
        }

        /// <summary>
        /// Counterpart of the debounce: when filtering is limited to Enter, this is the only path
        /// that applies the filter from the search box.
        /// </summary>
        private void OnSearchEnter(object sender, EventArgs args)
        {
            if (OptionManager.Options.FilterTreeListOnlyOnEnterKeySearchOption)
            {
                ThreadManager.Invoke(ApplyFilter, false, false);
            }
        }

        #region MainForm
        public IForm ActiveMdiChild { get; }

        public bool IsMinimised { get; }

        public IEnumerable<IForm> MdiChildren { get; }

        /// <summary>
        /// Null when no tree view exists yet for the current mode; the other selection properties
        /// here forward to TreeSource the same way.
        /// </summary>
        public Daldevel.RemoteDesktopManager.Business.Connection CurrentConnection => TreeSource?.CurrentConnection;

        public Daldevel.RemoteDesktopManager.Business.Connection[] CurrentConnections { get; }

        public Daldevel.RemoteDesktopManager.Business.Connection[] CurrentConnectionsWithGroups
            => TreeSource?.CurrentConnectionsWithGroups;

        public Daldevel.RemoteDesktopManager.Business.Connection CurrentConnectionWithGroup
            => TreeSource?.CurrentConnectionWithGroup;

        public Daldevel.RemoteDesktopManager.Business.Connection CurrentFocusedConnection => TreeSource?.CurrentFocusedConnection;

        public string CurrentGroup => TreeSource?.CurrentGroup;

        public Daldevel.RemoteDesktopManager.Business.Connection CurrentGroupConnection => TreeSource?.CurrentGroupConnection;

        /// <summary>
        /// False rather than null when no tree is available.
        /// </summary>
        public bool IsConnectionRootSelected => TreeSource?.IsConnectionRootSelected ?? false;

        public bool UseSilentRefresh { get; set; }

        protected bool DisableRefresh { get; set; } = false;

        protected bool IsDisableSetControlStates => disableSetControlStatesCount > 0;

        public bool ExecutingFirstLoad { get; set; }

        public void ActivateMdiChild(IForm form)
        {
        }

        public void BeginRefreshView(bool checkOnline)
        {
        }

        /// <summary>
        /// Only a tree that is a ConnectionTreeView can start a rename.
        /// </summary>
        public void BeginRename()
        {
            (TreeSource as ConnectionTreeView)?.BeginRename();
        }

        public void EndRefreshView(bool checkOnline)
        {
        }

        public void ExpandGroup(string groupName, ConnectionRootType connectionRootType)
        {
        }

        public bool IsGroupSelected => TreeSource?.IsGroupSelected ?? false;

        public ConnectionRootType RootType { get; }

        public void NotifyCurrentConnectionListChanged()
        {


        }

        /// <summary>
        /// RefreshView and RefreshViewChangeRepository both reload the view for the current mode in
        /// the same way.
        /// </summary>
        public void RefreshView(bool checkOnline)
        {
            RefreshViewBase(checkOnline);
        }

        public void RefreshViewChangeRepository(bool checkOnline)
        {
            RefreshViewBase(checkOnline);
        }

        /// <summary>
        /// Always saves the vault tree's state, whatever the current mode.
        /// </summary>
        public void SaveTreeState()
        {
            connectionTreeView.ConnectionTree.SaveTreeState();
        }

        public Gdk.Window GetMainWindow()
        {
            return Window;
        }

        public void SelectConnection(Daldevel.RemoteDesktopManager.Business.Connection connection, bool extendSelection)
        {
            TreeSource?.SelectConnection(connection, extendSelection);
        }

        public void SelectConnection(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            SelectConnection(connection, false);
        }

        public void SelectConnections(Daldevel.RemoteDesktopManager.Business.Connection[] connections, bool includeGroups = false)
        {
            TreeSource?.SelectConnections(connections, includeGroups);
        }

        public void SelectGroup(string groupName, ConnectionRootType connectionRootType)
        {
            TreeSource?.SelectGroup(groupName, connectionRootType);
        }

        public void ToggleNavigation()
        {
            navigationPanel.Visible = !navigationPanel.Visible;
        }

        /// <summary>
        /// Applies Filter to the tree for the current mode. The tree state is saved only when the
        /// last applied filter was empty or smart auto-expand is off. For example, typing "web"
        /// after an empty filter saves the unfiltered expansion; "webs" does not overwrite it;
        /// clearing the filter in All mode restores it, and restores the saved selection when
        /// nothing is selected.
        /// </summary>
        public void ApplyFilter()
        {
            if (string.IsNullOrEmpty(FilterManager.LastAppliedFilter) || OptionManager.Options.DisableSmartAutoExpandFilter)
                SaveTreeState();

            switch (UIManager.ViewMode)
            {
                case ViewMode.All:
                    connectionTreeView.ConnectionTree.ApplyFilter(FilterText);
                    if (string.IsNullOrEmpty(Filter))
                    {
                        connectionTreeView.ConnectionTree.LoadTreeState();
                        if(connectionTreeView.ConnectionTree.CurrentSelection.Length == 0)
                        {
                            connectionTreeView.ConnectionTree.Selection.UnselectAll();
                            connectionTreeView.ConnectionTree.LoadSelectionState();
                        }
                    }
                    break;
                case ViewMode.PersonalVault:
                    personalConnectionTreeView.ConnectionTree.ApplyFilter(FilterText);
                    break;
            }

            // Scrolls the vault tree in every mode, then records the filter so the next call can
            // tell whether this one started from an empty filter.
            connectionTreeView.ConnectionTree.ScrollToSelectedConnection();
            FilterManager.LastAppliedFilter = Filter;
        }

        public bool CanFocusFilter()
        {
            return false;
        }

        public void CheckForUpdate()
        {
        }

        /// <summary>
        /// Calls nest: two Disable calls need two Enable calls before control states are updated
        /// again.
        /// </summary>
        public void DisableSetControlStates()
        {
            disableSetControlStatesCount++;
        }

        /// <summary>
        /// Decrements the depth and clamps it at zero. For example, from a depth of 2, the first
        /// Enable leaves 1 and does nothing, and the second reaches 0 and calls SetControlStates
        /// unless told not to. An extra unmatched Enable cannot drive the count negative.
        /// </summary>
        public void EnableSetControlStates(bool shouldSetControlStates = true)
        {
            disableSetControlStatesCount--;

            if (disableSetControlStatesCount <= 0)
            {
                disableSetControlStatesCount = 0;
                if (shouldSetControlStates)
                    SetControlStates();
            }
        }

        public void FocusFilter()
        {
        }

        /// <summary>
        /// Null until the search box changes; FilterText returns the same value.
        /// </summary>
        public string Filter { get; set; } = null;

        public string FilterText => Filter;

        public void LoadAllConnectionView(bool saveState)
        {
            connectionTreeView.ConnectionTree.LoadConnectionList(ConnectionManager.Connections, saveState);
        }

        /// <summary>
        /// Creates the lock view once, makes the header controls insensitive so nothing there can
        /// be used while locked, and slides the lock page over the main view.
        /// </summary>
        public void Lock()
        {
            if (lockedScreenView == null)
            {
                lockedScreenView = new LockedScreenView();
                mainStack.AddNamed(lockedScreenView, "LockScreen");
            }
            butLockApplication.Sensitive = false;
            butQuickConnect.Sensitive = false;
            butToggleMenu.Sensitive = false;
            headerBox.Sensitive = false;
            
            mainStack.SetVisibleChildFull("LockScreen", StackTransitionType.SlideUp);
        }

        public ITreeConnectionSource CurrentAllConnectionTree { get; }

        /// <summary>
        /// Parameterless form: keeps tree state, skips the online check and passes forced as true.
        /// </summary>
        public void RefreshAllConnectionView()
        {
            RefreshAllConnectionView(saveState: true, checkOnline: false, forced: true);
        }

        public void RefreshAllConnectionView(bool saveState, bool checkOnline, bool forced = true)
        {
            // A refresh asked for while a load waits on its prompt (a master key asked at the
            // start) would load and ask again under it: the load under way refreshes the view.
            if (DisableRefresh || ConnectionManager.Loading)
                return;

            // A silent refresh loads without the wait dialog; HideWaitProgress in the finally
            // block is matched to the same flag.
            var loadWait = !UseSilentRefresh;

            if (loadWait)
                UIManager.ShowWaitProgress(MsgResources.LoadingConnections);

            var dataSource = DataSourceManager.DataSource;

            // A data source's before-connect VPN is attempted once per session. The ID is recorded
            // before the attempt, so a VPN that failed to open or was not found is not tried again
            // on later refreshes.
            if (!VPNManager.VpnOpenedOnFirstConnectDataSourceIDs.Contains(dataSource.ID))
            {
                VPNManager.VpnOpenedOnFirstConnectDataSourceIDs.Add(dataSource.ID);

                // A null result means no VPN connection came from the file, and loading goes on
                // without one.
                var vpnConnection = ImportExportManager.GetVPNConnectionFromRDMFile(dataSource.BeforeConnectVPNFileName);
                if (vpnConnection != null)
                {
                    try
                    {
                        OpenConnectionParameter parameter = new OpenConnectionParameter(OpenConnectionMode.Normal);
                        parameter.IsBeforeDataSourceLoad = true;

                        // The imported connection gets a new ID, inherited check-out, comment and
                        // offline settings, and an empty status before it is opened ahead of the
                        // data source load.
                        vpnConnection.ID = Guid.NewGuid();
                        vpnConnection.Security.CheckOutMode = CheckOutMode.Inherit;
                        vpnConnection.Security.CheckOutCommentMode = CheckOutCommentMode.Inherit;
                        vpnConnection.Security.AllowOffline = AllowOffline.Inherit;
                        vpnConnection.Status = string.Empty;

                        // The data source's stored VPN credentials replace those from the file
                        // only when the override flag is set.
                        if (dataSource.BeforeConnectVPNOverrideCredentials)
                        {
                            vpnConnection.HostUserName = dataSource.BeforeConnectVPNUsername;
                            vpnConnection.HostDomain = dataSource.BeforeConnectVPNDomain;
                            vpnConnection.HostPassword = dataSource.BeforeConnectVPNPassword;
                        }

                        ConnectionManager.OpenConnection(vpnConnection, parameter);

                        // Keeps the pairing of data source ID and opened VPN connection in
                        // VPNManager.
                        VPNManager.OpenedVpnConnectionsWithLinkedDataSourceIDs.Add(
                            new KeyValuePair<Guid, Daldevel.RemoteDesktopManager.Business.Connection>(dataSource.ID, vpnConnection));
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogSilentError(ex);
                        UIManager.ShowErrorMessage(MsgResources.FailedToConnectToTheDataSourcesVPN);
                    }
                }
            }

            try
            {
                // Takes the full path (states, auto-refresh log flag, view reload) when
                // RefreshConnections reports true or when no full load has happened yet; otherwise
                // it only reloads the current list into the vault tree.
                if (ConnectionManager.RefreshConnections() || !firstloadedConnections)
                {
                    ConnectionStateManager.RefreshConnectionStates();
                    LogActions.DoFlagAsClosedAutoRefresh();
                    firstloadedConnections = true;
                    LoadAllConnectionView(saveState);
                }
                else
                {
                    connectionTreeView.ConnectionTree.LoadConnectionList(ConnectionManager.Connections, saveState);
                }
            }
            finally
            {
                if (loadWait)
                    UIManager.HideWaitProgress();
            }
        }

        public void RefreshDataSources()
        {
            connectionTreeView.RefreshDataSources();
            connectionTreeView.RefreshRepositories();
        }

        public void RefreshDashboard()
        {
            EmbeddedViewManager.RefreshDashboard(this);
        }

        public void RefreshRepositories()
        {
            connectionTreeView.RefreshRepositories();
        }

        public void RefreshSelectedDataSource()
        {
            connectionTreeView.ChangeDatasource();
        }

        /// <summary>
        /// Resets the window to 1024 by 890 and moves the divider to position 0.
        /// </summary>
        public void ReinitializeWindow()
        {
            base.Window.Resize(1024, 890);
            splitView.Position = 0;
        }

        /// <summary>
        /// Makes the next RefreshAllConnectionView take its full-load path even when
        /// RefreshConnections returns false.
        /// </summary>
        public void ResetFirstLoadedConnections()
        {
            firstloadedConnections = false;
        }

        /// <summary>
        /// Saves the values RestoreLayout reads: window width, height and divider position.
        /// </summary>
        public void SaveLayout()
        {

            LayoutManager.SaveLayout(new LayoutInfo
            {
                WindowWidth = this.Window.Width,
                WindowHeight = this.Window.Height,
                SplitViewDividerX = splitView.Position
            });

        }

        /// <summary>
        /// An unknown ID leaves the current data source unchanged; a known one becomes
        /// ConnectionManager's data source and the tree switches to it.
        /// </summary>
        public void SelectDataSource(Guid dataSourceId)
        {
            BaseConnectionDataSource da = DataSourceManager.FindDataSource(dataSourceId);
            if (da == null)
            {
                return;
            }

            ConnectionManager.DataSource = da;

            RefreshSelectedDataSource();
        }

        /// <summary>
        /// Skipped entirely while updates are suspended. Otherwise it refreshes the menu, embedded
        /// views, MyVault visibility and action buttons in that order.
        /// </summary>
        public void SetControlStates()
        {
            if (IsDisableSetControlStates)
                return;

            mainMenu?.SetControlStates();

            EmbeddedViewManager.SetControlStates();

            // MyVault is shown only when a data source is loaded and private connections are
            // supported for it.
            butNavMyVault.Visible = DataSourceManager.DataSource != null && PrivateConnectionManager.IsSupported();
            RefreshActionButtons();

            // if MyVault filter is currently on, navigated persona vault tab and then loaded external DS, then filter has to be restored..
            if (!butNavMyVault.Visible && UIManager.ViewMode == ViewMode.PersonalVault)
                UIManager.ViewMode = ViewMode.All;
        }

        public void ShowSearch(bool forceShow)
        {
        }

        /// <summary>
        /// Shows the "MainView" stack page and re-enables the header controls that Lock disabled;
        /// it returns true every time.
        /// </summary>
        public bool Unlock()
        {
            mainStack.SetVisibleChildFull("MainView", StackTransitionType.SlideDown);
            butLockApplication.Sensitive = true;
            butQuickConnect.Sensitive = true;
            butToggleMenu.Sensitive = true;
            headerBox.Sensitive = true;
            return true;
        }

        /// <summary>
        /// The vault tree is updated first, then the view of the active mode so it shows the new
        /// connection state as well.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            connectionTreeView.ConnectionTree.UpdateConnectedConnection(id, groupName, remoteAppName);
            RefreshOtherViews();
        }

        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            connectionTreeView.ConnectionTree.UpdateDisconnectedConnection(id, groupName, remoteAppName);
            RefreshOtherViews();
        }
        #endregion

        /// <summary>
        /// In All mode the vault tree has already been updated, so only the favorites, opened
        /// sessions and personal vault views are reloaded here.
        /// </summary>
        protected void RefreshOtherViews()
        {
            switch (UIManager.ViewMode)
            {
                case ViewMode.Favorite:
                    navigationFavoritesView.LoadFavoriteConnections();
                    break;
                case ViewMode.OpenedSessions:
                    RefreshOpenedConnectionView(true);
                    break;
                case ViewMode.PersonalVault:
                    personalConnectionTreeView.LoadPersonalConnections();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The personal vault and favorites modes use their own trees; every other mode, including
        /// opened sessions, uses the vault tree. The result is null while the chosen view has not
        /// been created.
        /// </summary>
        public ITreeConnectionSource TreeSource
        {
            get
            {
                ConnectionTreeView treeView = null;
                switch (UIManager.ViewMode)
                {
                    case ViewMode.PersonalVault:
                        treeView = personalConnectionTreeView?.ConnectionTree;
                        break;
                    case ViewMode.Favorite:
                        treeView = navigationFavoritesView?.ConnectionTree;
                        break;
                    default:
                        treeView = connectionTreeView?.ConnectionTree;
                        break;
                }

                return treeView;
            }
        }
    }
}
