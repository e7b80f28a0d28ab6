/*
 * Renders a port forwarding entry as HTML and always opens it embedded. ExportToHtml writes two
 * consecutive sections into one builder: first the host row, then a three-column table of mode,
 * source and destination with one row per port forward on the connection's terminal settings.
 */
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public class NativePortForwardConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
		public override string ExportToHtml(Connection connection, HtmlExportParameters parameters)
		{
			// Null parameters give the empty string before anything is written.
			if (parameters == null)
			{
				return string.Empty;
			}

			StringBuilder viewSysInfo = new StringBuilder();

			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentStart(HtmlStyleName, viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteRow("Host", UIResources.lblHost, Kernel.ConnectionTypeService.GetHost(connection), viewSysInfo);
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentEnd(viewSysInfo);

			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentStart(HtmlStyleName, viewSysInfo);
			// Each cell is HTML-encoded, and source and destination are formatted host:port, so
			// Source localhost with SourcePort 8080 gives localhost:8080. A SOCKS5 forward shows
			// an empty destination cell.
			viewSysInfo.Append(Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.GetRowTable(new string[] { UIResources.gbMode, UIResources.gbSource, UIResources.gbDestination },
				connection.Terminal.PortForwards.Select(portforward => new string[] {
									HtmlUtils.HtmlEncode(LocalizationService.GetEnumText<PortForwardMode>(portforward.Mode)),
									HtmlUtils.HtmlEncode(string.Format("{0}:{1}", portforward.Source ,portforward.SourcePort)),
									HtmlUtils.HtmlEncode(portforward.Mode == PortForwardMode.SOCKS5 ? string.Empty : string.Format("{0}:{1}", portforward.Destination ,portforward.DestinationPort))
				}).ToArray(),
				false));
			Daldevel.RemoteDesktopManager.Kernel.Kernel.HtmlExportService.WriteItemContentEnd(viewSysInfo);

			return viewSysInfo.ToString();
		}
		protected override Connectors.BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
		{
			// Always embedded, regardless of the connection's settings or the requested open mode.
			return connectorFactory.ConnectorForConnectionTypeDescriptor(Descriptor, true);
		}
	}
}
