using Daldevel.Models;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.EmbeddedView;
using Daldevel.RemoteDesktopManager.Helpers.External;
using Daldevel.RemoteDesktopManager.Helpers.OpenLink;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Managers.Legacy;
using Daldevel.RemoteDesktopManager.Managers.Usage;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Reports;
using Daldevel.RemoteDesktopManager.Reports.ConnectionReports;
using Daldevel.RemoteDesktopManager.Tasks.TaskComponents.ExternalTasks.WakeOnLan;
using Daldevel.RemoteDesktopManager.UserControls.CredentialsDetails;
using Daldevel.RemoteDesktopManager.UserControls.NotificationMessage;
using Daldevel.RemoteDesktopManager.UserControls.Starter;
using Daldevel.RemoteDesktopManager.Utils;
using Daldevel.RemoteDesktopManager.UtilsAndHelpers;
using Daldevel.RemoteDesktopManager.View;
using Daldevel.RemoteDesktopManager.View.SponsorBanner;
using Daldevel.RemoteDesktopManager.Wizard.PrivateVaultToSharedDataSourceMigration;
using Daldevel.Utils;
using GTK_RDM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EventArgs = System.EventArgs;
using System.IO;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static partial class ConnectionManager
	{
		private static void LoadConnectionsLogDebug(BaseConnectionDataSource dataSource)
		{

			BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Offline Mode : {OfflineManager.OfflineMode}"), ProfilerLevel.Debug);
			BusinessManager.ProfilerService.LogDebug(DebugStopwatchManager.IndentMessage($"Caching Type : {dataSource.SessionCachingType}"), ProfilerLevel.Debug);
			LogConnectionCacheInfo(dataSource);
		}

		/// <summary>
		/// Settings are persisted for offline use before policies are applied, so the offline copy
		/// exists even when the user cancels.
		/// </summary>
		private static void LoadDataSourceSettingsFromDataSource(ConnectionEngine engine)
		{
			if (engine == null) return;

			using (DebugStopwatchManager.Create("GetDataSourceSettings", true, ProfilerLevel.Default))
			{
				engine.DataSourceSettings = engine.DataSource.GetDataSourceSettings();                   
				OfflineManager.Save(engine.DataSource);
				if (!DataSourceManager.ApplyPolicies(engine.DataSourceSettings))
				{
					throw new UserCancelConnectionException();
				}
			}
		}

		/// <summary>
		/// Returns false when a policy blocks this client's bitness, or when freshly loaded
		/// settings leave the application offline or are refused. Private vault data sources skip
		/// every check. Throws UserCancelConnectionException when policy application is declined.
		/// </summary>
		private static bool ValidatePolicies(ConnectionEngine engine, bool hasChanged)
		{
            BaseConnectionDataSource dataSource = engine?.DataSource;
			if (dataSource == null) return false;

            if (dataSource.PrivateVaultMode) return true;

            if (PolicyManager.Policy.DisableX86 && ApplicationManager.Is32Bit)
			{
				UIService.ShowErrorMessage(MsgResources.X86ApplicationDisabled);
				return false;
			}

			if (PolicyManager.Policy.DisableX64 && ApplicationManager.Is64Bit)
			{
				UIService.ShowErrorMessage(MsgResources.X64ApplicationDisabled);
				return false;
			}

			// Only a data source change reloads the settings from the source and runs the version,
			// licence and server checks. Otherwise the cached settings are fetched once and only
			// the policies are reapplied.
			if (hasChanged)
			{
                using (DebugStopwatchManager.Create("LoadDataSourceSettingsFromDataSource", true, ProfilerLevel.Default))
				{
					LoadDataSourceSettingsFromDataSource(engine);
				}

				if (OfflineManager.IsOffline)
				{
					return false;
				}

				if (!ProcessDataSourceSettings(engine))
				{
					return false;
				}
			}
			else
			{
                using (DebugStopwatchManager.Create("GetDataSourceSettings - NoChange", true, ProfilerLevel.Default))
				{
					if (engine.DataSourceSettings == null)
					{
						engine.DataSourceSettings = dataSource.GetDataSourceSettings();
					}
				}

				if (!DataSourceManager.ApplyPolicies(engine.DataSourceSettings))
				{
					throw new UserCancelConnectionException();
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true without any checks for private vault sources or when no settings are
		/// loaded. The client version checks are skipped when running under PowerShell.
		/// </summary>
		private static bool ProcessDataSourceSettings(ConnectionEngine engine)
		{
			DataSourceSettings dsSettings = engine?.DataSourceSettings;

			if (engine?.DataSource?.PrivateVaultMode == true) return true;

            if (dsSettings == null) return true;

			if (ApplicationManager.IsRemoteDesktopManager)
			{
				if (!DataSourceSettings.AllowAccessLinuxRDM)
				{
					UIService.ShowWarningMessage(MsgResources.ConnectionRefusedTheDataSourceRefusesConnectionsFromTheLinuxRDMClient);
					return false;
				}
			}

			if (!PowerShellManager.IsPowerShell)
			{
				if (DataSourceSettings.CheckMinimalVersionLinux)
				{
					if (!ValidateMinimalVersion(engine)) return false;
				}

				if (DataSourceSettings.CheckMaximalVersionLinux)
				{
					if (!ValidateMaximalVersion(engine)) return false;
				}
			}

			DataSourceManager.ProcesDataSourceSettingsPolicies(engine);

			DataSourceManager.ProcessDataSourceSystemMessage(engine);

			RegistrationManager.TrySetSerialFromUser(engine);

			if (!string.IsNullOrEmpty(engine.DataSourceSettings.Serial))
			{
				// A data source serial is applied only when none of the licences listed in the
				// settings already carries that same serial.
				if (engine.DataSourceSettings.Licenses.IsNullOrEmpty() || engine.DataSourceSettings.Licenses.All(l => l.Serial != engine.DataSourceSettings.Serial))
				{
					// For a trial, the data source serial is tried first. An expired result
					// re-applies it with expiration ignored. An unreadable serial restores the
					// previous serial with expiration ignored.
					if (RegistrationManager.IsTrial)
					{
						var currentSerial = RegistrationManager.Serial;

						var res = RegistrationManager.SetSerial(engine.DataSourceSettings.Serial);
						if (res == RegistrationError.Expired)
						{
							RegistrationManager.SetSerial(engine.DataSourceSettings.Serial, true); // ignore expiration
						}
						else if (res == RegistrationError.UnableToReadSerial)
						{
							RegistrationManager.SetSerial(currentSerial, true); // ignore expiration
						}
					}
					else
					{
						// Outside a trial, the data source serial replaces the current one only
						// when it expires later, or when the current serial has no readable
						// expiration date.
						var expirationDateResource = RegistrationManager.GetExpirationDateFromSerial(RegistrationManager.Serial);
						var expirationDateDatasource = RegistrationManager.GetExpirationDateFromSerial(engine.DataSourceSettings.Serial, false);
						if (expirationDateDatasource != null)
						{
							if (expirationDateResource == null || expirationDateResource < expirationDateDatasource)
							{
								RegistrationManager.SetSerial(engine.DataSourceSettings.Serial, true);
							}
						}
					}
				}
			}

			// A server version mismatch for an RDMS data source is the last gate and refuses the
			// connection.
			if (!RDMSManager.CheckServerVersion(engine.DataSource as RDMSConnectionDataSource))
			{
				return false;
			}

			return true;
		}

		private static bool ValidateMaximalVersion(ConnectionEngine engine)
		{
			var version = engine.DataSourceSettings.RDMMaximalVersionLinux;
			if (!VersionUtils.IsValid(version)) return true;

			var message = engine.DataSourceSettings.MaximalLinuxVersionMessage;
			var installer = engine.DataSourceSettings.RDMInstallerPathLinux;

			if (!string.IsNullOrEmpty(version) && new Version(SystemService.AssemblyVersion) > new Version(version))
			{
				if (string.IsNullOrEmpty(message))
				{
					UIService.ShowWarningMessage(string.Format(MsgResources.DataSourceMaximalVersionCheckFailed, version, ConnectionManager.DataSource.Name));
				}
				else
				{
					UIService.ShowWarningMessage(message + "\r\n\r\n" + MsgResources.PleaseContactYourRDMAdministrator);
				}

				if (!string.IsNullOrEmpty(installer))
				{
					try
					{
						Process.Start(installer);
					}
					catch
					{
					}
				}

				if (!SecurityManager.IsAdministrator)
				{
					return false;
				}
			}

			return true;
		}

		private static bool ValidateMinimalVersion(ConnectionEngine engine)
		{
			var version = engine.DataSourceSettings.RDMMinimalVersionLinux;
			if (!VersionUtils.IsValid(version)) return true;

			var message = engine.DataSourceSettings.MinimalLinuxVersionMessage;
			var installer = engine.DataSourceSettings.RDMInstallerPathLinux;

			if (!string.IsNullOrEmpty(version) && new Version(SystemService.AssemblyVersion) < new Version(version))
			{
				if (string.IsNullOrEmpty(message))
				{
					UIService.ShowWarningMessage(string.Format(MsgResources.DataSourceVersionCheckFailled, version, ConnectionManager.DataSource.Name));
				}
				else
				{
					UIService.ShowWarningMessage(message + "\r\n\r\n" + MsgResources.PleaseContactYourRDMAdministrator);
				}

				if (!string.IsNullOrEmpty(installer))
				{
					try
					{
						Process.Start(installer);
					}
					catch { }
				}


				if (!SecurityManager.IsAdministrator)
				{
					return false;
				}
			}

			return true;
		}

		public static event Action CurrentConnectionChanged;

		/// <summary>
		/// Sorts the engine's list in place before copying it, except while the current data source
		/// is in a batch, when the unsorted list is returned. No engine outside a batch yields an
		/// empty array.
		/// </summary>
		public static Connection[] Connections
		{
			get
			{
				if (DataSource == null || !DataSource.IsInBatch)
				{
					var engine = EngineCurrencyManager.Engine(ConnectionManager.DataSource);
					if (engine == null)
					{
						return new Connection[0];
					}

					engine.InternalConnectionList.Sort(false);
				}
				
				return EngineCurrencyManager.Engine(ConnectionManager.DataSource).InternalConnectionList.ToArray();
			}
		}

        public static BaseConnectionDataSource DataSource
		{
			get
			{
				// With no data sources defined, this is null. Otherwise the first data source
				// becomes current on first access.
				if (DataSourceManager.DataSources.Length == 0) return null;

				if (currentDataSource == null)
				{
					currentDataSource = DataSourceManager.DataSources[0];
				}
				return currentDataSource;
			}
			set
			{
				// The refresh timer is stopped even when the same or a null data source is
				// assigned.
				refreshTimer.Enabled = false;

				if (value == null || value == currentDataSource) return;

				try
				{
					// Before the main form exists, only the field is set: no unselect or select
					// hooks run, no caches are reset, and no refresh happens. The changed event is
					// still raised by the outer finally.
					if (UIService.FrmMain == null)
					{
						currentDataSource = value;
						return;
					}

					if (currentDataSource != null)
					{
						currentDataSource.BeforeUnselect();

						currentDataSource.ResetConnectionCache();
					}


					SecurityManager.ClearUserInfo();
					SecurityManager.ClearUserInfo();
					currentDataSource = value;

					if (currentDataSource != null)
					{
						currentDataSource.LoadEngineData();

						currentDataSource.AfterSelect();
					}

					// Saving of option states is suspended while the view is rebuilt. The inner
					// finally re-enables it even if a refresh throws.
					OptionManager.OptionExtension.DisableSaveStates();

					try
					{
						currentDataSource.UserCancelled = false;

						currentDataSource.RestUserCache();

						RepositoryManager.ResetCache();

						UIService.FrmMain.RefreshSelectedDataSource();

						if (UIService.ViewMode != ViewMode.Summary)
						{
							RefreshConnections();
						}

						if (UIService.AllPhasesInitialized)
						{
							UIService.FrmMain.RefreshView(true);
						}

					}
					finally
					{
						OptionManager.OptionExtension.EnableSaveStates();
					}


				}
				finally
				{
					// Raised on every path past the early return, including failures, so listeners
					// always see the resulting current data source.
					DataSourceManager.InvokeDataSourceChanged(currentDataSource, EventArgs.Empty);
				}
			}
		}

		public static string DataSourceID => DataSource?.ID.ToString();
		
		public static Guid? DataSourceIDGuid => DataSource?.ID;

		/// <summary>
		/// Design mode returns a fresh empty settings object so designers never reach an engine.
		/// </summary>
		public static DataSourceSettings DataSourceSettings
		{
			get
			{
				if (ApplicationManager.DesignMode)
				{
					return new DataSourceSettings();
				}
				return EngineCurrencyManager.DataSourceEngine.DataSourceSettings;
			}
		}

		public static bool DisableRefreshTimer { get; set; }

		public static bool IsInLogOffState { get; private set; }

		public static bool IsReady { get; set; }

		public static bool IsReadyOrOffline
		{
			get
			{
				if (!RegistrationManager.IsReady) return false;
				return IsReady || OfflineManager.IsOffline;
			}
		}

		public static bool RefreshTimerRunning { get; private set; }

		public static Connection[] Sessions => Connections.Where(connection => ConnectionDefinitionManager.IsSessionType(connection: connection, checkForSwitchType: true)).ToArray();

		/// <summary>
		/// Non-template entries are redirected to the private vault while it is current, unless a
		/// flag opts out. Offline creation requires offline edit to be allowed, marks the entry as
		/// created offline, and returns before any of the online checks below.
		/// </summary>
		public static void AddConnection(BaseConnectionDataSource dataSource, Connection connection, bool isSharedTemplate, bool forceSharedConnection = false, bool skipPrivateVaultDataSourceCheck = false)
		{
            if (!skipPrivateVaultDataSourceCheck && PrivateConnectionManager.IsCurrent && !isSharedTemplate && !forceSharedConnection)
            {
                dataSource = PrivateConnectionManager.PrivateDataSource;
            }

            connection.RepositoryID = dataSource.RepositoryID;

			var dsEngine = dataSource.Engine;

			if (OfflineManager.IsOffline)
			{
				if (!OfflineManager.AllowOfflineEdit)
				{
					return;
				}

				connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
				connection.CreationDateTime = DateTime.UtcNow;
				connection.OfflineAction = OfflineAction.Create;

				if (PrivateConnectionManager.IsCurrent && !isSharedTemplate && !forceSharedConnection && dsEngine.DataSource.PrivateVaultConnectionTypeResolved != PrivateVaultConnectionType.Favorites)
				{
					DoSaveConnection(connection, null, dataSource);
				}
				else
				{
                    OfflineManager.SyncWithOffline(connection, dataSource);
                    dsEngine.InternalConnectionList.Add(connection);
                }
                
				UIService.FrmMain.RefreshView(false);

				return;
			}

			if (!IsReady) return;

			if (OfflineManager.IsOffline) return;

			if (dataSource.IsExpired)
			{
				UIService.ShowExpiredSubscriptionMessage();
				return;
			}
			
			// An entry with the same ID is removed and disposed, so adding acts as a replace.
			var conn = dsEngine.FindConnection(connection.ID);
			if (conn != null)
			{
				dsEngine.InternalConnectionList.Remove(conn);
				conn.Dispose();
			}

			connection.SharedTemplate = isSharedTemplate;
			connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
			connection.CreationDateTime = DateTime.UtcNow;

			// In a private vault that is not of the favorites type, the entry is saved but never
			// added to the in-memory list here. Shared templates are never added to the list.
			if (!PrivateConnectionManager.IsCurrent || dsEngine.DataSource.PrivateVaultConnectionTypeResolved == PrivateVaultConnectionType.Favorites)
			{
				if (!isSharedTemplate) dsEngine.InternalConnectionList.Add(connection);
				OfflineManager.Merge(dataSource, connection);
			}

			DoSaveConnection(connection, null, dataSource);
            DoSaveConnectionPrivateAttachment(connection, connection.EmbeddedDataInfo, dataSource: dataSource, forceAdjustRelativePath: true);
        }

        /// <summary>
        /// Processes entries one by one: entries that are skipped offline, not ready or expired are
        /// still saved in the final batch, because the save covers the whole list. Private vault
        /// entries created offline are appended again before saving.
        /// </summary>
        public static void AddConnections(BaseConnectionDataSource dataSource, List<Connection> connections)
		{
			var sharedConnections = new List<Connection>(); 
			var dsEngine = dataSource.Engine;
			foreach (var connection in connections)
			{
				if (PrivateConnectionManager.IsCurrent && !connection.SharedTemplate)
				{
					dataSource = PrivateConnectionManager.PrivateDataSource;
				}
				connection.RepositoryID = dataSource.RepositoryID;

				if (OfflineManager.IsOffline)
				{
					if (!OfflineManager.AllowOfflineEdit) continue;

					connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
					connection.CreationDateTime = DateTime.UtcNow;
					connection.OfflineAction = OfflineAction.Create;

					if (PrivateConnectionManager.IsCurrent && !connection.SharedTemplate)
					{
                        sharedConnections.Add(connection);
                    }
					else
					{
                        OfflineManager.SyncWithOffline(connection, dataSource);
                        dsEngine.InternalConnectionList.Add(connection);                         
						UIService.FrmMain.RefreshView(false);
					}

					continue;
				}

				if (!IsReady) continue;

				if (dataSource.IsExpired)
				{
					UIService.ShowExpiredSubscriptionMessage();
					continue;
				}

				var conn = dsEngine.FindConnection(connection.ID);
				if (conn != null)
				{
					dsEngine.InternalConnectionList.Remove(conn);
					conn.Dispose();
				}

				connection.CreatedBy = SecurityManager.CurrentWindowsUserName;
				connection.CreationDateTime = DateTime.UtcNow;

				if (!PrivateConnectionManager.IsCurrent)
				{
                    if (!connection.SharedTemplate)
                    {
						dsEngine.InternalConnectionList.Add(connection);
					}
					OfflineManager.Merge(dataSource, connection);
                }
			}

			connections.AddRange(sharedConnections);
			DoSaveConnections(connections, dataSource);
			UIService.FrmMain.RefreshView(false);
		}

		/// <summary>
		/// Same data source and ID are required. Entries in exactly one group are equal by that
		/// alone. Otherwise the main group must also match, which separates the multi-group copies
		/// of an entry.
		/// </summary>
		public static bool AreEquals(Connection c1, Connection c2)
		{
			if (c1 == null || c2 == null)
				return false;
			if (c1 == c2)
				return true;

			if (c1.DataSourceID != c2.DataSourceID || c1.ID != c2.ID)
			{
				return false;
			}
			
			if (c1.Groups.Length == 1 && c2.Groups.Length == 1)
			{
				return true;
			}

			return c1.GroupMain == c2.GroupMain;
		}

		public static bool CanCloseConnection(Connection connection)
		{
			return CanCloseConnection(new Connection[] { connection });
		}

		/// <summary>
		/// Only the first entry decides. PuTTY entries count as closable even when they are not
		/// tracked as opened.
		/// </summary>
		public static bool CanCloseConnection(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			return OpenedConnectionManager.IsOpened(currentConnections[0]) || currentConnections[0].ConnectionType == ConnectionType.Putty;
		}

		public static bool CanCloseConnections(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			foreach (Connection connection in currentConnections)
			{
				if (OpenedConnectionManager.IsOpened(connection))
				{
					return true;
				}
			}

			return false;
		}

		public static bool CanEditOnOpen(Connection connection)
		{
			if (connection == null) return false;
			
			return SecurityManager.EnableEdit(connection);
		}

		public static QuickScriptActionState CanExecuteQuickScript(Connection[] currentConnections)
		{
            if (currentConnections.IsNullOrEmpty())
            {
				return QuickScriptActionState.NothingSelected;
            }

			if (currentConnections.Any(c => c.ConnectionType == ConnectionType.RDPConfigured))
            {
				return QuickScriptActionState.FolderSelected;
            }

			return QuickScriptActionState.NothingSelected;
		}

		public static bool CanExecuteScript(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			return currentConnections.Any(c => c.ConnectionType == ConnectionType.RDPConfigured && OpenedConnectionManager.IsOpened(c));
		}

		public static bool CanExecuteTerminalScript(Connection[] currentConnections)
		{
			if (currentConnections == null || currentConnections.Length < 1) return false;

			if (currentConnections.Any(c => (c.ConnectionType == ConnectionType.Terminal && (c.SubMode == 1 || c.SubMode == 2)) || c.ConnectionType == ConnectionType.Virtualization || c.ConnectionType == ConnectionType.OpenLinks))
			{
				return !PolicyManager.Policy.DisableExecuteScriptsViaTerminal;
			}

			return false;
		}

		public static bool CanFocusConnection(Connection currentConnection)
		{
			if (currentConnection == null)
				return false;

			return CanFocusConnection(new Connection[] { currentConnection });
		}

		/// <summary>
		/// True only for exactly one opened entry that is not a Windows software entry. The type
		/// flag is not consulted.
		/// </summary>
		public static bool CanFocusConnection(Connection[] currentConnections, bool checkForConnectionType = false)
		{

            return currentConnections != null && currentConnections.Length == 1 && OpenedConnectionManager.IsOpened(currentConnections[0]) && currentConnections[0].ConnectionType != ConnectionType.WindowsSoftware;
		}

		public static bool CanLogOffConnections(Connection[] currentConnections)
		{
			if (currentConnections.IsNullOrEmpty()) return false;

            return currentConnections.Any(connection => ConnectionTypeManager.SupportLogOff(connection.ConnectionType, connection.ConnectionSubType) && ConnectionTypeManager.CanLogOff(connection));
		}

		public static bool CanUnhideConnection(Connection[] currentConnections)
		{
			if (currentConnections == null)
			{
				return false;
			}

			foreach (Connection connection in currentConnections)
			{
				if (EmbeddedViewService.CanUnhideConnection(connection))
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Gives every entry a fresh ID and rewrites every textual occurrence of each old ID inside
		/// each serialized clone. This keeps references between the entries in the batch pointing
		/// at their new counterparts. For example, two entries A and B, where B refers to A, come
		/// back as A' and B', with B' referring to A'. Entries that fail to deserialize are
		/// dropped, so the result can be shorter than the input.
		/// </summary>
		public static Connection[] ChangeConnectionsIDs(Connection[] connections)
		{
			List<Connection> lstConfigureds = new List<Connection>();
			var lstName = new List<KeyValuePair<string, string>>();
			foreach (Connection connection in connections)
			{
				lstName.Add(new KeyValuePair<string, string>(connection.ID.ToString(), Guid.NewGuid().ToString()));
			}

			foreach (Connection baseConnection in connections)
			{
				string temp = SerializationManager.SaveObjectToString(baseConnection.Clone(true, true));
				foreach (KeyValuePair<string, string> current in lstName)
				{
					temp = temp.Replace(current.Key, current.Value);
				}

				var configured = SerializationManager.LoadObjectFromString(temp, typeof(Connection)) as Connection;
				if (configured != null)
				{
					lstConfigureds.Add(configured);
				}
			}

			return lstConfigureds.ToArray();
		}

		public static Connection CloneConnection(Connection connection, bool cloneSubConnections)
		{
			if (connection == null) return null;

			// The clone drops password history. Passing false as the first argument is the
			// difference from the clone used for new IDs.
			var connectionClone = connection.Clone(false, cloneSubConnections);

			connectionClone.ClearPasswordHistory();

			return connectionClone;
		}

		public static void CloseConnection(Connection connection)
		{
			if (connection == null) return;

			OpenedConnectionManager.Close(connection.ID);
		}
		
		public static Connection[] ConnectionsNoMultiGroup()
		{
			List<Connection> lstConnections = new List<Connection>();

			// Keeps ungrouped entries and entries whose first group equals the main group. The
			// appended separators stop "A" from matching "AB".
			lstConnections.AddRange(Connections.Where(c => string.IsNullOrEmpty(c.Group) || (c.Group + ";").StartsWith(c.GroupMain + ";")));

			return lstConnections.ToArray();
		}

		/// <summary>
		/// The name is matched case-insensitively against regular, data entry, group and credential
		/// descriptors, in that order, and the first match wins. An unknown name returns null.
		/// </summary>
		public static Connection CreateConnectionByTypeName(string connectionTypeName, string subType)
		{
			foreach (ConnectionTypeDescriptor subject in ConnectionTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = CreateConnectionInstance(subject.ConnectionType, true);
					conn.ConnectionSubType = subType;
					
					return conn;
				}
			}

			foreach (DataEntryConnectionTypeDescriptor subject in DataEntryConnectionTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = DataEntryConnectionTypeManager.CreateConnection(subject.ConnectionType);
					conn.OpenEmbedded = true;

                    return conn;
				}
			}
			
			foreach (GroupConnectionTypeDescriptor subject in GroupConnectionTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = CreateConnectionInstance(ConnectionType.MultiExec, true);
					conn.GroupDetails.GroupType = subject.ConnectionType;

					return conn;
				}
			}

			foreach (CredentialResolverConnectionTypeDescriptor subject in CredentialTypeManager.Descriptors)
			{
				if (string.Equals(subject.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
				{
					var conn = CreateConnectionInstance(ConnectionType.CredentialEntry, true);
					conn.Credentials.CredentialType = subject.ConnectionType;

					return conn;
				}
			}

			return null;
		}
	}
}
