/*
 * Builds an HTML report of connection log entries, with one table row of sixteen columns per
 * entry. IsVisible shows the report only when the data source is ready and online, grants the
 * view-logs right and supports security groups. GetData returns null, and Generate returns a
 * result with no content for null data. Otherwise Generate expects a SortableBindingList of
 * ConnectionLogEntity.
 */
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SharedConnectionLogReportDescriptor : ReportDescriptor
	{
		public SharedConnectionLogReportDescriptor()
		{
			ReportID = new System.Guid("{4CBD2641-EDFE-4D19-BD64-236FE246FDB4}");
			ReportType = ReportType.Log;
			base.Name = BusinessResources.ReportType_SharedConnectionLog;
			base.SvgName = SvgNames.SharedLog;
			base.Category = ReportCategory.General;

			ExportInvisibleColumns = true;
			IsSecuritySupported = true;
			CssName = "ReportAutoWrapCss";
		}

		public SortableBindingList<ConnectionLogEntity> dataTable { get; set; }

		public override bool IsVisible
		{
			get
			{
				// The checks short-circuit in order, so DataSource and Security are tested for
				// null before their members are read.
				return ConnectionManager.IsReady
					&& !OfflineManager.IsOffline
					&& SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ViewLogs)
					&& ConnectionManager.DataSource != null
					&& ConnectionManager.DataSource.Security != null
					&& ConnectionManager.DataSource.Security.IsSupported
					&& ConnectionManager.DataSource.Security.IsSecurityGroupSupported;
			}
		}

		/// <summary>
		/// Only its DateKind is read here; it is passed to every value formatter in Generate.
		/// </summary>
		private LogFilter logFilter = new LogFilter();

		protected override ReportResult Generate(object data, ReportParameterInfo parameter)
		{
			if (data == null)
			{
				return new ReportResult(this, null, parameter);
			}

			// Data of any other type makes this cast throw InvalidCastException.
			SortableBindingList<ConnectionLogEntity> logs = (SortableBindingList<ConnectionLogEntity>)data;
			
			StringBuilder report = new StringBuilder();

			HtmlHeader(report, this.Title, ReportID);

			WriteTitleSection(report);

			HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, report);

			// The order must match the sixteen values built for each row below, since a header and
			// its value share a position.
			string[] headers =
			{
				UIResources.lblFolder, UIResources.lblConnection, UIResources.gbVault, UIResources.lblMessage, UIResources.gbLogDate, UIResources.gbEndDate, UIResources.gbActiveTime, 
				UIResources.gbDuration, UIResources.gbUserName, UIResources.gbDatabaseUsername, UIResources.gbTicketNumber, UIResources.gbMachine, UIResources.gbConnectionType, 
				UIResources.gbOnOpenComment, UIResources.gbOnCloseComment, UIResources.gbConnectionLogID
			};

			// Each entry becomes an array of strings that LogManager.GetLogPropertyToString
			// formats by property name; the folder column gets a leading backslash.
			report.Append(HtmlExportService.GetRowTable(headers, logs.Select(row => new[]
			{
				"\\" + LogManager.GetLogPropertyToString(row, "GroupName", logFilter.DateKind), // folder name
				LogManager.GetLogPropertyToString(row, "ConnectionName", logFilter.DateKind), // connection name
				LogManager.GetLogPropertyToString(row, "RepositoryName", logFilter.DateKind), // repository
				LogManager.GetLogPropertyToString(row, "Message", logFilter.DateKind), // message
				LogManager.GetLogPropertyToString(row, "StartDateTime", logFilter.DateKind), // start date time
				LogManager.GetLogPropertyToString(row, "EndDateTime", logFilter.DateKind), // end time
				LogManager.GetLogPropertyToString(row, "ActiveTime", logFilter.DateKind), // Active Time
				LogManager.GetLogPropertyToString(row, "Duration", logFilter.DateKind), // Duration
				LogManager.GetLogPropertyToString(row, "Username", logFilter.DateKind), // Username
				LogManager.GetLogPropertyToString(row, "LoggedUserName", logFilter.DateKind), // Logged User Name
				LogManager.GetLogPropertyToString(row, "TicketNumber", logFilter.DateKind), // Ticket Number
				LogManager.GetLogPropertyToString(row, "MachineName", logFilter.DateKind), // Machine
				LogManager.GetLogPropertyToString(row, "ConnectionTypeName", logFilter.DateKind), // Connection Type
				LogManager.GetLogPropertyToString(row, "Prompt", logFilter.DateKind), // On Open Comment
				LogManager.GetLogPropertyToString(row, "ClosePrompt", logFilter.DateKind), // On Close Comment
				LogManager.GetLogPropertyToString(row, "ID", logFilter.DateKind) // Session Log ID
			}).ToArray(), true));

			HtmlExportService.WriteItemContentEnd(report);

			HtmlFooter(report);

			return new ReportResult(this, report.ToString(), parameter);
		}

		protected override object GetData(ReportParameterInfo parameter)
		{
			return null;
		}

		/// <summary>
		/// Administrators pass at once. Otherwise the row's ConnectionID must be non-empty, and it
		/// must resolve to a connection in the data source engine; a DBNull value converts to an
		/// empty string and fails.
		/// </summary>
		bool HasAccess(System.Data.DataRow dataRow)
		{
			if (SecurityManager.IsAdministrator)
				return true;


			string id = dataRow["ConnectionID"].ToString();
			if (string.IsNullOrEmpty(id))
				return false;

			return EngineCurrencyManager.DataSourceEngine.FindConnection(id) != null;
		}
	}
}
