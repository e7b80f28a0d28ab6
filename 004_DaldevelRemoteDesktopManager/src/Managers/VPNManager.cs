/*
 * Keeps a registry of VPN type descriptors and their openers, and sends each open, close and
 * status query to the first entry matching the VPN's application and subtype. Opening does several
 * things in order. It prepares credentials and an optional random port, then calls the opener. For
 * a newly opened tunnel it may take the data source offline, record group membership, wait for the
 * tunnel and start a per-minute auto-close timer. Connections that share a VPN group name share
 * one counted entry, so closing reaches the opener only for the last user or a forced close. All
 * registries are static lists shared by every caller and by the auto-close timer callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.VPNOpeners;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using Daldevel.RemoteDesktopManager.Kernel;
using RemoteDesktopManager.AddOn;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class VPNManager
	{
		/// <summary>
		/// Registration order matters. Find returns the first descriptor whose application and
		/// subtype match, so an earlier entry hides any later one with the same pair.
		/// </summary>
		private static readonly System.Collections.Generic.List<Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor> descriptors;
		/// <summary>
		/// Filled alongside descriptors, but only with the non-null results of CreateOpener. It can
		/// therefore hold fewer entries than descriptors, and a type without an opener cannot be
		/// opened or closed here.
		/// </summary>
		private static readonly System.Collections.Generic.List<Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener> openers;
		/// <summary>
		/// Holds one entry per opening whose CloseConnectionAfterTime is above zero. Entries leave
		/// when the VPN closes or the user cancels the auto-close prompt.
		/// </summary>
		private static readonly System.Collections.Generic.List<VPNManager.VPNAutoCloseTimerInfo> vpnAutoCloseTimerInfoList;
		/// <summary>
		/// Holds at most one entry per group name. AddVpnGroupInfo creates it and CloseVPN removes
		/// it when the last user closes.
		/// </summary>
		private static readonly System.Collections.Generic.List<VPNManager.VPNGroupInfo> vpnGroupInfos;
		/// <summary>
		/// Nesting depth for BeginUpdate and EndUpdate; EndUpdate keeps it from going below zero.
		/// </summary>
		private static int beginUpdate;
		private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Guid, Daldevel.RemoteDesktopManager.Business.Connection>> openedVpnConnectionsWithLinkedDataSourceIDs;
		private static System.Collections.Generic.List<System.Guid> vpnOpenedOnFirstConnectDataSourceIDs;
		
		/// <summary>
		/// Runs once before first use and registers the built-in VPN types in this fixed order,
		/// which decides Find precedence. Add-on types come later through RegisterAddOn.
		/// </summary>
		static VPNManager()
		{
			descriptors = new System.Collections.Generic.List<Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor>();
			openers = new System.Collections.Generic.List<Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener>();
			vpnAutoCloseTimerInfoList = new System.Collections.Generic.List<VPNManager.VPNAutoCloseTimerInfo>();
			vpnGroupInfos = new System.Collections.Generic.List<VPNManager.VPNGroupInfo>();
			openedVpnConnectionsWithLinkedDataSourceIDs = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Guid, Daldevel.RemoteDesktopManager.Business.Connection>>();
			vpnOpenedOnFirstConnectDataSourceIDs = new System.Collections.Generic.List<System.Guid>();
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.ExistingSessionVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.ExistingGatewayVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.JumpHostVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.ExistingSSHVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.ExistingProxyTunnelVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.MicrosoftVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.CustomVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.CiscoVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.SonicWallVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.AppleVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.NativeSshVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.ProxyTunnelVPNTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNLinkTypeDescriptor());
			VPNManager.RegisterDescriptor(new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.WaykBastionVPNTypeDescriptor());
		}
		
		public static Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor[] Descriptors
		{
			get
			{
				// Returns a snapshot array, so callers cannot add to or remove from the registry
				// through it.
				return VPNManager.descriptors.ToArray();
			}
		}
		
		public static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Guid, Daldevel.RemoteDesktopManager.Business.Connection>> OpenedVpnConnectionsWithLinkedDataSourceIDs
		{
			get
			{
				return VPNManager.openedVpnConnectionsWithLinkedDataSourceIDs;
			}
			set
			{
				VPNManager.openedVpnConnectionsWithLinkedDataSourceIDs = value;
			}
		}
		
		public static System.Collections.Generic.List<System.Guid> VpnOpenedOnFirstConnectDataSourceIDs
		{
			get
			{
				return VPNManager.vpnOpenedOnFirstConnectDataSourceIDs;
			}
			set
			{
				VPNManager.vpnOpenedOnFirstConnectDataSourceIDs = value;
			}
		}
		
		/// <summary>
		/// Joins a connection to a VPN group that is already open instead of opening a new tunnel.
		/// The group's count grows by one and the result of the first opening is returned. Returns
		/// null when the connection has no group name or no open group of that name exists. Each
		/// non-null return is counted, so it takes one CloseVPN to release it.
		/// </summary>
		public static Daldevel.RemoteDesktopManager.Business.VpnResult AddVPNGroupInfoAfterPing(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			Daldevel.RemoteDesktopManager.Business.VpnResult result;
			if (connection == null || string.IsNullOrEmpty(connection.VPN.VPNGroupName))
			{
				result = null;
			}
			else
			{
				VPNManager.VPNGroupInfo vpnGroupInfo = VPNManager.GetVpnGroupInfo(connection.VPN.VPNGroupName);
				if (vpnGroupInfo == null)
				{
					result = null;
				}
				else
				{
					vpnGroupInfo.Count++;
					result = vpnGroupInfo.VpnResult;
				}
			}
			return result;
		}

		/// <summary>
		/// Replaces the connection's VPN with a clone from each inherited group whose mode is
		/// neither Default nor Inherited. When several groups qualify, the last one in the order
		/// from GetInheritedGroups wins; when none do, the connection keeps its own settings.
		/// </summary>
		public static void ApplyInheritedVPN(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			Connection[] inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, true);
			foreach (Connection current in inheritedGroups)
			{
				if (current.VPN.Mode != Daldevel.RemoteDesktopManager.VPNMode.Default && current.VPN.Mode != Daldevel.RemoteDesktopManager.VPNMode.Inherited)
				{
					connection.VPN = current.VPN.Clone();
				}
			}
		}

		public static void BeginUpdate()
		{
			VPNManager.beginUpdate++;
		}
		
		/// <summary>
		/// Closes the connection's VPN through its opener and undoes the bookkeeping OpenVPN set
		/// up. With a group name and no forceClose, it only decrements the shared count while more
		/// than one user remains, and returns true without touching the tunnel. For example, two
		/// connections in group X give Count 2: the first close drops it to 1, and the second
		/// removes the group and really closes. A missing group entry without forceClose is also
		/// reported as success.
		/// </summary>
		public static bool CloseVPN(Daldevel.RemoteDesktopManager.Business.Connection connection, bool forceClose = false)
		{
			bool result;
			if (connection == null)
			{
				result = false;
			}
			else
			{
			    Daldevel.RemoteDesktopManager.Business.VPNConnection vpnConnection = connection.VPN;
				if (!string.IsNullOrEmpty(vpnConnection.VPNGroupName))
				{
					VPNManager.VPNGroupInfo vpnGroupInfo = VPNManager.GetVpnGroupInfo(vpnConnection.VPNGroupName);
					if (vpnGroupInfo == null && !forceClose)
					{
						result = true;
						return result;
					}
					if (vpnGroupInfo != null && vpnGroupInfo.Count > 1 && !forceClose)
					{
						vpnGroupInfo.Count--;
						result = true;
						return result;
					}
					// Reached for the last user or a forced close. The group entry is removed
					// before the opener is called, so it is gone even if the close then fails.
					VPNManager.vpnGroupInfos.Remove(vpnGroupInfo);
				}
				// With no opener registered for this application and subtype, nothing can be
				// closed and false is returned.
				Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener vpnOpener = VPNManager.FindOpener(vpnConnection.Application, vpnConnection.ApplicationSubType);
				if (vpnOpener == null)
				{
					result = false;
				}
				else
				{
					VPNManager.BeforeVpnClose(connection);
					bool closed = vpnOpener.Close(vpnConnection.VPNName, connection);
					if (closed)
					{
						LogManager.LogVPNClosed(connection, connection);
						// Walks backwards so that removing an entry does not skip the next one.
						// Every timer belonging to this connection is stopped and disposed.
						for (int i = VPNManager.vpnAutoCloseTimerInfoList.Count - 1; i >= 0; i--)
						{
							VPNManager.VPNAutoCloseTimerInfo item = VPNManager.vpnAutoCloseTimerInfoList[i];
							if (item.VPNConnection.ID == connection.ID)
							{
								VPNManager.vpnAutoCloseTimerInfoList.Remove(item);
								item.Clear();
							}
						}
						if (OfflineManager.IsOffline && vpnConnection.GoOnlineOnDisconnect)
						{
						    // Waits GoOnlineOnDisconnectDelay seconds (times 1000 for
						    // milliseconds, so 5 gives 5000 ms) without blocking this call.
						    // GoOnline then runs in the task continuation.
						    Task.Delay(vpnConnection.GoOnlineOnDisconnectDelay * 1000).ContinueWith(x => OfflineManager.GoOnline() );
						}
						VPNManager.AfterVpnClose(connection);
					}
					result = closed;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Uses the same group counting and timer cleanup as the connection overload. Here the
		/// opener and tunnel name come from an earlier open result, and the log entry and timer
		/// match use its Owner. Going back online happens at once, with no delay.
		/// </summary>
		public static bool CloseVPN(Daldevel.RemoteDesktopManager.Business.VpnResult vpnResult, bool forceClose = false)
		{
			Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener vpnOpener = VPNManager.FindOpener(vpnResult.Application, vpnResult.ApplicationSubType);
			bool result;
			if (vpnOpener == null)
			{
				result = false;
			}
			else
			{
			    Daldevel.RemoteDesktopManager.Business.Connection connection = vpnResult.VPNConnection;
				if (connection != null && !string.IsNullOrEmpty(connection.VPN.VPNGroupName))
				{
					VPNManager.VPNGroupInfo vpnGroupInfo = VPNManager.GetVpnGroupInfo(connection.VPN.VPNGroupName);
					if (vpnGroupInfo == null && !forceClose)
					{
						result = true;
						return result;
					}
					if (vpnGroupInfo != null && vpnGroupInfo.Count > 1 && !forceClose)
					{
						vpnGroupInfo.Count--;
						result = true;
						return result;
					}
					VPNManager.vpnGroupInfos.Remove(vpnGroupInfo);
				}
				VPNManager.BeforeVpnClose(connection);
				bool closed = vpnOpener.Close(vpnResult.Name, connection);
				if (closed)
				{
					LogManager.LogVPNClosed(vpnResult.Owner, connection);
					for (int i = VPNManager.vpnAutoCloseTimerInfoList.Count - 1; i >= 0; i--)
					{
						VPNManager.VPNAutoCloseTimerInfo item = VPNManager.vpnAutoCloseTimerInfoList[i];
						if (connection != null && item.VPNConnection.ID == vpnResult.Owner.ID)
						{
							VPNManager.vpnAutoCloseTimerInfoList.Remove(item);
							item.Clear();
						}
					}
					if (OfflineManager.IsOffline && connection != null && connection.VPN.GoOnlineOnDisconnect)
					{
						OfflineManager.GoOnline();
					}
				}
				VPNManager.AfterVpnClose(connection);
				result = closed;
			}
			return result;
		}
		
		/// <summary>
		/// Decrements the BeginUpdate depth and clamps it at zero, so an extra EndUpdate cannot
		/// drive the counter negative.
		/// </summary>
		public static void EndUpdate()
		{
			VPNManager.beginUpdate--;
			if (VPNManager.beginUpdate < 1)
			{
				VPNManager.beginUpdate = 0;
			}
		}
		
		/// <summary>
		/// Linear search for the first descriptor with the same application. Subtypes are compared
		/// with null treated as empty, so a null and an empty subtype match, but the comparison
		/// stays case-sensitive. Returns null when nothing matches.
		/// </summary>
		public static Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor Find(Daldevel.RemoteDesktopManager.VPNApplication vpnApplication, string applicationSubType)
		{
			Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor result;
			foreach (Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor current in VPNManager.descriptors)
			{
				if (current.Application == vpnApplication && StringUtils.NullToEmpty(current.ApplicationSubType) == StringUtils.NullToEmpty(applicationSubType))
				{
					result = current;
					return result;
				}
			}
			result = null;
			return result;
		}
		
		/// <summary>
		/// Collects each non-empty group name once, in first-seen order, with case-sensitive
		/// comparison. For example, names X, empty, X, Y give [X, Y]. Null or empty input gives an
		/// empty array.
		/// </summary>
		public static string[] GetAllVPNGroupName(Daldevel.RemoteDesktopManager.Business.Connection[] connections)
		{
			string[] result;
			if (ArrayUtils.IsNullOrEmpty(connections))
			{
				result = new string[0];
			}
			else
			{
				System.Collections.Generic.List<string> groupNames = new System.Collections.Generic.List<string>();
				foreach (Daldevel.RemoteDesktopManager.Business.Connection connection in connections)
				{
					string vpnGroupName = connection.VPN.VPNGroupName;
					if (!string.IsNullOrEmpty(vpnGroupName) && !groupNames.Exists((string s) => s == vpnGroupName))
					{
						groupNames.Add(vpnGroupName);
					}
				}
				result = groupNames.ToArray();
			}
			return result;
		}
		
		public static Daldevel.RemoteDesktopManager.Business.OpenedConnection[] GetOpenedConnections()
		{
			System.Collections.Generic.List<Daldevel.RemoteDesktopManager.Business.OpenedConnection> allOpenedConnections = new System.Collections.Generic.List<Daldevel.RemoteDesktopManager.Business.OpenedConnection>();
			// Iterates over a copy, so a change to the registry during descriptor calls does not
			// break the loop. Descriptors that return null or empty arrays add nothing.
			foreach (Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor descriptor in VPNManager.descriptors.ToArray())
			{
				Daldevel.RemoteDesktopManager.Business.OpenedConnection[] openedConnections = descriptor.GetOpenedConnections();
				if (!ArrayUtils.IsNullOrEmpty(openedConnections))
				{
					allOpenedConnections.AddRange(openedConnections);
				}
			}
			return allOpenedConnections.ToArray();
		}
		
		/// <summary>
		/// A type counts as excluded if the global options exclude its TypeID, or if a data source
		/// is loaded and its settings exclude it. The global check runs first.
		/// </summary>
		public static bool IsExcludedType(Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor descriptor)
		{
			bool result;
			if (OptionManager.Options.IsExludedType(descriptor.TypeID))
			{
				result = true;
			}
			else
			{
				if (ConnectionManager.DataSourceSettings != null)
				{
					if (ConnectionManager.DataSourceSettings.IsExludedType(descriptor.TypeID))
					{
						result = true;
						return result;
					}
				}
				result = false;
			}
			return result;
		}
		
		public static bool IsLinkableVPN(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			return connection != null && ConnectionTypeManager.SupportLinkableVPN(connection);
		}
		
		/// <summary>
		/// Returns false when no descriptor is registered for the VPN type; otherwise the
		/// descriptor decides.
		/// </summary>
		public static bool IsOpened(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor descriptor = VPNManager.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
			bool result;
			if (descriptor == null)
			{
				result = false;
			}
			else
			{
				result = descriptor.IsOpened(connection);
			}
			return result;
		}
		
		/// <summary>
		/// A VPN type is supported only if a descriptor is registered for it and SupportService
		/// accepts that descriptor.
		/// </summary>
		public static bool IsSupported(Daldevel.RemoteDesktopManager.Business.VPNConnection connection)
		{
			VPNTypeDescriptor descriptor = VPNManager.Find(connection.Application, connection.ApplicationSubType);
			return descriptor != null && SupportService.IsSupported(descriptor);
		}

		public static bool IsSupported(VPNApplication type, string subType)
		{
			VPNTypeDescriptor descriptor = VPNManager.Find(type, subType);
			return descriptor != null && SupportService.IsSupported(descriptor);
		}

		/// <summary>
		/// Main open path. Credentials for the VPN are resolved first, and the dynamic port is
		/// chosen before Open, so the opener already sees the rewritten port. A result that is not
		/// opened or is already Ready comes back as it is. Such a result gets no offline switch,
		/// logging, group tracking, waiting, auto-close timer or dynamic port values. Returns null
		/// when no opener is registered or the opener returns null.
		/// </summary>
		public static Daldevel.RemoteDesktopManager.Business.VpnResult OpenVPN(Daldevel.RemoteDesktopManager.Business.Connection connection, Daldevel.RemoteDesktopManager.Business.OpenConnectionParameter parameter = null)
		{
			Daldevel.RemoteDesktopManager.Business.VPNConnection vpnConnection = connection.VPN;
			CredentialTypeManager.PrepareCredentials(connection, connection.VPN.VPNCredentialConnectionID, Daldevel.RemoteDesktopManager.CredentialRepositoryDestination.Connection, connection.VPN.PrivateVaultSearchString, Daldevel.RemoteDesktopManager.CredentialResolveMode.All);
			LogManager.LogDebug("OpenVPN: Finding Opener");
            Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener vpnOpener = VPNManager.FindOpener(vpnConnection.Application, vpnConnection.ApplicationSubType);
			Daldevel.RemoteDesktopManager.Business.VpnResult result;
			if (vpnOpener == null)
			{
				LogManager.LogDebug("OpenVPN: Opener is Null");
				result = null;
			}
			else
			{
				LogManager.LogDebug("OpenVPN: Preparing Dynamic Port");
				DefaultBoolean forceLocalhost = Daldevel.RemoteDesktopManager.DefaultBoolean.False;
				int dynamicPort = VPNManager.PrepareDynamicPort(connection, vpnConnection, ref forceLocalhost);
			    LogManager.LogDebug("OpenVPN: vpnOpener.Open");
				Daldevel.RemoteDesktopManager.Business.VpnResult vpnResult = vpnOpener.Open(connection, parameter);
				if (vpnResult != null)
				{
					LogManager.LogDebug("OpenVPN: Result is Not Null");
					if (!vpnResult.Opened || vpnResult.Ready)
					{
						LogManager.LogDebug("OpenVPN: Result is not opened or is ready");
						result = vpnResult;
						return result;
					}
					if (vpnConnection.GoOfflineOnConnect)
					{
						LogManager.LogDebug("OpenVPN: Going offline on connect");
						OfflineManager.GoOffline(ConnectionManager.DataSource, true);
						LogManager.LogDebug("OpenVPN: Gone offline");
					}
					LogManager.LogVPNOpened(connection);
					// Counts this connection into its group, so that closing another member later
					// does not tear the tunnel down while this one still uses it.
					if (!string.IsNullOrEmpty(vpnConnection.VPNGroupName))
					{
						VPNManager.AddVpnGroupInfo(connection, vpnResult);
					}
					LogManager.LogDebug("OpenVPN: Calling AfterVPNOpen");
					// May block for the configured wait before the result is returned.
					VPNManager.AfterVpnOpen(connection);
					// Starts one timer per opening; its tick compares elapsed minutes with
					// CloseConnectionAfterTime.
					if (vpnConnection.CloseConnectionAfterTime > 0)
					{
						VPNManager.VPNAutoCloseTimerInfo item = new VPNManager.VPNAutoCloseTimerInfo(connection);
						VPNManager.vpnAutoCloseTimerInfoList.Add(item);
						item.Start();
					}
					// A value of -1 here means no dynamic port was assigned.
					vpnResult.DynamicPort = dynamicPort;
					vpnResult.ForceLocalhost = forceLocalhost;
				}
				LogManager.LogDebug("OpenVPN: Returning result");
				result = vpnResult;
			}
			return result;
		}
		
		/// <summary>
		/// Wraps the add-on in a descriptor and registers it after the built-in types, so it wins
		/// Find only for an application and subtype pair that no earlier type claims. A null add-on
		/// or an empty AddOnID is ignored.
		/// </summary>
		public static void RegisterAddOn(IVPNAddOn vpnAddOn, bool isAddOn)
		{
			if (vpnAddOn != null && vpnAddOn.AddOnID != Guid.Empty)
			{
				Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.AddOnVPNTypeDescriptor descriptor = new Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.AddOnVPNTypeDescriptor(vpnAddOn);
				descriptor.IsAddOn = isAddOn;
				VPNManager.RegisterDescriptor(descriptor);
			}
		}
		
		/// <summary>
		/// Takes milliseconds and passes whole seconds, truncating: 5500 becomes 5 and 999 becomes
		/// 0.
		/// </summary>
		public static void ShowWaitVPN(int waitTime, string customMessage = null)
		{
			UIService.ShowWaitingForVPN(waitTime / 1000, customMessage);
		}
		
		/// <summary>
		/// Returns false when no descriptor is registered for the type.
		/// </summary>
		public static bool SupportCredentials(Daldevel.RemoteDesktopManager.VPNApplication vpnApplication, string applicationSubType)
		{
			Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor descriptor = VPNManager.Find(vpnApplication, applicationSubType);
			bool result;
			if (descriptor == null)
			{
				result = false;
			}
			else
			{
				result = descriptor.SupportCredentials;
			}
			return result;
		}
		
		/// <summary>
		/// Starts from the connection's own online parameters. A custom ping host replaces the
		/// host, and a custom port above zero both replaces the port and switches the method to a
		/// port check. The packet count always comes from the global VPN option. A null connection
		/// gives null.
		/// </summary>
		public static Daldevel.RemoteDesktopManager.Business.IsOnlineParameter ToVPNIsOnlineParameter(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			Daldevel.RemoteDesktopManager.Business.IsOnlineParameter result;
			if (connection == null)
			{
				result = null;
			}
			else
			{
				Daldevel.RemoteDesktopManager.Business.IsOnlineParameter isOnlineParameter = connection.ToIsOnlineParameter();
				if (!string.IsNullOrEmpty(connection.VPN.PingCustomHost))
				{
					isOnlineParameter.Host = connection.VPN.PingCustomHost;
				}
				if (connection.VPN.PingCustomPort > 0)
				{
					isOnlineParameter.Port = connection.VPN.PingCustomPort;
					isOnlineParameter.Method = Daldevel.RemoteDesktopManager.PingConnectionMethod.Port;
				}
				isOnlineParameter.PacketCount = OptionManager.Options.IsOnlineVPNPacketCount;
				result = isOnlineParameter;
			}
			return result;
		}
		
		/// <summary>
		/// The first opener of a group creates the entry with Count 1 and stores its result for
		/// later joiners; each further opener increments Count.
		/// </summary>
		private static void AddVpnGroupInfo(Daldevel.RemoteDesktopManager.Business.Connection connection, Daldevel.RemoteDesktopManager.Business.VpnResult vpnResult)
		{
			string vpnGroupName = connection.VPN.VPNGroupName;
			VPNManager.VPNGroupInfo vpnGroupInfo = VPNManager.GetVpnGroupInfo(vpnGroupName);
			if (vpnGroupInfo == null)
			{
				VPNManager.vpnGroupInfos.Add(new VPNManager.VPNGroupInfo(vpnGroupName, vpnResult));
			}
			else
			{
				vpnGroupInfo.Count++;
			}
		}
		
		private static void AfterVpnClose(Daldevel.RemoteDesktopManager.Business.Connection vpnConnection)
		{
		}
		
		/// <summary>
		/// Pauses after a successful open when the wait type is OneValidConnection or Delay.
		/// Microsoft VPN and VPN link types are skipped. Existing session or gateway types are also
		/// skipped when their referenced session is itself a VPN type.
		/// </summary>
		private static void AfterVpnOpen(Daldevel.RemoteDesktopManager.Business.Connection connection)
		{
			if (connection != null)
			{
				Daldevel.RemoteDesktopManager.Business.VPNConnection vpnConnection = connection.VPN;
				if (vpnConnection.VPNConnectionWaitType == Daldevel.RemoteDesktopManager.Business.VPNConnectionWaitType.OneValidConnection || vpnConnection.VPNConnectionWaitType == Daldevel.RemoteDesktopManager.Business.VPNConnectionWaitType.Delay)
				{
					if (vpnConnection.Application == Daldevel.RemoteDesktopManager.VPNApplication.Microsoft_VPN || vpnConnection.Application == Daldevel.RemoteDesktopManager.VPNApplication.VPNLink)
					{
						return;
					}
					if (vpnConnection.Application == Daldevel.RemoteDesktopManager.VPNApplication.ExistingGateway || vpnConnection.Application == Daldevel.RemoteDesktopManager.VPNApplication.ExistingSession)
					{
						if (ConnectionManager.IsVPNType(vpnConnection.ExistingSessionID))
						{
							return;
						}
					}
					// Base wait is 500 ms. ExistingSessionWaitTime above zero adds that many
					// seconds and zero adds nothing. -1 uses the global option when that is
					// positive, and lower values add nothing. For example, 3 gives 3500 ms, and -1
					// with a global value of 10 gives 10500 ms.
					int waitTime = 500;
					if (vpnConnection.ExistingSessionWaitTime > -1)
					{
						if (vpnConnection.ExistingSessionWaitTime > 0)
						{
							waitTime += vpnConnection.ExistingSessionWaitTime * 1000;
						}
					}
					else
					{
						if (vpnConnection.ExistingSessionWaitTime == -1 && OptionManager.Options.VPNExistingSessionWaitTime > 0)
						{
							waitTime += OptionManager.Options.VPNExistingSessionWaitTime * 1000;
						}
					}
					// Waits over one second show the waiting UI, which receives whole seconds;
					// shorter waits, such as the bare 500 ms, simply sleep.
					if (waitTime > 1000)
					{
						VPNManager.ShowWaitVPN(waitTime, vpnConnection.WaitVPNCustomMessage);
					}
					else
					{
						UIService.Sleep(waitTime);
					}
				}
			}
		}
		
		private static void BeforeVpnClose(Daldevel.RemoteDesktopManager.Business.Connection vpnConnection)
		{
		}
		
		private static void BeforeVpnOpen(Daldevel.RemoteDesktopManager.Business.VPNConnection vpnConnection)
		{
		}
		
		/// <summary>
		/// Same matching as Find, but over the openers; returns the first match or null.
		/// </summary>
		private static Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener FindOpener(Daldevel.RemoteDesktopManager.VPNApplication vpnApplication, string applicationSubType)
		{
			Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener result;
			foreach (Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener current in VPNManager.openers)
			{
				if (current.Application == vpnApplication && StringUtils.NullToEmpty(current.ApplicationSubType) == StringUtils.NullToEmpty(applicationSubType))
				{
					result = current;
					return result;
				}
			}
			result = null;
			return result;
		}
		
		/// <summary>
		/// Exact, case-sensitive name match; returns null when the group is not open.
		/// </summary>
		private static VPNManager.VPNGroupInfo GetVpnGroupInfo(string vpnGroupName)
		{
			VPNManager.VPNGroupInfo result;
			foreach (VPNManager.VPNGroupInfo current in VPNManager.vpnGroupInfos)
			{
				if (current.Name == vpnGroupName)
				{
					result = current;
					return result;
				}
			}
			result = null;
			return result;
		}

		/// <summary>
		/// Returns -1 when dynamic ports are off, the VPN type does not support them, or
		/// PortManager yields no positive port. Otherwise the descriptor writes the random port
		/// into the VPN settings. When the connection type is known, the port also becomes the
		/// connection's host port. forceLocalHost becomes True if the VPN says True, or says None
		/// while the global option is True; in every other case the argument is left unchanged.
		/// </summary>
		private static int PrepareDynamicPort(Daldevel.RemoteDesktopManager.Business.Connection connection, Daldevel.RemoteDesktopManager.Business.VPNConnection vpnConnection, ref Daldevel.RemoteDesktopManager.DefaultBoolean forceLocalHost)
		{
		    int result;
			if (!connection.VPN.UseDynamicPort)
			{
				result = -1;
			}
			else
			{
				Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor vpnTypeDescriptor = VPNManager.Find(vpnConnection.Application, vpnConnection.ApplicationSubType);
				if (vpnTypeDescriptor != null && vpnTypeDescriptor.SupportDynamicPort)
				{
					int port = PortManager.RandomPort();
					if (port <= 0)
					{
						result = -1;
					}
					else
					{
						vpnTypeDescriptor.SetDynamicPort(connection, port);
						Daldevel.RemoteDesktopManager.Business.ConnectionTypeDescriptor connectionTypeDescriptor = ConnectionTypeManager.Find(connection);
						if (connectionTypeDescriptor != null)
						{
							if (vpnConnection.ForceLocalhostWithDynamicPort == Daldevel.RemoteDesktopManager.DefaultBoolean.True || (vpnConnection.ForceLocalhostWithDynamicPort == Daldevel.RemoteDesktopManager.DefaultBoolean.None && OptionManager.Options.ForceLocalhostWithDynamicPort == Daldevel.RemoteDesktopManager.DefaultBoolean.True))
							{
								forceLocalHost = Daldevel.RemoteDesktopManager.DefaultBoolean.True;
							}
							connectionTypeDescriptor.SetHostPort(connection, port);

						}
						result = port;
					}
				}
				else
				{
					result = -1;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Every descriptor is kept even without an opener; only non-null openers join the opener
		/// list.
		/// </summary>
		private static void RegisterDescriptor(Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors.VPNTypeDescriptor descriptor)
		{
			VPNManager.descriptors.Add(descriptor);
			Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener item = descriptor.CreateOpener();
			if (item != null)
			{
				VPNManager.openers.Add(item);
			}
		}

		/// <summary>
		/// Per-opening auto-close timer that ticks once a minute. The tick counts minutes and, on
		/// reaching CloseConnectionAfterTime, asks the user whether to close.
		/// </summary>
		private sealed class VPNAutoCloseTimerInfo
		{
			public VPNAutoCloseTimerInfo(Daldevel.RemoteDesktopManager.Business.Connection connection)
			{
				this.timer.Elapsed += this.VPNAutoCloseTimerInfo_Tick;
				// 60000 ms per tick, so MinutesElapsed counts whole minutes. The timer stays off
				// until Start is called.
				this.timer.Interval = 60000.0;
				this.timer.Enabled = false;
				this.VPNConnection = connection;
			}
			
			public int MinutesElapsed
			{
				get;
				set;
			}
			
			public Daldevel.RemoteDesktopManager.Business.Connection VPNConnection
			{
				get;
				private set;
			}
			
			/// <summary>
			/// Stops and disposes the timer and drops the connection; after this, Start does
			/// nothing. Callers remove the entry from the list themselves.
			/// </summary>
			public void Clear()
			{
				this.timer.Enabled = false;
				this.timer.Dispose();
				this.timer = null;
				this.VPNConnection = null;
			}
			
			public void Start()
			{
				if (this.timer != null)
				{
					this.timer.Enabled = true;
				}
			}
			
			/// <summary>
			/// Runs on a thread-pool thread, since no synchronizing object is set. The timer is
			/// disabled while the prompt is open, so no further ticks arrive; with
			/// CloseConnectionAfterTime 30, the prompt appears on the 30th tick. OK force-closes
			/// the VPN, which also removes and clears this entry. None restarts counting from zero,
			/// and Cancel drops the timer for good. Exceptions are logged silently.
			/// </summary>
			private void VPNAutoCloseTimerInfo_Tick(object sender, System.EventArgs eventArgs)
			{
			    this.MinutesElapsed++;
			    
				if (this.VPNConnection.VPN.CloseConnectionAfterTime <= this.MinutesElapsed)
				{
					this.timer.Enabled = false;
					try
					{
				        switch (UIService.ShowVPNAutocloseConfirmation(this.VPNConnection))
				        {
				            case System.Windows.Forms.DialogResult.OK:
				                VPNManager.CloseVPN(this.VPNConnection, true);
				                break;
				            case System.Windows.Forms.DialogResult.None:
				                this.MinutesElapsed = 0;
				                timer.Enabled = true;
				                break;
				            case System.Windows.Forms.DialogResult.Cancel:
				                VPNManager.vpnAutoCloseTimerInfoList.Remove(this);
				                this.Clear();
				                break;
				        }
					}
					catch (System.Exception ex)
					{
						LogManager.LogSilentError(ex, true);
					}
				}
			}
			
			private System.Timers.Timer timer = new System.Timers.Timer();
		}
		
		/// <summary>
		/// Shared state for one open VPN group: the result of the first open and the number of
		/// connections using it, starting at 1 for the creator.
		/// </summary>
		private sealed class VPNGroupInfo
		{
			public VPNGroupInfo(string name, Daldevel.RemoteDesktopManager.Business.VpnResult vpnResult)
			{
				this.Name = name;
				this.Count = 1;
				this.VpnResult = vpnResult;
			}
			
			public int Count
			{
				get;
				set;
			}
			
			public string Name
			{
				get;
				private set;
			}
			
			public Daldevel.RemoteDesktopManager.Business.VpnResult VpnResult
			{
				get;
				private set;
			}
		}
	}
}
