using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Attachments;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Docker;
using Daldevel.RemoteDesktopManager.Business.KeePassManagement;
using Daldevel.RemoteDesktopManager.Business.ManagedTunnels;
using Daldevel.RemoteDesktopManager.Business.ProSyncManagement;
using Daldevel.RemoteDesktopManager.Business.Upgrade;
using Daldevel.RemoteDesktopManager.Cipher;
using Daldevel.RemoteDesktopManager.Connectors.SSH;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Forms.DockForms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Reporting;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Security;
using Daldevel.RemoteDesktopManager.Utils.Encryption.AES.GCM;
using Daldevel.RemoteDesktopManager.XmlDeclaration;
using Daldevel.Utils;
using MSTSCLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {

        private static bool firstLoad = true;
        public static Guid LoadedDataSourceID { get; set; } = Guid.NewGuid();
        private static readonly System.Timers.Timer refreshTimer = new System.Timers.Timer();
        
        private static void PrepareDefaultOptions(Connection connection)
		{
			if (connection.ConnectionType != ConnectionType.RemoteDesktopConnection)
			return;
			if (OptionManager.Options.RDPDisplayMode != ConnectionDisplayMode.UseProfile)
			{
				connection.DisplayMode = OptionManager.Options.RDPDisplayMode;
				connection.DisplayMonitor = OptionManager.Options.RDPDisplayMonitor;
			}
		}

		private static void PrepareDomainOverride(Connection connection)
		{
			// Nothing is done when no override is set or the host is empty. The && binds tighter
			// than ||, so an empty host skips every override kind.
			if (!connection.DomainHostOverride && connection.DomainOverrideType == DomainOverrideType.None || string.IsNullOrEmpty(connection.Host))
			return;
			if (connection.DomainHostOverride || connection.DomainOverrideType == DomainOverrideType.UseHostName)
			{
				// A literal IP address cannot yield a machine name here, so the user is told and
				// HostDomain is left unchanged.
				if (IPAddress.TryParse(connection.Host, out _))
				{
					string message = Daldevel.RemoteDesktopManager.Properties.MsgResources.ConnectionThisEntryWasConfiguredForOverridingTheDomainWithTheMachineNameYetWeAreUnableToResolveTheIPAddressIntoAName;
					LogManager.LogSilentError($"{message} - {connection.NameExpanded}", true);
					UIService.ShowErrorMessage(message, false);
				}
				else
				{
					// A reverse lookup gives an FQDN, which FromFQDN reduces. An empty result
					// leaves HostDomain as it was.
					var name = FromFQDN(PingManager.GetHostName(connection.Host, false));
					if (!string.IsNullOrEmpty(name))
					{
						connection.HostDomain = name;
					}
				}
			}
			else if (connection.DomainOverrideType == DomainOverrideType.UseTemplatesDomain && !string.IsNullOrEmpty(connection.MetaInformation.Domain))
			{
				connection.HostDomain = connection.MetaInformation.Domain;
			}
			else if (connection.DomainOverrideType == DomainOverrideType.FromUserName)
			{
				string domain = DomainManager.GetDomain(connection.HostUserName);
				if (!string.IsNullOrEmpty(domain))
				{
					connection.HostDomain = domain;
				}
			}
		}

		private static void PrepareGateway(Connection connection)
		{
			if (connection.ConnectionType == ConnectionType.RemoteDesktopConnection)
			{
				if (!string.IsNullOrEmpty(connection.VPN.ExistingGatewayID))
				{
					string vpnCredentialConnectionId = connection.VPN.VPNCredentialConnectionID;
					RDPManager.InjectGateway(connection, connection.VPN.ExistingGatewayID);
					CredentialTypeManager.PrepareCredentials(connection, vpnCredentialConnectionId, CredentialRepositoryDestination.Vpn, null, CredentialResolveMode.UseGatewayCredentials, null);
				}
				if (connection.RDP.PingForGateway && PingManager.IsOnline(connection.ToIsOnlineParameter()))
				{
					connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.UseCustomGateway;
					connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Detect;
				}
			}
		}
        
        private static Connection FindWaykBastion(string connectionId)
        {
            return Connections.FirstOrDefault(c => c.ID.ToString() == connectionId);
        }

        private static bool PrepareWaykBastionVPN(Connection connection)
        {
	        // Only RDP and web browser entries go through the bastion; every other type counts as
	        // prepared.
	        if (!(connection.ConnectionType == ConnectionType.RemoteDesktopConnection || connection.ConnectionType == ConnectionType.WebBrowser))
		        return true;
	        bool validBastion = false;
			var bastionConnection = FindWaykBastion(connection.VPN.WaykBastionID);
			if (bastionConnection != null)
			{
				WaykManager.Init();
				using (var networkDen = Wayk.Net.NowDen.Get(bastionConnection.WaykDen.Host))
				{
					// OnDemand and Enabled are set between EditEnter and EditLeave. The auth
					// context is set after that, before Start.
					networkDen.EditEnter();
					networkDen.OnDemand = true;
					networkDen.Enabled = true;
					networkDen.EditLeave();
					networkDen.AuthContextId = bastionConnection.ID.ToString();
					networkDen.Start();

					if (connection.ConnectionType == ConnectionType.RemoteDesktopConnection)
					{
						string proxyHost = string.Empty;
						string preconnectionBlob = string.Empty;
						var result = networkDen.CreateAndTestRdpTcpSession(connection.Host, ref proxyHost, ref preconnectionBlob);
						if (result == Wayk.Native.NowDenError.NOW_DEN_SUCCESS)
						{
							// The proxy address must be exactly "host:port". int.Parse throws on a
							// port that is not numeric. A zero port, an empty host or an empty
							// preconnection blob leaves validBastion false.
							var rtlo = proxyHost.Split(':');
							if (rtlo.Length == 2)
							{
								var host = rtlo[0];
								var port = int.Parse(rtlo[1]);
								if (!(string.IsNullOrEmpty(host) || port == 0 || string.IsNullOrEmpty(preconnectionBlob)))
								{
									connection.SetHost(host);
									connection.HostPort = port;
									connection.RDP.PreconnectionBlob = preconnectionBlob;
									validBastion = true;
								}
							}
						}
						else
						{
							Wayk.Net.NowDen.GetErrorMessage(result);
						}
					}
					else if(connection.ConnectionType == ConnectionType.WebBrowser)
					{
						string jetUrl = string.Empty;
						string host = connection.Host;
						string user = connection.PowerShell.UserName;
						string password = connection.PowerShell.Password;
						var result = networkDen.CreateAndTestPwshSession(host,user, password, ref jetUrl);
						if (result == Wayk.Native.NowDenError.NOW_DEN_SUCCESS)
						{
							connection.PowerShell.JetUrl = jetUrl;
							validBastion = true;
						}
						else
						{
							Wayk.Net.NowDen.GetErrorMessage(result);
						}
					}
				}
			}
	        // Any failure, including a bastion ID with no matching entry, shows one error and
	        // returns false.
	        if (!validBastion)
	        {
		        var message = string.Format(Daldevel.RemoteDesktopManager.Properties.MsgResources.UnableToConnectToHostXViaWaykBastion, connection.Host);
		        UIService.ShowErrorMessage(message, false);
	        }

	        return validBastion;
        }

        private static bool PrepareJumpConnection(Connection connection, OpenConnectionParameter parameter, out ConnectionResult result)
        {
            result = null;

            if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisableRdmAgentAndJump)
                return false;

            if (!RegistrationManager.IsRegisteredJump)
                return false;

            if (!connection.IsJump)
                return false;

            var jumpConnection = FindJumpHost(connection);

            if (jumpConnection != null && jumpConnection.ConnectionType == ConnectionType.RemoteDesktopConnection)
            {
                // Both the entry and the cloned jump host are set to JumpType.None, so opening the
                // jump host does not start another jump from either side.
                connection.Jump.JumpType = JumpType.None;
                // A deep clone is made so the changes to the jump host below never touch the
                // cached entry.
                jumpConnection = jumpConnection.Clone(true);
                jumpConnection.Jump.JumpType = JumpType.None;

                parameter.Mode = OpenConnectionMode.Jump;
                parameter.Jump = connection;
                //start loop detection with self
                connection.JumpCommand.ParentConnection = jumpConnection;

                connection.JumpCommand.DataSourceID = DataSourceID;

                //force root vpn
                if (connection.VPN.Application == VPNApplication.FromParent)
                {
                    //we should try to fetch the vpn on the parent connection
                    var parentId = connection.VPN.ExistingSessionID;
                    if (!string.IsNullOrEmpty(parentId))
                    {
                        var parentConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(parentId);
                        if (parentConnection != null)
                        {
                            // The parent entry is prepared first so that its resolved VPN settings
                            // replace this entry's VPN. AutoClose, CloseMode, Mode and the group
                            // name are copied from the child first, so the child's choices still
                            // hold.
                            parentConnection = Prepare(parentConnection);
                            parentConnection.VPN.Enabled = true;
                            //keep the auto close options, it allow user to decide
                            parentConnection.VPN.AutoClose = connection.VPN.AutoClose;
                            parentConnection.VPN.CloseMode = connection.VPN.CloseMode;
                            parentConnection.VPN.Mode = connection.VPN.Mode;
                            //keep vpn group name
                            parentConnection.VPN.VPNGroupName = connection.VPN.VPNGroupName;
                            connection.VPN = parentConnection.VPN;
                        }
                    }
                }


                //force new instance if the configuration does not allow multiple connections
                if (jumpConnection.MetaInformation.JumpForceNewSession)
                {
                    jumpConnection.MetaInformation.AllowMultipleConnections = DefaultBoolean.True;
                    //special case for OpenVPN jump host, because we NEED to click connect
                    if (connection.VPN.Application == VPNApplication.OpenVPN)
                    {
                        if (CheckOpenVPNJumpHost(connection))
                        {
                            result = OpenConnection(jumpConnection, parameter);
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                    {
                        result = OpenConnection(jumpConnection, parameter);
                        return true;
                    }
                    
                }
                else
                {
                    // Without forced new sessions an RDP session already opened for the jump host
                    // is reused, and its result is returned instead of opening a second one.
                    var conn = OpenedConnectionManager.FindByConnectionType(jumpConnection.ID, ConnectionType.RemoteDesktopConnection);
                    if (conn != null)
                    {
                        result = conn.ConnectionResult;

                        return true;
                    }
                }
                
                //special case for OpenVPN jump host, because we NEED to click connect
                if (connection.VPN.Application == VPNApplication.OpenVPN)
                {
                    if (CheckOpenVPNJumpHost(connection))
                    {
                        result = OpenConnection(jumpConnection, parameter);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    result = OpenConnection(jumpConnection, parameter);

                    return true;
                }

            }

            return false;
        }

        private static Connection[] PrepareOpenViaJump(Connection[] connectionList)
        {
            if (EngineCurrencyManager.DataSourceEngine.DataSourceSettings.DisableRdmAgentAndJump)
            {
                return null;
            }

            if (ArrayUtils.IsNullOrEmpty(connectionList))
                return null;

            // An entry with a jump setting is preferred, with the first entry as the fallback.
            // Every path still returns null.
            var connection = connectionList.FirstOrDefault(c => c.Jump.JumpType != JumpType.None);

            if (connection == null)
                connection = connectionList.FirstOrDefault();

            if (connection == null)
                return null;

            connection = connection.Clone(false);
            
            return null;
        }

        private static void PreparePrivateKey(Connection connection)
        {
            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(connection);
            if (descriptor != null && descriptor.SupportPrivateKey)
                descriptor.PreparePrivateKey(connection);
        }

        private static void PrepareUserNameFormat(Connection connection)
        {
            // Azure AD RDP hosts always get their own user name format, even when the format
            // setting is FieldValue.
            if (connection.ConnectionType == ConnectionType.RemoteDesktopConnection && connection.RDP.IsAzureADHost)
            {
                FormatAzureADUsername(connection);
            }
            else
            {
                if (connection.UserNameFormat == ConnectionUserNameFormat.FieldValue)
                    return;

                // For password-list credentials each user name is reformatted with its own domain.
                // Entries with an empty user name are skipped.
                if (connection.ConnectionType == ConnectionType.Credential && connection.Credentials != null && connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordList)
                {
                    if (connection.Credentials.PasswordList == null)
                        return;

                    foreach (var item in connection.Credentials.PasswordList)
                    {
                        if (!string.IsNullOrEmpty(item.User))
                            item.User = DomainManager.ReplaceDomain(item.User, item.Domain, string.Empty, string.Empty, connection.UserNameFormat);
                    }

                    return;
                }

                var hostUsername = connection.HostUserName;
                if (string.IsNullOrEmpty(hostUsername))
                    return;

                connection.HostUserName = DomainManager.ReplaceDomain(hostUsername, connection.HostDomain, connection.MetaInformation.AssociatedEmail, connection.MetaInformation.UPN, connection.UserNameFormat);
            }
        }

		private static Connection[] ProcessMultiGroups(IEnumerable<Connection> connectionList)
		{
			// A null or empty input returns null, not an empty array.
			if (connectionList == null)
				return null;
			var list = connectionList.ToArray();
			if (!list.Any())
				return null;
			var alist = new List<Connection>();
			// Shared-credential templates are collected once and then used to decide which groups
			// a multi-group entry may be copied into.
			var marked = list.Where(c => Connections != null && c.ConnectionType == ConnectionType.ManagedCredentials && c.IntelligentCacheAction == IntelligentCacheAction.SharedCredentialsTemplate).ToList();

			foreach (var c in list)
			{
				if (c == null)
					continue;

				//type 2 Groupname as an array
				if (c.Groups.Length > 1 && !c.SharedTemplate)
				{
					var cc = new ConnectionCopyParameters {ResetGroupName = true};
					//add additional
					foreach (string s in c.Groups)
					{
						//validate that a connection cred is not defined in other group
						if (IsGroupAllowed(s, marked))
						{
							var copy = c.Copy(cc);
							copy.GroupMain = s;
							alist.Add(copy);
						}
					}
				}
				else
				{
					alist.Add(c);
				}
			}

			// Among managed-credential entries that are not shared templates, only the most
			// recently updated one is kept per group. For example, three in one group updated on
			// days 1, 5 and 3 keep only day 5; the other two are removed.
			var dup = alist.Where(c => c.ConnectionType == ConnectionType.ManagedCredentials && !c.SharedTemplate)
				.GroupBy(c => c.Group)
				.Select(g => g.OrderByDescending(c => c.UpdateDateTime).Skip(1))
				.SelectMany(x => x.ToArray()).ToList();


			if (dup.Count > 0)
			{
				if (OptionManager.Options.IsDebugLevel(DebugLevel.Network))
				{
					dup.ForEach(h => LogManager.LogDebug($"Duplicate group {h.Name}({h.GroupDetails.GroupType}) [{h.ID}]", DebugLevel.Network, false));
				}

				//remove duplicates
				dup.ForEach(h => alist.Remove(h));
			}

			return alist.ToArray();
		}

		private static void ProcessSaveResult(SaveConnectionLogResult result, Connection connection, ConnectionEngine engine = null)
		{
			if (engine == null)
			engine = EngineCurrencyManager.CurrentUIEngine;

			switch (result)
			{
				case SaveConnectionLogResult.None:
				return;
				case SaveConnectionLogResult.Added:
				LogManager.LogConnectionAdded(connection);
				break;
				case SaveConnectionLogResult.Edited:
				LogManager.LogConnectionEdited(connection);
				if (connection.PermissionChanged)
				{
					LogManager.LogConnectionPermissionsChanged(connection);
				}
				break;
				case SaveConnectionLogResult.PasswordChanged:
				LogManager.LogConnectionPasswordChanged(connection);
				break;
				case SaveConnectionLogResult.EditedAndPasswordChanged:
				LogManager.LogConnectionEdited(connection);
				LogManager.LogConnectionPasswordChanged(connection);
				if (connection.PermissionChanged)
				{
					LogManager.LogConnectionPermissionsChanged(connection);
				}
				break;
			}

			// Entries added with a creation source skip the MRU list. Every other non-None result
			// is added. A None result returns before reaching this point, so it also skips the
			// backup.
			if (string.IsNullOrEmpty(connection.CreationSource) || result != SaveConnectionLogResult.Added)
			{
				MRUConnectionManager.Add(connection);
			}
			DoBackup(engine);
		}

		private static void RefreshTimerOnTick(object sender, EventArgs eventArgs)
		{
			// The timer is one-shot. It stays off until StartRefreshTimer enables it again, so a
			// slow refresh cannot overlap with the next tick.
			refreshTimer.Enabled = false;
			if (UIService.FrmMain == null)
				return;

			ThreadManager.Invoke(() =>
			{
				((IConnectionSource)UIService.FrmMain).RefreshView(false);
			});

		}

		private static void RemoveConnectionsInGroup(Connection connectionGroup, InternalConnectionList result, bool dispose = false)
		{
			if (RemoveConnectionsInGroup(connectionGroup, result.List, dispose))
				result.MarkAsDirty();
		}

		private static void ReSortConnections(ConnectionEngine engine = null)
        {
            if (engine == null)
                engine = EngineCurrencyManager.CurrentUIEngine;

            // When the list is already dirty, or a batch is running, it is left as it is;
            // otherwise the list is marked for re-sorting.
            if (DataSource.IsInBatch || engine.InternalConnectionList.IsDirty)
                return;
            engine.InternalConnectionList.MarkAsDirty();
        }

        private static void SaveOfflineEdit(ConnectionEngine engine, Connection connection, bool refreshTree)
        {
            if (OfflineManager.IsOffline)
            {
                if (OfflineManager.AllowOfflineEdit)
                {
                    // Entries inserted while offline keep OfflineInsert, so they are inserted when
                    // synced instead of being treated as updates.
                    if (connection.OfflineAction != OfflineAction.OfflineInsert)
                    {
                        connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                        connection.UpdateDateTime = DateTime.Now;
                        connection.OfflineAction = OfflineAction.OfflineUpdate;
                    }

                    OfflineManager.SyncWithOffline(connection, engine.DataSource);
                    OpenedConnectionManager.UpdateConnectionInfo(connection);

                    // When entries may come from online team connections there is no cache to
                    // refresh, so the offline entries are reloaded to update the view.
                    if (PrivateConnectionManager.IsCurrent == false || engine.DataSource.PrivateVaultConnectionTypeResolved == PrivateVaultConnectionType.Team)
                    {
                        //offline entries might be resolved via team online connections and no cache to update
                        //in such case, the UI needs to be manually updated manually
                        LoadConnectionsFromOffline(engine, true);
                    }

                    if (refreshTree)
                        UIService.FrmMain.LoadAllConnectionView(true);
                }
            }
        }


        private static bool ShowFirstLoadWaitInProgress()
        {
            // MongoDB and MDB sources never show the wait message.
            if ((DataSource.DataSourceType == DataSourceType.MongoDB) || (DataSource.DataSourceType == DataSourceType.MDB))
                return false;

            bool result = false;
            //only display  message when we have first load
            if (firstLoad)
            {
                result = true;
                UIService.ShowWaitProgress(string.Format(Properties.MsgResources.LoadingSessionsFromDataSourceX, DataSource.Name), 1000);
            }

            return result;
        }

        private static void StartRefreshTimer()
        {
            if (!DataSource.IsAutoRefreshSupported)
                return;
            var seconds = DataSource.AutoRefreshInterval;
            // The interval never drops below 30 seconds. For example, a setting of 10 gives 30 000
            // ms.
            if (seconds < 30)
                seconds = 30;

            ThreadManager.Invoke(() =>
            {

                try
                {
                    refreshTimer.Enabled = false;
                    refreshTimer.Interval = seconds * 1000;
                    // Removing the handler before adding it keeps it attached only once when the
                    // timer is restarted.
                    refreshTimer.Elapsed -= RefreshTimerOnTick;
                    refreshTimer.Elapsed += RefreshTimerOnTick;
                    refreshTimer.Enabled = true;
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);
                }
            });
        }

        private static void SyncOfflineEdits(List<OfflineChange> offlineEdits, ConnectionEngine engine = null)
        {
            if (engine == null)
                engine = EngineCurrencyManager.CurrentUIEngine;

            if (offlineEdits == null)
                return;
            if (!IsReady)
                return;
            try
            {
                OfflineManager.SyncOfflineChanges(offlineEdits, true);
            }
            catch (Exception ex)
            {
                // If the user cancels during the sync, the engine is reset and a new
                // LoadedDataSourceID is set, so the data source counts as not loaded. Any other
                // exception is rethrown.
                if (ErrorManager.IsException<UserCancelConnectionException>(ex))
                {
                    engine.Reset(true, true, true);
                    IsReady = false;
                    LoadedDataSourceID = Guid.NewGuid();
                }
                else
                {
                    throw;
                }
            }
        }

		private static Connection TransformConnection(Connection connection)
		{
			ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(connection.ConnectionType, connection.ConnectionSubType);
			return descriptor == null ? connection : descriptor.TransformBeforeConnect(connection);
		}

		private static bool ValidateRDMODataSource(BaseConnectionDataSource connectionDataSource)
		{
			if (!(connectionDataSource is RDMOConnectionDataSource ds))
				return false;

			if (!RegistrationManager.IsEnterpriseEdition)
			{
				// Without the enterprise edition, Enterprise and EnterpriseOrXPlus subscriptions
				// are refused and a notice is shown.
				if (ds.SubscriptionType == RDMOSubscriptionType.Enterprise || ds.SubscriptionType == RDMOSubscriptionType.EnterpriseOrXPlus)
				{
					RegistrationManager.ShowFeatureNotSupported(string.Format(Properties.MsgResources.EnterpriseAndProRDMODatabasesAreOnlySupportedInTheXEdition, RegistrationManager.EnterpriseLabel));
					return false;
				}
			}

			return true;
		}

        private static void WaykSdkInit(string language)
        {
            nint i18n = Wayk.Native.NativeNow.NowI18n_Get(false);
            // The language string is held only for the SetLanguage call. Init runs after the
            // container has been disposed.
            using (Utf8StringContainer language_str = language)
            {
                Wayk.Native.NativeNow.NowI18n_SetLanguage(i18n, (nint)language_str);
            }
            Wayk.Native.NativeNow.NowI18n_Init(i18n);
        }
    }
}
