/*
 * Shows the connection log entries of one connection in a filterable list and refreshes it on
 * demand or on a timer. The constructor builds the widgets from a Gtk.Builder definition, and
 * LoadSettings fills the time-frame and time-zone combo boxes before the first RefreshData.
 * RefreshData reads either the open-session entries or a date-filtered log, depending on the
 * live-session check box. The date fields startDateTime and endDateTime are shared by the
 * date-range handlers, the calendar popover handlers and RefreshData. A timer re-runs RefreshData
 * only while live sessions are shown.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Client.Views
{
    public class ConnectionLogListView : Gtk.Frame
    {
        #region Variables

        /// <summary>
        /// Column 1 of each combo box store holds the enum value that the Selected* properties and
        /// OnDateChanged cast back.
        /// </summary>
        private const int COMBO_BOX_STRING = 0;
        private const int COMBO_BOX_ENUM = 1;
        /// <summary>
        /// Index of the ConnectionLogEntity object in storeLogs; it must match the 13th value
        /// appended in RefreshData (indices 0 to 14).
        /// </summary>
        private const int LOGS_TV_ENTITY = 12;

        private readonly Connection connection;
        /// <summary>
        /// Runs all the time once started, but TimerRefresh_Tick only reloads while
        /// chkShowLiveSession is active.
        /// </summary>
        private readonly System.Timers.Timer timerRefresh;

        private DateTime endDateTime;
        private DateTime startDateTime;

        #pragma warning disable 649, 169
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Label lblTo;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.ComboBox cbTimeFrame;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.ListStore storeTimeFrame;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Button butDateMin;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Button butDateMax;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.ComboBox cbTimeZone;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.ListStore storeTimeZone;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.CheckButton chkShowLiveSession;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.TreeView tvLogs;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.TreeModelFilter filterLogs;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.ListStore storeLogs;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Popover popOverDateSelection;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.Calendar calDateSelection;
        [Gtk.Builder.ObjectAttribute]
        private readonly Gtk.SizeGroup sgDate;
        #pragma warning restore 649, 169
        #endregion

        #region Constructors

        public ConnectionLogListView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }

        private ConnectionLogListView(Connection connection, Gtk.Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills the fields marked with Gtk.Builder.ObjectAttribute and connects
            // the signal handlers named in the builder definition, so it must run before any field
            // is used below.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            //work around for having ellipsis in gtk tree view
            foreach (var col in tvLogs.Columns)
            {
                foreach (var r in col.Cells)
                {
                    // Only text renderers are changed: each one is cut off with an ellipsis at the
                    // end and asks for a width of 25 characters.
                    if (r is Gtk.CellRendererText renderer)
                    {
                        renderer.Ellipsize = Pango.EllipsizeMode.End;
                        renderer.WidthChars = 25;
                    }
                }
            }

            butDateMax.Name = UIResources.gbEndDateOnly;
            butDateMin.Name = UIResources.gbStartDateOnly;

            // The live-session option is offered only when the connection type supports close
            // logging for the way it opens: the embedded check for embedded connections, the
            // external check otherwise.
            chkShowLiveSession.Visible = this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseEmbedded(this.connection.ConnectionType, this.connection.ConnectionSubType) != RemoteDesktopManager.AddOn.ConnectionLogCloseMode.None
                                       || !this.connection.OpenEmbedded && ConnectionTypeService.SupportLogCloseExternal(this.connection.ConnectionType, this.connection.ConnectionSubType) != 0;

            // The 2000 ms interval lasts only until the first RefreshData, whose finally block
            // replaces it with the configured auto-refresh interval.
            timerRefresh = new System.Timers.Timer(2000) { };
            timerRefresh.Elapsed += TimerRefresh_Tick;
            LoadSettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the entity stored in the LOGS_TV_ENTITY column of the selected row, or null when
        /// no row is selected.
        /// </summary>
        private ConnectionLogEntity SelectedLogEntity
        {
            get
            {
                if (tvLogs.Selection.GetSelected(out var model, out var iter))
                {                    
                    return model.GetValue(iter, LOGS_TV_ENTITY) as ConnectionLogEntity;
                }

                return null;
            }
        }

        /// <summary>
        /// Falls back to Local when no time-zone entry is active.
        /// </summary>
        private ConnectionLogGridDateKind SelectedLogDateKind
        {
            get
            {
                if (!cbTimeZone.GetActiveIter(out var iter))
                {
                    return ConnectionLogGridDateKind.Local;
                }

                return (ConnectionLogGridDateKind)storeTimeZone.GetValue(iter, COMBO_BOX_ENUM);
            }
        }
        
        /// <summary>
        /// With no active time-frame entry this returns the enum's default value and not a chosen
        /// filter.
        /// </summary>
        private DateFilter SelectedDateFilter
        {
            get
            {
                if (!cbTimeFrame.GetActiveIter(out var iter))
                {
                    return default(DateFilter);
                }

                return (DateFilter)storeTimeFrame.GetValue(iter, COMBO_BOX_ENUM);
            }
        }

        #endregion

        #region Methods

        private void LoadSettings()
        {
            // Both range ends start at today, so the labels show a valid date before any Custom
            // range is picked.
            startDateTime = DateTime.Now;
            endDateTime = DateTime.Now;

            butDateMin.Label = this.startDateTime.ToShortDateString();
            butDateMax.Label = this.endDateTime.ToShortDateString();

            // Pre-selects ThisMonth as the time frame and Local as the time zone; Displayed is
            // passed as an extra argument to PopulateLocalized.
            EnumHelper.PopulateLocalized<DateFilter>(cbTimeFrame, value => value == DateFilter.ThisMonth);
            EnumHelper.PopulateLocalized<ConnectionLogGridDateKind>(cbTimeZone, value => value == ConnectionLogGridDateKind.Local,
                ConnectionLogGridDateKind.Displayed);

            RefreshData();
        }

        private void RefreshData()
        {
            // Stopping the timer first keeps a tick from starting another refresh while this one
            // clears and refills the store.
            timerRefresh.Enabled = false;
            try
            {
                storeLogs.Clear();

                // Returning here still runs the finally block, so the timer is re-enabled even
                // without a connection.
                if (connection == null)
                {
                    return;
                }

                ConnectionLogEntity[] conLogSet;
                if (chkShowLiveSession.Active)
                {
                    conLogSet = ConnectionService.DataSource.Log.GetOpenedConnectionInfo(connection.ID);
                }
                else
                {
                    LogFilter filter = new LogFilter { ConnectionID = connection.ID, StartDate = null, EndDate = null, StartDateUTC = null, EndDateUTC = null };
                    // The date kind selects which filter fields get the range. Server uses
                    // StartDate and EndDate as they are. Local converts the local range to UTC.
                    // Utc puts the same values straight into the UTC fields. Any other kind leaves
                    // all four dates null.
                    switch (SelectedLogDateKind)
                    {
                        case ConnectionLogGridDateKind.Server:
                            filter.StartDate = BusinessHelper.GetStartDate(SelectedDateFilter, startDateTime);
                            filter.EndDate = BusinessHelper.GetEndDate(SelectedDateFilter, endDateTime);
                            break;
                        case ConnectionLogGridDateKind.Local:
                            filter.StartDateUTC = DateUtils.ConvertLocalTimeToUtc(BusinessHelper.GetStartDate(SelectedDateFilter, startDateTime));
                            filter.EndDateUTC = DateUtils.ConvertLocalTimeToUtc(BusinessHelper.GetEndDate(SelectedDateFilter, endDateTime));
                            break;
                        case ConnectionLogGridDateKind.Utc:
                            filter.StartDateUTC = BusinessHelper.GetStartDate(SelectedDateFilter, startDateTime);
                            filter.EndDateUTC = BusinessHelper.GetEndDate(SelectedDateFilter, endDateTime);
                            break;
                    }

                    conLogSet = ConnectionService.DataSource.Log.GetLog(filter);
                }

                if (conLogSet != null)
                {
                    conLogSet.ForEach(entity =>
                    {
                        // The order of these 15 values must match the storeLogs columns. The
                        // entity itself sits at index 12 (LOGS_TV_ENTITY), and a missing
                        // RecordingID becomes an empty string.
                        storeLogs.AppendValues
                        (
                            entity.Message,
                            entity.Prompt,
                            entity.StartDateTime.ToText(),
                            entity.EndDateTime.ToText(),
                            entity.RecordingID?.ToString() ?? string.Empty,
                            entity.ActiveTime,
                            entity.DurationText,
                            entity.ClosePrompt,
                            entity.LoggedUserName,
                            entity.Username,
                            entity.MachineName,
                            entity.ConnectionTypeName,
                            entity,
                            entity.TicketNumber,
                            entity.ConnectionUsername
                        );
                    });
                }
            }
            catch (Exception ex)
            {
                // On failure the list is left empty rather than partly filled, and the error is
                // logged without interrupting the user.
                storeLogs.Clear();
                LogManager.LogSilentError(ex, true);
            }
            finally
            {
                // Runs after success, early return or error alike, so periodic refresh always
                // resumes with the current option value.
                timerRefresh.Interval = OptionManager.Options.OpenedConnectionAutoRefreshInterval;
                timerRefresh.Enabled = true;
            }
        }

        #endregion

        #region Events

        private void OnRefresh(object sender, EventArgs args)
        {
            RefreshData();
        }

        private void OnEditLogEntry(object sender, Gtk.RowActivatedArgs args)
        {
            // Row activation opens the selected row's entity, which can be null when nothing is
            // selected.
            LogActions.ViewLogEntry(SelectedLogEntity);
        }

        private void OnButtonReleased(object sender, Gtk.ButtonReleaseEventArgs arg)
        {
            if (arg.Event.Button !=  3) // Right click button
            {
                return;
            }

            // Gtk Linux does not have a native right-click event on tree / nodes
            // Unlike Windows is not takes the clicked row if you right click on a tree row from an unselected row.
            // This makes a quick work around for the right click.

            if (this.tvLogs.Selection.GetSelected(out var model, out var iter))
            {
                // The menu is built for the row that is already selected, not necessarily the row
                // under the pointer. Its Refresh callback lets menu actions reload this list.
                if (model.GetValue(iter, LOGS_TV_ENTITY) is ConnectionLogEntity entity)
                {
                    LogEntityMenu menu = new LogEntityMenu(entity, this.tvLogs)
                    {
                        Refresh = RefreshData
                    };

                    menu.Popup();
                }
            }
        }

        private void OnDateChanged(object sender, EventArgs args)
        {
            if (!cbTimeFrame.GetActiveIter(out var iter))
            {
                return;
            }

            DateFilter dateFilter = (DateFilter)storeTimeFrame.GetValue(iter, COMBO_BOX_ENUM);
            // The date buttons and the "to" label are editable only for Custom. Every other filter
            // overwrites both dates from BusinessHelper, using the current time when it returns
            // null.
            butDateMin.Sensitive = butDateMax.Sensitive = lblTo.Sensitive = dateFilter == DateFilter.Custom;
            if (dateFilter != DateFilter.Custom)
            {
                // This handler only updates the dates and button labels; it does not reload the
                // list.
                startDateTime = BusinessHelper.GetStartDate(dateFilter) ?? DateTime.Now.ToLocalTime();
                butDateMin.Label = startDateTime.ToShortDateString();
                endDateTime = BusinessHelper.GetEndDate(dateFilter) ?? DateTime.Now.ToLocalTime();
                butDateMax.Label = endDateTime.ToShortDateString();
            }
        }

        private void OnShowLiveSessionToggle(object sender, EventArgs args)
        {
            // Each widget in the sgDate size group is enabled or disabled together, regardless of
            // the time frame.
            sgDate.Widgets.ForEach(widget => { widget.Sensitive = !chkShowLiveSession.Active; });
            // The loop above may have enabled widgets that OnDateChanged keeps disabled for
            // non-Custom filters, so it is re-run to restore that state.
            if (cbTimeFrame.Sensitive)
            {
                OnDateChanged(sender, EventArgs.Empty);
            }

            RefreshData();
        }

        private void OnStartDate(object sender, EventArgs args)
        {
            // One calendar popover serves both date buttons; RelativeTo records which button
            // opened it so OnDaySelected knows which date to set.
            calDateSelection.Date = startDateTime;
            popOverDateSelection.RelativeTo = butDateMin;
            popOverDateSelection.Show();
        }

        private void OnEndDate(object sender, EventArgs args)
        {
            calDateSelection.Date = endDateTime;
            popOverDateSelection.RelativeTo = butDateMax;
            popOverDateSelection.Show();
        }

        private void OnDaySelected(object sender, EventArgs args)
        {
            // A popover opened from any widget other than butDateMax sets the start date.
            if (popOverDateSelection.RelativeTo == butDateMax)
            {
                endDateTime = calDateSelection.Date;
                butDateMax.Label = endDateTime.ToShortDateString();
            }
            else
            {
                startDateTime = calDateSelection.Date;
                butDateMin.Label = startDateTime.ToShortDateString();
            }

            popOverDateSelection.Hide();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the refresh is passed through
        /// ThreadManager.Invoke instead of touching the widgets from here.
        /// </summary>
        private void TimerRefresh_Tick(object sender, EventArgs args)
        {
            if (chkShowLiveSession.Active)
            {
                ThreadManager.Invoke(RefreshData, false, false);
            }
        }

        #endregion
    }
}
