/*
 * A GTK view that filters the local application log, lists the matching entries, shows the full
 * message of the selected entry, and builds a text report that can be saved, refreshed or sent to
 * support. The constructor binds the builder widgets and sets the date range from the saved time
 * frame. It then runs a first search, fills the version combo from the results and restores the
 * saved filter settings. SearchLogs turns the check boxes into a LocalLogFilter, queries
 * LocalLogManager, and refills the list, count label, clean-up button and report. The start and
 * end date fields are shared by the preset time-frame handler and the calendar popover.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using Client.Helpers;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources.Filters;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Client.Views.Embedded
{
	public class EmbeddedLogFileView : Box
	{
		/// <summary>
		/// Column indexes in the combo box stores: the display string sits in column 0, and the
		/// enum value (used by the time-frame store) sits in column 1.
		/// </summary>
		private const int COMBO_BOX_STRING = 0;
		private const int COMBO_BOX_ENUM = 1;

		/// <summary>
		/// Column indexes of storeLogs; column 4 holds the whole DataRow, so the selection and
		/// clean-up handlers can reach the full message and the id.
		/// </summary>
		private const int LOGS_TV_DATE = 0;
		private const int LOGS_TV_VERSION = 1;
		private const int LOGS_TV_TYPE = 2;
		private const int LOGS_TV_MESSAGE = 3;
		private const int LOGS_TV_DATA = 4;

		/// <summary>
		/// Positions in each DataRow's ItemArray as returned by LocalLogManager.SelectLog;
		/// UpdateTableView and the event handlers all depend on this order.
		/// </summary>
		private const int DATA_ID = 0;
		private const int DATA_DATE = 1;
		private const int DATA_VERSION = 2;
		private const int DATA_TYPE = 3;
		private const int DATA_MESSAGE = 4;

		[Builder.Object] private readonly Button butDateMin;
		[Builder.Object] private readonly Button butDateMax;
		[Builder.Object] private readonly Button butSearch;
		[Builder.Object] private readonly Button butCleanUp;
		[Builder.Object] private readonly CheckButton chkDate;
		[Builder.Object] private readonly CheckButton chkMessage;
		[Builder.Object] private readonly CheckButton chkInfo;
		[Builder.Object] private readonly CheckButton chkError;
		[Builder.Object] private readonly CheckButton chkErrorSilent;
		[Builder.Object] private readonly CheckButton chkVersion;
		[Builder.Object] private readonly Calendar calDateSelection;
		[Builder.Object] private readonly ComboBox cbTimeFrame;
		[Builder.Object] private readonly ListStore storeTimeFrame;
		[Builder.Object] private readonly ComboBox cbVersion;
		[Builder.Object] private readonly ListStore storeVersion;
		[Builder.Object] private readonly Entry txtMessage;
		[Builder.Object] private readonly Grid stackInsertLogs;
		[Builder.Object] private readonly Grid stackInsertReport;
		[Builder.Object] private readonly Label lblNbLogs;
		[Builder.Object] private readonly SizeGroup sgDate;
		[Builder.Object] private readonly Stack stack;
		[Builder.Object] private readonly TreeView tvLogs;
		[Builder.Object] private readonly ListStore storeLogs;
		[Builder.Object] private readonly TextView txtviewLog;
		[Builder.Object] private readonly TextView txtviewRepport;

		[Builder.Object] private readonly Popover popOverDateSelection;

		/// <summary>
		/// Current date range, set by SetDateFilterValues, OnDateChanged and OnDaySelected; it is
		/// applied to the filter only while chkDate is active.
		/// </summary>
		private DateTime endDateTime;
		private DateTime startDateTime;

		public EmbeddedLogFileView() : this(BuilderHelper.CreateBuilder())
		{
		}

		/// <summary>
		/// Autoconnect must run first, because every [Builder.Object] field used below is still
		/// unset until it has bound them.
		/// </summary>
		private EmbeddedLogFileView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			BuilderHelper.Translate(this.stackInsertLogs);
			BuilderHelper.Translate(this.stackInsertReport);

			SetDateFilterValues();

			this.stack.AddTitled(this.stackInsertLogs, UIResources.gbLogs, UIResources.gbLogs);
			this.stack.AddTitled(this.stackInsertReport, UIResources.gbReport, UIResources.gbReport);

			// Column titles are looked up by position, so the tree view in the builder file must
			// keep date, version, type and message in that order.
			this.tvLogs.Columns[LOGS_TV_DATE].Title = UIResources.gbDate;
			this.tvLogs.Columns[LOGS_TV_VERSION].Title = UIResources.gbVersion;
			this.tvLogs.Columns[LOGS_TV_TYPE].Title = UIResources.gbType;
			this.tvLogs.Columns[LOGS_TV_MESSAGE].Title = UIResources.gbMessage;
			// Only the message column is ellipsized at its end; the full text appears in
			// txtviewLog when a row is selected.
			foreach (var cell in this.tvLogs.Columns[LOGS_TV_MESSAGE].Cells)
			{
				if (cell is CellRendererText cellRendererText)
					cellRendererText.Ellipsize = Pango.EllipsizeMode.End;
			}

			// These three boxes are unchecked before the first search, so the initial SearchLogs
			// ignores the date, message and version filters; the saved states come back only
			// afterwards in LoadOptions.
			this.chkDate.Active = false;
			this.chkMessage.Active = false;
			this.chkVersion.Active = false;

			this.butDateMax.Name = UIResources.gbEndDateOnly;
			this.butDateMin.Name = UIResources.gbStartDateOnly;

			// UpdateCbVersion reads versions out of storeLogs, so it has to follow SearchLogs,
			// which fills that store.
			this.SearchLogs();
			this.UpdateCbVersion();
			this.LoadOptions();
		}

		private void LoadOptions()
		{
			this.chkDate.Active = OptionManager.Options.LocalLogDateUsed;
			this.chkMessage.Active = OptionManager.Options.LocalLogMessageUsed;
			this.txtMessage.Text = OptionManager.Options.LocalLogMessage;
			this.chkVersion.Active = OptionManager.Options.LocalLogVersionUsed;
			this.chkInfo.Active = OptionManager.Options.LocalLogInfoUsed;
			this.chkError.Active = OptionManager.Options.LocalLogErrorUsed;
			this.chkErrorSilent.Active = OptionManager.Options.LocalLogErrorSilentUsed;

			// Clearing first keeps the entries from being added twice; the predicate marks the
			// entry equal to the saved DateFilter.
			this.storeTimeFrame.Clear();
			this.cbTimeFrame.PopulateLocalized<DateFilter>(value => value == OptionManager.Options.LocalLogDateFilter);
		}

		private void SaveOptions()
		{
			OptionManager.Options.LocalLogDateUsed = this.chkDate.Active;
			OptionManager.Options.LocalLogMessageUsed = this.chkMessage.Active;
			OptionManager.Options.LocalLogMessage = this.txtMessage.Text;
			OptionManager.Options.LocalLogVersionUsed = this.chkVersion.Active;
			OptionManager.Options.LocalLogInfoUsed = this.chkInfo.Active;
			OptionManager.Options.LocalLogErrorUsed = this.chkError.Active;
			OptionManager.Options.LocalLogErrorSilentUsed = this.chkErrorSilent.Active;

			// The version and time frame are written only when their combo has an active entry;
			// otherwise the previously saved values stay.
			if (this.cbVersion.GetActiveIter(out var iter))
				OptionManager.Options.LocalLogVersion = (string) this.storeVersion.GetValue(iter, COMBO_BOX_STRING);

			if (this.cbTimeFrame.GetActiveIter(out var iterTimeFrame))
				OptionManager.Options.LocalLogDateFilter = (DateFilter) this.storeTimeFrame.GetValue(iterTimeFrame, COMBO_BOX_ENUM);
		}

		/// <summary>
		/// Each type check box adds one LocalLogType to filter.Type, while message, date range and
		/// version are set only when their check box is on, and version also needs an active combo
		/// entry.
		/// </summary>
		private void SearchLogs()
		{
			var filter = new LocalLogFilter();

			if (this.chkError.Active)
				filter.Type.Add((int) LocalLogType.Error);

			if (this.chkErrorSilent.Active)
				filter.Type.Add((int) LocalLogType.SilentError);

			if (this.chkInfo.Active)
				filter.Type.Add((int) LocalLogType.Information);

			if (this.chkMessage.Active)
				filter.Message = this.txtMessage.Text;

			if (this.chkDate.Active)
			{
				filter.StartDate = this.startDateTime;
				filter.EndDate = this.endDateTime;
			}

			if (this.chkVersion.Active && this.cbVersion.GetActiveIter(out var iter))
				filter.Version = (string) this.storeVersion.GetValue(iter, COMBO_BOX_STRING);

			// The report is built from LocalLogManager.CreateReportText, not from this filtered
			// table, so it does not follow the filter.
			var dataTable = LocalLogManager.SelectLog(filter);

			this.UpdateTableView(dataTable);

			this.UpdateCount(dataTable.Rows.Count);

			this.SetControlStates();

			this.GenerateReport();
		}

		private void SetControlStates()
		{
			// Clean-up is enabled by the total log count in LocalLogManager, not by the number of
			// filtered rows shown.
			this.butCleanUp.Sensitive = LocalLogManager.LogsCount > 0;
		}

		private void GenerateReport()
		{
			var log = LocalLogManager.CreateReportText();

			var text = new StringBuilder();

			foreach (var str in log)
			{
				text.AppendLine(str);
			}

			this.txtviewRepport.Buffer.Text = text.ToString();
		}

		/// <summary>
		/// An empty list returns early, which leaves the version combo with its earlier entries.
		/// </summary>
		private void UpdateCbVersion()
		{
			if (!this.storeLogs.GetIterFirst(out var iter))
				return;

			this.storeVersion.Clear();
			var versions = new List<string>();

			do
			{
				var version = (string) this.storeLogs.GetValue(iter, LOGS_TV_VERSION);
				if (!versions.Contains(version))
					versions.Add(version);
			} while (this.storeLogs.IterNext(ref iter));

			// Sorting compares plain strings, so "1.10" comes before "1.9" because '1' is less
			// than '9' at the third character.
			versions.Sort();
			this.cbVersion.PopulateFromList(versions.ToArray(), value => OptionManager.Options.LocalLogVersion == value);
		}

		private void UpdateCount(int count)
		{
			this.lblNbLogs.Text = count + " " + UIResources.lblLogs;
		}

		private void UpdateTableView(DataTable table)
		{
			this.storeLogs.Clear();

			foreach (DataRow row in table.Rows)
			{
				var type = (LocalLogType) Convert.ToInt32(row.ItemArray[DATA_TYPE]);
				var date = (DateTime) row.ItemArray[DATA_DATE];

				// Splitting on each character of Environment.NewLine keeps only the first line, so
				// "Failed\nat step 2" is listed as "Failed".
				var partMessage = row.ItemArray[DATA_MESSAGE].ToString().Split(Environment.NewLine.ToCharArray())[0];

				// The last value is the DataRow itself, stored in the LOGS_TV_DATA column.
				this.storeLogs.AppendValues(date.ToShortDateString(), row.ItemArray[DATA_VERSION], LocalizationManager.TranslateEnum(type), partMessage, row);
			}
		}

		private void SetDateFilterValues()
		{
			// When the saved time frame gives no start or end bound (null), the current time is
			// used instead.
			this.startDateTime = OptionManager.Options.LocalLogDateFilter.GetStartDate() ?? DateTime.Now.ToLocalTime();
			this.butDateMin.Label = this.startDateTime.ToShortDateString();

			this.endDateTime = OptionManager.Options.LocalLogDateFilter.GetEndDate() ?? DateTime.Now.ToLocalTime();
			this.butDateMax.Label = this.endDateTime.ToShortDateString();
		}

		#region Events

		private void OnRowChanged(object sender, EventArgs args)
		{
			var selectedRows = this.tvLogs.Selection.GetSelectedRows(out var model);

			if (selectedRows == null || selectedRows.IsEmpty())
			{
				this.txtviewLog.Buffer.Text = string.Empty;

				return;
			}

			var iter = TreeIter.Zero;

			// When several rows are selected, iter ends on the last path, so the last selected
			// row's message is the one shown.
			foreach (var tp in selectedRows)
				model.GetIter(out iter, tp);

			var row = (DataRow) model.GetValue(iter, LOGS_TV_DATA);
			this.txtviewLog.Buffer.Text = row.ItemArray[DATA_MESSAGE].ToString();
		}

		/// <summary>
		/// Manual only enables the two date buttons and keeps the current dates; every other preset
		/// disables them and recomputes both dates from the preset.
		/// </summary>
		private void OnDateChanged(object sender, EventArgs args)
		{
			if (!this.cbTimeFrame.GetActiveIter(out var iter))
				return;

			var value = (DateFilter) this.storeTimeFrame.GetValue(iter, COMBO_BOX_ENUM);

			this.butDateMin.Sensitive = this.butDateMax.Sensitive = value == DateFilter.Manual;

			if (value == DateFilter.Manual)
				return;

			this.startDateTime = value.GetStartDate() ?? DateTime.Now.ToLocalTime();
			this.butDateMin.Label = this.startDateTime.ToShortDateString();

			this.endDateTime = value.GetEndDate() ?? DateTime.Now.ToLocalTime();
			this.butDateMax.Label = this.endDateTime.ToShortDateString();
		}

		private void OnMessageChecked(object sender, EventArgs args)
		{
			this.txtMessage.Sensitive = this.chkMessage.Active;
		}

		private void OnVersionChecked(object sender, EventArgs args)
		{
			this.cbVersion.Sensitive = this.chkVersion.Active;
		}

		/// <summary>
		/// Start and end share one calendar popover; RelativeTo records which button opened it, and
		/// OnDaySelected reads that back.
		/// </summary>
		private void OnStartDate(object sender, EventArgs args)
		{
			this.calDateSelection.Date = this.startDateTime;
			this.popOverDateSelection.RelativeTo = this.butDateMin;
			this.popOverDateSelection.Show();
		}

		private void OnEndDate(object sender, EventArgs args)
		{
			this.calDateSelection.Date = this.endDateTime;
			this.popOverDateSelection.RelativeTo = this.butDateMax;
			this.popOverDateSelection.Show();
		}

		private void OnDaySelected(object sender, EventArgs args)
		{
			// Any anchor other than butDateMax is treated as the start date.
			if (popOverDateSelection.RelativeTo == this.butDateMax)
			{
				this.endDateTime = this.calDateSelection.Date;
				this.butDateMax.Label = this.endDateTime.ToShortDateString();
			}
			else
			{
				this.startDateTime = this.calDateSelection.Date;
				this.butDateMin.Label = this.startDateTime.ToShortDateString();
			}

			this.popOverDateSelection.Hide();
		}

		/// <summary>
		/// The database id of each selected row is collected as a string for DeleteLogWindow; the
		/// list is searched again only when the window returns Ok.
		/// </summary>
		private void OnCleanUp(object sender, EventArgs args)
		{
			var ids = new List<string>();
			var rows = this.tvLogs.Selection.GetSelectedRows(out var model);
			foreach (var tp in rows)
			{
				if (!model.GetIter(out var iter, tp))
					continue;

				var row = (DataRow) model.GetValue(iter, LOGS_TV_DATA);
				ids.Add(Convert.ToInt32(row.ItemArray[DATA_ID]).ToString());
			}

			var window = new DeleteLogWindow(ids);
			if (window.Run() == (int) ResponseType.Ok)
				this.SearchLogs();
			window.Destroy();
		}

		/// <summary>
		/// The search runs before the settings are saved, so the saved options match what is
		/// displayed.
		/// </summary>
		private void OnSearch(object sender, EventArgs args)
		{
			this.SearchLogs();
			this.SaveOptions();
		}

		private void OnSendToSupport(object sender, EventArgs args)
		{
			// What gets sent is the generated report.
			var body = this.txtviewRepport.Buffer.Text;

			if (RDMOManager.SendSupportMessage(MsgResources.ApplicationLogsReport, body))
				UIManager.ShowMessage(MsgResources.YourApplicationLogsReportWasSentToUsThankYou);
		}

		private void OnSave(object sender, EventArgs args)
		{
			var filters = FilterConsts.LOG_FILTER;
			// The suggested name is the log file's base name plus today's formatted date plus its
			// extension, and the single FileFilter gets one "*.ext" pattern per entry of
			// LOG_FILTER.
			var fileChooser = new FileChooserDialog(string.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Save, UIResources.lblCancel, ResponseType.Cancel, UIResources.lblSave, ResponseType.Accept)
			{
				Filter = new FileFilter(),
				CurrentName = FileUtils.GetFileNameWithoutExtension(FileManager.LogFileName) + FormatManager.FormatDate(DateTime.Today, false) + FileUtils.GetExtension(FileManager.LogFileName)
			};
			Array.ForEach(filters, ext => { fileChooser.Filter.AddPattern("*." + ext); });
			
			if (fileChooser.Run() == (int)ResponseType.Accept && !string.IsNullOrEmpty(fileChooser.Filename))
			{
				var fileName = fileChooser.File.Path;

				// The check ignores case, so "report.LOG" is kept as is, while "report" becomes
				// "report.log".
				if (!fileName.EndsWith(".log", true, null))
					fileName += ".log";
				
				// The report is written, not the selected entry, and RemoveEmptyEntries drops its
				// blank lines.
				System.IO.File.WriteAllLines(fileName, this.txtviewRepport.Buffer.Text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
			}
			fileChooser.Destroy();
		}

		private void OnCopy(object sender, EventArgs args)
		{
			// Copies the full message of the selected entry, as shown in txtviewLog.
			ClipboardManager.SetText(this.txtviewLog.Buffer.Text);
		}

		private void OnRefresh(object sender, EventArgs args)
		{
			// Only the report is rebuilt; the log list is not queried again.
			this.GenerateReport();
		}

		private void OnDeleteAll(object sender, EventArgs args)
		{
			if (!UIService.ShowConfirmationMessage(MsgResources.DoYouReallyWantToDeleteSelectedLogs))
				return;

			// SearchLogs afterwards refreshes the list, count, clean-up state and report.
			LocalLogManager.DeleteAllLogs();
			this.SearchLogs();
		}

		private void OnShowInFolder(object sender, EventArgs args)
		{
			// xdg-open is given the folder of the log file in double quotes, with any quote inside
			// the path escaped; a null folder becomes an empty argument.
			var info = new ProcessStartInfo
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				FileName = "xdg-open",
				Arguments = "\"" + (System.IO.Path.GetDirectoryName(FileManager.LogFileName) ?? string.Empty).Replace("\"", "\\\"") + "\"",
			};
			new Process { StartInfo = info }.Start();
		}

		private void SetDateWidgetSensitivity(Widget widget)
		{
			widget.Sensitive = this.chkDate.Active;
		}
		#endregion
	}
}
