/*
 * Registers ControlUp as a connection type: the connector descriptor adds nothing to its base, and
 * the type descriptor sets name, type value and icon, allowing external and built-in opening but
 * not embedded opening or overrides.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class ControlUpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
	{
	}

	public class ControlUpConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public ControlUpConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_ControlUp, Daldevel.RemoteDesktopManager.ConnectionType.ControlUp, SvgNames.ControlUp)
		{
			SupportExternal = true;
			SupportEmbedded = false;
			SupportBuiltIn = true;
			SupportConnectionOverrides = false;
		}
	}
}
