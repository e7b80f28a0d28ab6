/*
 * Lists the machines known to a WaykDen server in an embedded view and opens WaykNow sessions to
 * them. Setup must run first: it authenticates the stored credential against the server address
 * and creates the WebClient, and without that WebClient, Connect and refreshes only leave the list
 * empty. Connect loads synchronously behind a wait indicator, while the refresh handler loads in
 * the background and uses the refreshing flag to skip clicks that come while a load is running.
 * Machines and groups are fetched at the same time, turned into rows of a list store, and shown
 * through a filter model and a sort model. The selected row's Machine becomes a new connection
 * that is either opened at once or saved as a sub-connection.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Gdk;
using Gtk;

using Core.Graphics;

using Daldevel.WaykDen;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.WaykDen;

using Client.Helpers;
using Client.Translation;
using Client.Views.Controls.Dashboard;
using Client.Views.Controls;

using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;
using MsgResources = Daldevel.RemoteDesktopManager.Properties.MsgResources;

namespace Client.Views.Embedded
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    
    [Translatable(true)]
    public class EmbeddedWaykDenMachinesView : BaseEmbeddedView
    {
        /// <summary>
        /// Column indexes of the list store; the order must match the values passed to AppendValues
        /// in LoadDataInControls.
        /// </summary>
        private const int MODEL_COLUMN_IMAGE = 0;
        private const int MODEL_COLUMN_NAME = 1;
        private const int MODEL_COLUMN_GROUP = 2;
        private const int MODEL_COLUMN_STATE = 3;
        private const int MODEL_COLUMN_ID = 4;
        private const int MODEL_COLUMN_LASTSEEN = 5;
        private const int MODEL_COLUMN_VERSION = 6;
        private const int MODEL_COLUMN_OS = 7;
        private const int MODEL_COLUMN_VALUE = 8;

        /// <summary>
        /// Creates the builder, then passes on to the private constructor, which takes the root
        /// "MainView" widget from it.
        /// </summary>
        public EmbeddedWaykDenMachinesView(EmbeddedConnectionResult result)
            : this(result, BuilderHelper.CreateBuilder())
        { }

        private EmbeddedWaykDenMachinesView(EmbeddedConnectionResult result, Builder builder)
            : base(result, builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect fills the Builder.Object fields and hooks up the handlers, so it must
            // run before the models and widgets below are used.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Last-seen text is compared as dates, not as strings. If either value fails to parse,
            // the pair counts as equal (0), so unparsable rows keep no fixed place.
            sortedMachines.SetSortFunc(MODEL_COLUMN_LASTSEEN, (model, iter1, iter2) => {
                var datetime1 = model.GetValue(iter1, MODEL_COLUMN_LASTSEEN) as string;
                var datetime2 = model.GetValue(iter2, MODEL_COLUMN_LASTSEEN) as string;

                if (!DateTime.TryParse(datetime1, out var dtModel) || !DateTime.TryParse(datetime2, out var dtModel2))
                {
                    return 0;
                }
                
                return dtModel.CompareTo(dtModel2);
            });

            // The second call replaces the first, so the list starts sorted by group in ascending
            // order.
            sortedMachines.SetSortColumnId(MODEL_COLUMN_NAME, SortType.Ascending);
            sortedMachines.SetSortColumnId(MODEL_COLUMN_GROUP, SortType.Ascending);

            filteredMachines.VisibleFunc = (model, iter) =>
            {
                // Rows without a Machine in the value column are hidden.
                var machine = model.GetValue(iter, MODEL_COLUMN_VALUE) as Machine;

                if (machine == null)
                {
                    return false;
                }

                // Case-insensitive substring match on Name, not on the DisplayName shown in the
                // list. An empty search matches every row.
                return machine.Name.ToLower().Contains(txtSearch.Text.ToLower());
            };

            fbActions.Valign = Align.Start;

            // Dashboard action tile that mirrors butOpen; it is disabled until a row is selected.
            itemOpenSession = new DashboardActionItem()
            {
                Title = UIResources.butOpen,
                Image = ImageResources.RibbonConnectLarge,
                Sensitive = false
            };

            itemOpenSession.Clicked += OnOpenSession;
            fbActions.Add(itemOpenSession);
        }

        public bool IsSilent { get; set; }
        /// <summary>
        /// Null when no row is selected. The Machine is read from the value column through the
        /// model the selection returns.
        /// </summary>
        public Machine CurrentMachine => tvMachines.Selection.GetSelected(out var model, out var iter) ? model.GetValue(iter, MODEL_COLUMN_VALUE) as Machine : null;

        private WebClient WebClient { get; set; }
        /// <summary>
        /// A new Uri is built on every access; a Host value that is not an absolute URI yields
        /// null.
        /// </summary>
        private Uri BaseUri => Uri.TryCreate(Connection.WaykDen.Host, UriKind.Absolute, out var uri) ? uri : null;


        /// <summary>
        /// The server credential must be initialised and authenticated before the base setup runs.
        /// On any failure the error is shown to the user (and logged, past the address check) and
        /// setup returns false, leaving WebClient null.
        /// </summary>
        public override bool Setup(Connection connection, OpenConnectionMode openConnectionMode)
        {
            // The address check and the credential lookup use the Connection taken from the
            // connection result, not the connection parameter.
            if (BaseUri == null)
            {
                UIService.ShowErrorMessage(MsgResources.UnableToConnectToWaykDenServer);
                return false;
            }

            try
            {
                var credential = WaykDenManager.GetCredential(Connection.ID);
                // Init runs through ThreadManager.Invoke before IsAuthenticated is read.
                ThreadManager.Invoke(() => credential.Init(BaseUri));

                if (!credential.IsAuthenticated)
                {
                    // Thrown so that authentication failure follows the same log-and-report path
                    // as any other exception.
                    throw new Exception("authentication failure");
                }

                WebClient = new WebClient(credential);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e.Message);
                UIService.ShowErrorMessage(MsgResources.UnableToConnectToWaykDenServer);
                return false;
            }

            return base.Setup(connection, openConnectionMode);
        }

        public override bool Connect()
        {
            if (WebClient == null)
            {
                return false;
            }

            // Loads synchronously, so the result shows whether the machine list was fetched.
            return RefreshData(false);
        }

        public override void Disconnect()
        {
            if (WebClient != null)
            {
                // Disposed and set to null, so later refreshes find no WebClient and leave the
                // list empty.
                WebClient.Dispose();
                WebClient = null;
            }

            base.Disconnect();
        }

        public void LoadDataInControls(List<MachineGroup> groupList, List<Machine> machineList)
        {
            // A null machine list adds no rows. The group name is null when no group has a
            // matching Id.
            foreach(Machine machine in machineList ?? new List<Machine>())
            {
                storeMachines.AppendValues(
                    ImageResources.StatusWaykDenMachineSmall.ToPixbuf(),
                    machine.DisplayName,
                    groupList?.Find(x => (x.Id == machine.GroupId))?.Name,
                    machine.Connected ? UIResources.lblConnected : UIResources.lblDisconnected,
                    machine.DenId,
                    machine.LastSeenUtc.ToLocalTime().ToString(FormatManager.GetDateFormat()) + " " + machine.LastSeenUtc.ToLocalTime().ToShortTimeString(),
                    machine.Version,
                    machine.OS,
                    machine);
            }

            // Refiltering applies the current search text to the new rows.
            filteredMachines.Refilter();
        }

        public bool RefreshData(bool async = true)
        {
            return RefreshWaykDenMachines(async);
        }

        private Connection CreateSession(bool isConnectionForSave)
        {
            var machine = CurrentMachine;

            if (machine == null)
            {
                return null;
            }

            Connection connection;

            // A saved connection comes from CreateConnectionInstance, while one opened directly
            // comes from CreateConnectionDynamicInstance.
            if (isConnectionForSave)
            {
                connection = ConnectionManager.CreateConnectionInstance(ConnectionType.WaykNow, true);
            }
            else
            {
                connection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.WaykNow, true);
            }

            connection.Name = machine.Name;
            connection.OpenEmbedded = true;
            // The machine's DenId is the host. The WaykDen address and connection ID of this view
            // link the new session to the same server.
            connection.Wayk.Host = machine.DenId;
            connection.Wayk.UseWaykDen = true;
            connection.Wayk.WaykAuthenticationMode = WaykAuthenticationMode.WaykDen;
            connection.Wayk.PreferredAuthType = WaykAuthType.Den;
            connection.Wayk.DenAddress = Connection.WaykDen.Host;
            connection.Wayk.WaykDenConnectionId = Connection.ID.ToString();

            return connection;
        }

        /// <summary>
        /// Refresh the machines in the WaykDen Machines view.
        /// </summary>
        /// <returns>True if the refresh was successful, false otherwise</returns>
        private bool RefreshWaykDenMachines(bool async = true)
        {
            // The list is cleared first, so every path, including failure, starts from an empty
            // store.
            storeMachines.Clear();

            if (BaseUri == null || WebClient == null)
            {
                LoadDataInControls(null, null);
                refreshing = false;
                return false;
            }

            if (async)
            {
                // LoadData is not awaited here, so this returns true before any data arrives. The
                // refreshing flag is cleared later, inside LoadData.
                LoadData();
                return true;
            }

            UIManager.ShowWaitProgress(MsgResources.LoadingData);

            // Blocks the calling thread until both requests finish. Task.Run keeps LoadData's
            // continuations off that thread.
            var ret = Task.Run(async () => await LoadData()).GetAwaiter().GetResult();

            UIManager.HideWaitProgress();
            refreshing = false;

            return ret;
        }

        private async Task<bool> LoadData()
        {
            // Both requests start before either is awaited, so they run at the same time.
            var loadMachines = LoadMachines();
            var loadGroups = LoadMachineGroups();

            try
            {
                // Exceptions are swallowed so that both tasks are finished before their states are
                // read below.
                await Task.WhenAll(loadMachines, loadGroups);
            }
            catch
            {
                // Wait for all to be done with no exception
            }

            if (loadGroups.IsFaulted)
            {
                LogManager.LogDebugErrorWithoutErrorHandling(loadGroups.Exception);
            }

            if (loadMachines.IsFaulted)
            {
                LogManager.LogSilentError(loadMachines.Exception);
            }

            // A failed or cancelled request gives null, which LoadDataInControls treats as empty.
            // A missing group list only leaves the group column blank.
            List<Machine> machineList = loadMachines.Status == TaskStatus.RanToCompletion ? loadMachines.Result : null;
            List<MachineGroup> groupList = loadGroups.Status == TaskStatus.RanToCompletion ? loadGroups.Result : null;

            // The rows are added through ThreadManager.Invoke, and the failure message is shown
            // only when IsSilent is false. refreshing is cleared only after that call returns.
            Task.Run(() =>
            {
                ThreadManager.Invoke(() =>
                {
                    if (loadMachines.IsFaulted && !IsSilent)
                    {
                        UIManager.ShowMessage(MsgResources.UnableToConnectToWaykDenServer);
                    }

                    LoadDataInControls(groupList, machineList);
                });

                refreshing = false;
            });

            // Success depends only on the machine list; a failed group request does not count as
            // failure.
            return loadMachines.Status == TaskStatus.RanToCompletion;
        }

        private async Task<List<MachineGroup>> LoadMachineGroups()
        {
            return (await WebClient.GetMachineGroups()).Select(mg => new MachineGroup(mg.Id, mg.Name)).ToList();
        }

        private async Task<List<Machine>> LoadMachines()
        {
            var serverList = await WebClient.GetServers();
            return serverList.Select(s => new Machine(s.Id, s.MachineName, s.DisplayName, s.UserAgent, s.DenId, s.GroupId, s.ConnectionState == Daldevel.WaykDen.Entities.ConnectionState.Connected, s.LastSeen)).ToList();
        }

        /// <summary>
        /// The connection is built for direct opening. With no selection, nothing happens.
        /// </summary>
        private void OnOpenSession(object sender, EventArgs args)
        {
            var connection = CreateSession(false);

            if (connection == null)
            {
                return;
            }

            ConnectionManager.OpenConnection(connection);
        }

        private void OnNew(object sender, EventArgs args)
        {
            var connection = CreateSession(true);

            if (connection == null)
            {
                return;
            }

            // The connection is built for saving and stored as a sub-connection of this view's
            // connection.
            ActionManager.AddSubConnection(Connection, connection);
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            // Ignores clicks while a load is running; the flag is cleared once the loaded rows are
            // in place.
            if (refreshing)
                return;

            refreshing = true;

            RefreshData();
        }

        private void OnSearchChange(object sender, EventArgs args)
        {
            filteredMachines.Refilter();
        }

        private void OnSelectionChange(object sender, EventArgs args)
        {
            // Both open controls are enabled only while a machine is selected.
            butOpen.Sensitive = itemOpenSession.Sensitive = CurrentMachine != null;
        }

        private void OnGlobalButtonReleased(object sender, ButtonReleaseEventArgs args)
        {
        }

        private readonly Client.Views.Controls.Dashboard.DashboardActionItem itemOpenSession;
        private bool refreshing;
#pragma warning disable CS0649
        /// <summary>
        /// These fields are filled by builder.Autoconnect in the constructor, which is why they are
        /// read-only yet never assigned in code.
        /// </summary>
        [Builder.Object] private readonly Button butOpen;
        [Builder.Object] private readonly CheckButton chkAutoRefresh;
        [Builder.Object] private readonly FlowBox fbActions;
        [Builder.Object] private readonly SearchEntry txtSearch;
        [Builder.Object] private readonly TreeView tvMachines;
        [Builder.Object] private readonly TreeModelSort sortedMachines;
        [Builder.Object] private readonly TreeModelFilter filteredMachines;
        [Builder.Object] private readonly ListStore storeMachines;
#pragma warning restore CS0649
    }
}
