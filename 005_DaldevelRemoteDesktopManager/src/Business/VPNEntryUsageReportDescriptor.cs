/*
 * Builds an HTML report listing each VPN entry with a table of the entries linked to it. GetData
 * gathers VPN entries together with existing sessions exposed as VPNs. Generate renders one title
 * row and one icon-and-name table per entry.
 */
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class VPNEntryUsageReportDescriptor : ReportDescriptor
	{
		public VPNEntryUsageReportDescriptor()
		{
			ReportID = new System.Guid("{DCB8FA7F-92E0-437E-85F2-8D80F21A683B}");
			ReportType = ReportType.VPNEntryUsage;
			base.Name = BusinessResources.ReportType_VPNEntryUsage;
			base.SvgName = SvgNames.VPN;
			base.Category = ReportCategory.VPN;
		}

		protected override ReportResult Generate(object data, ReportParameterInfo parameter)
		{
			if (data == null)
			{
				return new ReportResult(this, null, parameter);
			}

			System.Collections.Generic.List<Connection> connections = (System.Collections.Generic.List<Connection>) data;

			StringBuilder report = new StringBuilder();

			HtmlHeader(report, Title, ReportID);

			WriteTitleSection(report);

			HtmlExportService.WriteItemContentStart("Header" + ApplicationManager.Descriptor.ApplicationTag, report);

			// GetRowTable is called for every VPN, even one with no linked entries. The first
			// column has an empty header and holds the linked entry's icon.
			foreach (Connection connection in connections)
			{
				report.Append(HtmlExportService.GetRow(HtmlExportService.GetRowLabel(connection.Name, "title", "")))
					.Append(HtmlExportService.GetRowTable(new[]
					{
						string.Empty, 
						UIResources.lblEntry
					}, EngineCurrencyManager.DataSourceEngine.FindVPNLinkedConnections(connection).Select(linkedConnection => new[]
					{
						HtmlExportService.GetImageFromConnection(linkedConnection),
						"<span class=\"data-section--label\">" + linkedConnection.NameFull + "</span>"
					}).ToArray(), true));
			}

			HtmlExportService.WriteItemContentEnd(report);

			HtmlFooter(report);

			return new ReportResult(this, report.ToString(), parameter);
		}

		/// <summary>
		/// Concat places real VPNs before existing sessions, so when both share an ID, First keeps
		/// the VPN entry. The result is then sorted by group path and then by expanded name.
		/// </summary>
		protected override object GetData(ReportParameterInfo parameter)
		{
			// Need to handle Connections that have the same ID and same name (Hoststart entries and Existing session entries)

			return EngineCurrencyManager.CurrentUIEngine.VPNs
				.Concat(EngineCurrencyManager.CurrentUIEngine.ExistingSessionAsVPNs)
				.GroupBy(connection => connection.ID)
				.Select(connection => connection.First())
				.OrderBy(connection => connection.GroupMain)
				.ThenBy(connection => connection.NameExpanded)
				.ToList();
		}
	}
}
