using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Sync;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static partial class ConnectionManager
	{
		public static bool IsExcludedType(IConnectionTypeDescriptor descriptor)
		{
			// An entry is excluded by the user options, by lacking support, or by the data source
			// settings.
			if (OptionManager.Options.IsExludedType(descriptor.TypeID) || !descriptor.IsSupported)
			{
				return true;
			}

			Business.DataSourceSettings dataSourceSettings = EngineCurrencyManager.DataSourceEngine.DataSourceSettings;
			if ((dataSourceSettings != null) && dataSourceSettings.IsExludedType(descriptor.TypeID))
			{
				return true;
			}

			return false;
		}

		public static bool IsGroupAllowed(string group, List<Business.Connection> badGroups)
		{
			// A trailing ";" lets one prefix test handle both cases. Group "A\B" becomes "A\B;".
			// That matches bad group "A" through "A\" (a descendant) and bad group "A\B" through
			// "A\B;" (the same group). It does not match bad group "A\Bc".
			string groupPlus = group + ";";

			if (badGroups.Any((Business.Connection g) => { return groupPlus.StartsWith(g.Group + "\\"); }))
			{
				return false;
			}

			if (badGroups.Any((Business.Connection g) => { return groupPlus.StartsWith(g.Group + ";"); }))
			{
				return false;
			}

			return true;
		}

		public static bool IsPuttyDefaultPort(Business.Connection connection)
		{
			// An entry without PuTTY settings is treated as using the default port.
			if (connection.Putty == null)
				return true;

			// Port 0 always counts as default. SubModes 2 and 3 default to 22, and SubMode 1
			// defaults to 23.
			if ((connection.Putty.Port == 0) || ((connection.SubMode == 0) && (connection.Putty.Port == 0)) || ((connection.SubMode == 2) && (connection.Putty.Port == 22)) || (connection.SubMode == 3 && connection.Putty.Port == 22) || (connection.SubMode == 1 && connection.Putty.Port == 23))
			{
				return true;
			}

			return false;
		}

		public static bool IsVPNType(string connectionID, bool checkForTemplate = true)
		{
			Business.Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);
			return ConnectionDefinitionManager.IsVPNType(connection);
		}

		public static void LoadDataSourceSettingsFromOfflineIfNotYetLoaded(BaseConnectionDataSource dataSource)
		{
			if (dataSource?.Engine == null)
			{
				return;
			}

			dataSource.Engine.DataSourceSettings = OfflineManager.GetDataSourceSettings(dataSource.Engine);
		}

		public static void Logoff()
		{
			ThreadManager.Invoke(() =>
			{
				DataSource.Logoff(true);

				IsReady = false;
				LoadedDataSourceID = Guid.NewGuid();

				// While this flag is set, RefreshConnections resets the engine instead of loading.
				// The finally block clears the flag even if the refresh throws.
				IsInLogOffState = true;

				try
				{
					UIService.RefreshView();
				}
				finally
				{
					IsInLogOffState = false;
				}
			});
		}

		public static Business.Connectors.Results.ConnectionResult OpenConnection(Business.Connection connection, OpenConnectionMode mode)
		{
			return OpenConnection(connection, new Business.OpenConnectionParameter(mode));
		}

		public static Business.Connectors.Results.ConnectionResult OpenConnection(Business.Connection connection, Business.OpenConnectionParameter parameter, Forms.IForm undockedWindow = null)
		{
			if ((connection == null) || (parameter == null))
			{
				return null;
			}

			// Works on a deep clone, so the mode change, the recording reset and the later host
			// and port rewrites never reach the caller's entry.
			connection = connection.Clone(true);
			OpenConnectionMode newMode = parameter.Mode;
			if (!ApplyOpenConnectionMode(connection, ref newMode))
			{
				return null;
			}

			parameter.Mode = newMode;

			if (!parameter.IsBeforeDataSourceLoad)
			{
				// Previewing a document entry skips the status check. Every other open must pass
				// it.
				if (!ConnectionDefinitionManager.IsDocumentType(connection) || parameter.Mode != OpenConnectionMode.Preview)
				{
					if (!ConnectionStatusUIManager.ProcessStatus(connection))
					{
						return null;
					}
				}

				if (ConnectionTypeManager.SupportSessionRecording(connection.ConnectionType, connection.ConnectionSubType))
				{
					SessionRecordingMode sessionRecordingMode = SessionRecordingManager.ResolveSessionRecordingMode(connection);
					if (!SessionRecordingManager.SupportSessionRecording)
					{
						if ((sessionRecordingMode == SessionRecordingMode.Required) || (sessionRecordingMode == SessionRecordingMode.RequiredAndLog))
						{
							UIService.ShowErrorMessage(MsgResources.ThisSessionRequiresSessionRecordingItCannotBeOpenedFromThisApplication);
							return null;
						}
					}

					if (!connection.OpenEmbedded || (parameter.Mode == OpenConnectionMode.External))
					{
						if ((sessionRecordingMode == SessionRecordingMode.Required) || (sessionRecordingMode == SessionRecordingMode.RequiredAndLog))
						{
							UIService.ShowErrorMessage(MsgResources.ThisSessionRequiresSessionRecordingItCannotBeOpenedExternally);
							return null;
						}

						// A session opened outside the embedded view cannot be recorded. If
						// recording is optional it is switched off instead of blocking the open.
						connection.Recording.Mode = SessionRecordingMode.None;
					}
				}
			}

			if (OptionManager.Options.ClearFilterOnOpenConnection && (UIService.FrmMain != null))
			{
				UIService.FrmMain.Filter = string.Empty;
				UIService.FrmMain.ApplyFilter();

				if (OptionManager.Options.AutoFocusTabOnItemSelect)
				{
					UIService.FrmMain.SelectConnections(new Business.Connection[1] { connection });
				}
			}

			FilterManager.AddFilter(FilterManager.Filter);

			if ((connection.ConnectionType == ConnectionType.Action) || (connection.ConnectionType == ConnectionType.Special) || (connection.ConnectionType == ConnectionType.Group) || (connection.ConnectionType == ConnectionType.SeleniumJob))
			{
				ActionService.ExecuteEntry(connection, parameter.Mode);
				return null;
			}

			if ((connection.ConnectionType == ConnectionType.MacroScript))
			{
				if (connection.Parent != null || connection.JumpCommand.IsJump)
				{
					ActionService.ExecuteMacroScript(connection.Parent, connection, ExecuteMacroScriptMode.Normal);
					return null;
				}
			}

			connection = TransformConnection(connection);

			if (!ConnectionTypeManager.IsPlatformSupported(connection.ConnectionType, connection.ConnectionSubType))
			{
				return null;
			}

			Business.ConnectionConnectorDescriptor descriptor = ConnectionTypeManager.FindConnector(connection.ConnectionType, connection.ConnectionSubType);
			if (descriptor == null)
			{
				return null;
			}

			if (!CheckAlreadyOpened(connection))
			{
				return null;
			}

			// The credential link is read before Prepare, because Prepare may clear it (Special
			// entries) or apply overrides. The log records the link the entry had when it was
			// opened.
			string credentialConnectionID = connection.CredentialConnectionID;
			// The alternate host is applied here only when it is not meant to follow the VPN.
			// Otherwise it is applied after the VPN opens, below. VPN inheritance is skipped in
			// WithoutVPN mode, and override credentials are skipped in prompt modes.
			connection = Prepare(connection, true, !connection.AlternalteHostVPNBefore, !(parameter.Mode == OpenConnectionMode.WithoutVPN), false, !IsPromptMode(parameter.Mode));

			if (connection == null)
			{
				return null;
			}

			Business.Connectors.Results.ConnectionResult result;
			bool jump = PrepareJumpConnection(connection, parameter, out result);

			if (!EventManager.ExecuteOnConnectionInit(connection))
			{
				return null;
			}

			Business.OpenSessionComment comment = null;
			if (!jump)
			{
				comment = GetMessageOpenSession(connection);
			}

			Business.VpnResult vpnResult = null;
			if (parameter.Mode != OpenConnectionMode.WithoutVPN && !jump)
			{
				if (CheckOpenVPN(connection, ref vpnResult))
				{
					LogManager.LogDebug("OpenConnection: Opening VPN", DebugLevel.Verbose);
					vpnResult = VPNManager.OpenVPN(connection, parameter);
					LogManager.LogDebug("OpenConnection: Opened VPN", DebugLevel.Verbose);

					if (vpnResult != null)
					{
						if ((vpnResult.ForceLocalhost == DefaultBoolean.True) || (vpnResult.ForceLocalhost == DefaultBoolean.Default && OptionManager.Options.ForceLocalhostWithDynamicPort == DefaultBoolean.True))
						{
							// The port is read before Host is replaced and then written back, so
							// the entry keeps its original port number on localhost.
							int originalConnectionPort = connection.HostPort;
							connection.Host = "localhost";
							connection.HostPort = originalConnectionPort;
						}
					}

					connection = VariableManager.ResolveDynamicPortVariable(connection);

					if (connection.AlternalteHostVPNBefore)
					{
						if (!PrepareAlternateHost(connection))
						{
							return null;
						}
					}

					// A VPN that failed or returned nothing does not stop the open by itself. The
					// user may continue, and answering No aborts.
					if ((vpnResult == null) || !vpnResult.Opened)
					{
						LogManager.LogDebug("OpenConnection: VPN Result is Null or not opened", DebugLevel.Verbose);
						string message = MsgResources.UnableToOpenVPNContinue;

						if ((connection.VPN.Application == VPNApplication.KeyChain) || (connection.VPN.Application == VPNApplication.SSHTunnel))
						{
							message = MsgResources.UnableToOpenCommunicationSessionContinue;
						}

						if ((connection.VPN.Application == VPNApplication.KeyChain) || (connection.VPN.Application == VPNApplication.AzureBastion))
						{
							message = MsgResources.UnableToOpenCommunicationSessionContinue;
						}

						if (UIService.ShowYesNoQuestionMessage(message) == DialogResult.No)
						{
							return null;
						}
					}
				}
			}

			ActionService.ResolvePasswords(connection);

			Business.Connectors.BaseConnector connector = descriptor.CreateConnector(connection, parameter.Mode);
			// A jump entry may go on without a connector, because its result comes from
			// PrepareJumpConnection.
			if ((connector == null) && (!jump))
			{
				return null;
			}

			PrepareGateway(connection);
			if (!jump)
			{
				if (!EventManager.ExecuteOnBeforeConnect(connection, comment))
				{
					return null;
				}

				connector.ApplyOpenConnectionMode(connection, parameter.Mode);
				result = connector.Connect(connection, parameter.Mode, undockedWindow);

				if (result != null)
				{
					string message = BusinessResources.ConnectionDefaultMessage_OpenSession;

					if (connection.IsQuickConnect)
					{
						message = message + BusinessResources.ConnectionDefaultMessage_OpenSessionQuickConnect;
					}

					LogConnectionOpenedInfo logConnectionOpenedInfo = new LogConnectionOpenedInfo(connection, DataSourceID, connection.RepositoryID, message, connection.HostUserName, result.ID, credentialConnectionID);

					if (comment != null)
					{
						logConnectionOpenedInfo.Prompt = comment.Comment;
						logConnectionOpenedInfo.TicketNumber = comment.TicketNumber;
					}

					logConnectionOpenedInfo.OpenConnectionMode = parameter.Mode;
					logConnectionOpenedInfo.SupportClose = SupportLogClose(connection, result) != CommandState.Invisible;

					// The session counts as embedded when the entry opens embedded and is not
					// forced external, or when it is forced embedded.
					if ((connection.OpenEmbedded && parameter.Mode != OpenConnectionMode.External) || parameter.Mode == OpenConnectionMode.Embedded)
					{
						logConnectionOpenedInfo.IsEmbedded = true;
					}

					if (connection.GoOfflineOnConnect)
					{
						LogManager.LogDebug("OpenConnection: Going Offline", DebugLevel.Verbose);
						OfflineManager.GoOffline(DataSource);
					}

					// Opens made before the data source loads are not written to the session log.
					if (!parameter.IsBeforeDataSourceLoad)
					{
						LogManager.LogConnectionOpened(logConnectionOpenedInfo);
					}

					if ((result.Process != null) || (result is Business.Connectors.Results.CustomConnectionResult))
					{
						// For these cases the watcher gets no VPN result, so the VPN is not
						// tracked together with the session.
						if ((connection.VPN.CloseMode == VPNCloseMode.VPN) || (connection.VPN.Application == VPNApplication.Teleport))
						{
							vpnResult = null;
						}

						OpenedConnectionManager.AddOpenedConnection(new Business.Connectors.Results.ConnectionWatcher(result, vpnResult, logConnectionOpenedInfo.TicketNumber));
					}
				}
			}

			MRUConnectionManager.Add(connection);

			if (UIService.FrmMain != null)
			{
				UIService.FrmMain.SetControlStates();
			}

			EventManager.ExecuteOnAfterConnect(connection);

			if (jump)
			{
				Jump(parameter, result);
			}

			if (result != null)
			{
				result.AfterConnect();
			}

			return result;
		}

		public static Business.Connectors.Results.ConnectionResult OpenConnections(Business.Connection[] connectionList, Business.OpenConnectionParameter parameter)
		{
			if (ArrayUtils.IsNullOrEmpty(connectionList))
			{
				return null;
			}

			if (parameter.WarnOnMultipleOpen)
			{
				// The warning shows only above the threshold. With a count of 5, opening 6 entries
				// asks and opening 5 does not.
				if (OptionManager.Options.MultiOpenConnectionWarning && connectionList.Length > OptionManager.Options.MultiOpenConnectionWarningCount)
				{
					if (!UIService.ShowConfirmationMessage(string.Format(MsgResources.ConfirmOpenMultiSessions, connectionList.Length)))
					{
						return null;
					}
				}
			}

			if (parameter.Mode == OpenConnectionMode.JumpToDestination)
			{
				Business.Connection[] pathToProceed = PrepareOpenViaJump(connectionList);
				if (pathToProceed == null)
				{
					return null;
				}

				// Once the jump path is resolved, each hop in it is opened in Normal mode, in
				// order.
				parameter.Mode = OpenConnectionMode.Normal;
				connectionList = pathToProceed;
			}

			Business.Connectors.Results.ConnectionResult result = null;

			foreach (Business.Connection connection in connectionList)
			{
				// Each entry gets its own parameter copy, because OpenConnection writes back
				// parameter.Mode.
				Business.OpenConnectionParameter paramClone = parameter.Clone();
				result = OpenConnection(connection, paramClone);

				// The pause applies only to batches. The option is in seconds, so 3 gives 3000 ms,
				// and 0 falls back to 500 ms.
				if (connectionList.Length > 1)
				{
					int time = OptionManager.Options.BatchOpenWaitInterval * 1000;
					if (time == 0)
					{
						time = 500;
					}

					UIService.Sleep(time);
				}

				ApplicationManager.DoEvents();
			}

			return result;
		}

		public static Business.Connection[] Prepare(Business.Connection[] connectionList, bool applyCredentials, bool applyAlternateHost, bool applyVPN, bool applyOverrideCredentials)
		{
			List<Business.Connection> result = new List<Business.Connection>();
			foreach (Business.Connection connection in connectionList)
			{
				Business.Connection newConnection = Prepare(connection, applyCredentials, applyAlternateHost, applyVPN, true, applyOverrideCredentials);
				result.Add(newConnection);
			}

			return result.ToArray();
		}

		public static Business.Connection Prepare(Business.Connection connection, bool applyCredentials, bool applyAlternate, bool applyVPN, bool copy = true, bool applyOverrideCredentials = true, bool isOverrideCredentials = false, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Default)
		{
			if (connection == null)
			{
				return null;
			}

			if (copy)
			{
				connection = connection.Copy();
			}

			// Special entries lose their credential link unless this call prepares override
			// credentials.
			if (connection.ConnectionType == ConnectionType.Special && !isOverrideCredentials)
			{
				connection.CredentialConnectionID = string.Empty;
			}

			if (applyVPN && connection.VPN.Mode == VPNMode.ApplyFromSource)
			{
				VPNManager.ApplyInheritedVPN(connection);
			}

			ConnectionOverrideManager.ApplyOverride(connection, OverrideMode.All, applyOverrideCredentials);

			HostTypeManager.PrepareHost(connection);

			if (applyCredentials)
			{
				CredentialTypeManager.PrepareCredentials(connection, connection.CredentialConnectionID, CredentialRepositoryDestination.Current, null, credentialResolveMode);
				// Teleport and KeyChain VPNs skip VPN credential resolution.
				if ((connection.VPN.Application != VPNApplication.Teleport) && (connection.VPN.Application != VPNApplication.KeyChain))
				{
					CredentialTypeManager.PrepareCredentials(connection, connection.VPN.VPNCredentialConnectionID, CredentialRepositoryDestination.VPN, connection.VPN.PrivateVaultSearchString);
				}


				CredentialTypeManager.PrepareCredentials(connection, connection.RDP.GatewayCredentialConnectionID, CredentialRepositoryDestination.RDPGateway, connection.RDP.GatewayPrivateVaultSearchString);
				CredentialTypeManager.PrepareCredentials(connection, connection.DataEntry.CredentialConnectionID, CredentialRepositoryDestination.DataEntry, connection.DataEntry.PrivateVaultSearchString);
				CredentialTypeManager.PrepareCredentials(connection, connection.DataEntry.SendKeyCredentialConnectionID, CredentialRepositoryDestination.SendKeys);
				CredentialTypeManager.PrepareCredentials(connection, connection.Putty.ProxyCredentialConnectionID, CredentialRepositoryDestination.PuttyProxy);
			}

			int tmpPort;
			// A custom port replaces HostPort only on non-template entries whose value, after
			// variable substitution, parses as an integer. Otherwise HostPort is left unchanged.
			if (!string.IsNullOrEmpty(connection.CustomPort) && !connection.IsTemplate && int.TryParse(VariableManager.ReplaceVariables(connection.CustomPort, connection, 0, true), out tmpPort))
			{
				connection.HostPort = tmpPort;
			}

			if (applyAlternate)
			{
				if (!PrepareAlternateHost(connection))
				{
					return null;
				}
			}

			PrepareDefaultOptions(connection);

			PreparePrivateKey(connection);

			PrepareDomainOverride(connection);

			PrepareUserNameFormat(connection);

			if (applyVPN)
			{
				if (connection.VPN.Application == VPNApplication.WaykBastion && !PrepareWaykBastionVPN(connection))
				{
					return null;
				}
			}

			// The typing macro is saved before variables are applied and then put back, so it
			// stays unresolved in the result.
			string typingMacroUnresolved = connection.Events.AfterConnectionTypingMacro;
			Business.Connection resultConnection = VariableManager.ApplyVariables(false, false, connection);
			resultConnection.Events.AfterConnectionTypingMacro = typingMacroUnresolved;
			resultConnection.IsPrepared = true;

			return resultConnection;
		}

		public static bool RefreshConnections(ConnectionEngine engine = null)
		{
			if (DataSourceManager.StayDisconnected)
			{
				return true;
			}

			if (engine == null)
			{
				engine = EngineCurrencyManager.DataSourceEngine;
			}

			BaseConnectionDataSource personalDataSource = engine.DataSource;

			// During logoff the engine is emptied instead of reloaded.
			if (IsInLogOffState)
			{
				engine.Reset(true, true, true);
				return true;
			}

			bool refresh = LoadConnections(personalDataSource);
			// Migration may change the stored data, so the connections are loaded again.
			if (engine.HasRootConnection && MigrationConnectionManager.MigrateDataSource(engine))
			{
				refresh = LoadConnections(personalDataSource);
			}

			if (refresh)
			{
				using (DebugStopwatchManager.Create("ConnectionManager.RefreshConnections - LoadConnectionImages"))
				{
					ImageManager.LoadConnectionImages();
				}
			}

			RefreshDatasourceID(engine);

			if (IsReady && (personalDataSource != null))
			{
				// The analytics events are sent only when the loaded data source changes, not on
				// every refresh.
				if (personalDataSource.ID != currentDataSourceID)
				{
					currentDataSourceID = personalDataSource.ID;

					AnalyticsManager.AddDataSourceEvent(personalDataSource.GetEventInfo(engine.Stats.ItemCount));

					AnalyticsManager.SendOpenedConnectionEvents();
				}
			}

			// Also reports true while offline changes are syncing.
			return refresh || OfflineManager.IsSyncingChanges;
		}

		public static Business.Connectors.Results.RefreshConnectionResult RefreshConnections(Business.Connection connection)
		{
			if (connection == null)
			{
				bool r = RefreshConnections();
				return new Business.Connectors.Results.RefreshConnectionResult(r);
			}

			// A child entry is refreshed through its parent and then looked up again in the
			// reloaded engine.
			if (connection.Parent != null)
			{
				var result = RefreshConnections(new Business.Connection[] { connection.Parent });
				return new Business.Connectors.Results.RefreshConnectionResult(result.HasRefreshed, EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID, connection.GroupMain));
			}
			else
			{
				return RefreshConnections(new Business.Connection[] { connection });
			}
		}

		public static Business.Connectors.Results.RefreshConnectionResult RefreshConnections(Business.Connection[] connectionList)
		{
			bool isrefreshed = RefreshConnections();

			List<Business.Connection> connectionsID = new List<Business.Connection>();
			foreach (Business.Connection connection in connectionList)
			{
				// Virtual groups are kept as given because they are not looked up. Other entries
				// are re-fetched, and any that no longer exist are dropped.
				if (connection.ConnectionType == ConnectionType.Group && connection.GroupDetails.IsVirtual)
				{
					connectionsID.Add(connection);
				}
				else
				{
					Business.Connection id = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID, connection.GroupMain);
					if (id != null)
					{
						connectionsID.Add(id);
					}
				}
			}

			var result = new Business.Connectors.Results.RefreshConnectionResult(isrefreshed, connectionsID.ToArray());

			return result;
		}

		public static void RefreshDatasourceID(ConnectionEngine engine = null)
		{
			if (engine == null)
			{
				engine = EngineCurrencyManager.CurrentUIEngine;
			}

			// Stamps every cached entry with the current data source ID.
			engine.ConnectionsCache.Where(c => c != null && c.DataSourceID != DataSource.ID).ForEach(c =>
			{
				c.DataSourceID = DataSource.ID;
			});
		}

		public static void RefreshDataSourceSettings(ConnectionEngine engine = null)
		{
			if (engine == null)
			{
				engine = DataSource.Engine;
			}

			GoOfflineIfDataSourceIsNotAvailable(engine);
			LoadDataSourceSettingsFromDataSource(engine);
			DataSourceManager.ProcesDataSourceSettingsPolicies(engine);
		}

		public static string ReplaceLast(this string value, string match, string replacement)
		{
			if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(match))
				return value;
			if (replacement == null)
				replacement = string.Empty;
			// Ordinal search, so "a.b.c" with "." and "-" gives "a.b-c". An empty value or match
			// returns the value unchanged.
			int place = value.LastIndexOf(match, StringComparison.Ordinal);

			if (place < 0)
				return value;

			return value.Substring(0, place) + replacement + value.Substring(place + match.Length, value.Length - place - match.Length);
		}

		public static void ResetCache(BaseConnectionDataSource dataSource = null)
		{
			// A new ID marks anything keyed on the previous load as stale.
			LoadedDataSourceID = Guid.NewGuid();

			if (dataSource == null)
			{
				dataSource = DataSource;
			}

			dataSource.ResetConnectionCache();
			GroupInfoManager.ResetCache();
			RoleManager.ResetCache();
			SyncTypeManager.Reset();
		}

		public static void ResetServerInfo()
		{
			DataSource.ResetServerInfoCache();
		}

		public static void RestoreConnections(Business.Connection[] newConnections, ConnectionEngine engine = null)
		{
			if (engine == null)
			{
				engine = EngineCurrencyManager.CurrentUIEngine;
			}

			// The engine is cleared before the new entries are set, so old cached entries do not
			// mix in.
			engine.Reset(true, true, true);
			DoSetConnections(DataSource, newConnections);

			DataSource.RestoreConnections(newConnections);
		}

		public static void SaveConnection(BaseConnectionDataSource connectionDataSource, Business.Connection connection, Business.Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Current, bool refreshTreeWhenOffline = true, bool skipDataSourceDestination = false)
		{
			if (connection == null)
			{
				return;
			}

			// A name made only of whitespace keeps its original value.
			string strNameTrim = connection.Name.Trim();
			if (!string.IsNullOrEmpty(strNameTrim))
			{
				connection.Name = strNameTrim;
			}

			if (!skipDataSourceDestination)
			{
				switch (destination)
				{
					case ConnectionDataSourceDestination.Current:
						// Current is redirected to the private data source when that one is
						// current.
						if (PrivateConnectionManager.IsCurrent)
						{
							connectionDataSource = PrivateConnectionManager.PrivateDataSource;
						}
						break;

					case ConnectionDataSourceDestination.Private:
						connectionDataSource = PrivateConnectionManager.PrivateDataSource;
						break;
				}
			}

			ConnectionEngine engine = connectionDataSource.Engine;

			// Offline edits are stored locally and return before the subscription check.
			if (OfflineManager.IsOffline)
			{
				SaveOfflineEdit(engine, connection, refreshTreeWhenOffline);
				return;
			}

			if (connectionDataSource.IsExpired)
			{
				UIService.ShowExpiredSubscriptionMessage();
				return;
			}

			// Creation fields are stamped only when the entry is not yet in the engine. Entries
			// that already have a creator get update fields instead.
			if (string.IsNullOrEmpty(connection.CreatedBy))
			{
				Business.Connection existingConnection = engine.FindConnection(connection.ID);

				if (existingConnection == null)
				{
					connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
					connection.CreationDateTime = DateTime.UtcNow;
				}
			}
			else
			{
				connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
				connection.UpdateDateTime = DateTime.UtcNow;
			}

			DoSaveConnection(connection, original, connectionDataSource);
			DoSaveConnectionPrivateAttachment(connection, connection.EmbeddedDataInfo, connectionDataSource);
			OpenedConnectionManager.UpdateConnectionInfo(connection);
			ReSortConnections();
		}

		public static string SelectSerial(string connectionName, string serials)
		{
			string[] serial = StringUtils.SplitLines(serials);

			List<string> cleanSerial = new List<string>();
			foreach (string s in serial)
			{
				if (!string.IsNullOrEmpty(s.Trim()))
					cleanSerial.Add(s);
			}

			// Blank lines are ignored. A serial is returned only when exactly one non-blank line
			// remains. Zero lines or several lines give null.
			if (cleanSerial.Count == 0)
			{
				return null;
			}
			if (cleanSerial.Count == 1)
			{
				return cleanSerial[0];
			}
			else
			{
				return null;
			}
		}
	}
}
