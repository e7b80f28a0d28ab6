/*
 * Brings stored connections up to the current data version by running an ordered list of migration
 * actions. The list is built once, and an action's position is also a version number: the action
 * at index i-1 upgrades data to version 1.i. MigrateDataSource walks the whole data source forward
 * from the root's stored DataVersion and saves the new version after each step, inside a batch.
 * MigrateConnection runs every action on one connection and its children, and saves only if
 * something changed. Both do nothing unless the user is an administrator.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers.Migrate;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public static class MigrationConnectionManager
	{
		/// <summary>
		/// Order matters because an action's index plus one is the DataVersion it produces, so new
		/// actions belong at the end.
		/// </summary>
		private static readonly List<MigrateConnectionAction> actions;

		static MigrationConnectionManager()
		{
			actions = new List<MigrateConnectionAction>();
			actions.Add(new MigrateConnectionAction());
			actions.Add(new MigrateLegacyConnectionAction());
			actions.Add(new MigrateRtfSecureNoteAction());
			actions.Add(new MigrateWalletAction());
			actions.Add(new MigrateAlarmAndCustomAction());
			actions.Add(new MigrateIntegratedSessionAddOnsAction());
		}

		public static MigrateConnectionAction[] Actions => actions.ToArray();

		public static void MigrateConnection(BaseConnectionDataSource dataSource, Connection connection)
		{
			if (connection == null)
			{
				return;
			}

			if (!SecurityManager.IsAdministrator)
			{
				return;
			}

			// Each DoMigrate and DoMigrateChild call sits before the "||" so it always runs; with
			// hasChanged first, the first change would short-circuit and later children would be
			// skipped.
			var hasChanged = DoMigrate(connection);

			connection.Children.ForEach(child =>
			{
				hasChanged = DoMigrate(child) || hasChanged;
				hasChanged = DoMigrateChild(child) || hasChanged;
			});

			// One save covers the parent and all its children; with a null data source, changes
			// stay in memory only.
			if (hasChanged && dataSource != null)
			{
				ConnectionManager.SaveConnection(dataSource, connection);
			}
		}

		public static bool MigrateDataSource(ConnectionEngine engine)
		{
			var dataSource = engine.DataSource;
			var root = engine.RootConnection;
			var connections = engine.Connections;

			var hasChanged = false;

			// Any of these conditions means the data source cannot or should not be written, so
			// nothing runs and false is returned.
			if (!SecurityManager.IsAdministrator || !ConnectionManager.IsReady || OfflineManager.IsOffline || dataSource.IsReadOnly || !dataSource.CanMigrateDataSource() || RepositoryManager.IsNoneRepositoryCurrent || RegistrationManager.IsLimitedMode)
			{
				return false;
			}

			if (dataSource.PrivateVaultMode)
			{
				return false;
			}

			// Without a root there is no stored version, so the data is treated as version 1.
			int dataVersion = 1;
			if (root == null)
			{
				if (!dataSource.PrivateVaultMode)
				{
					LogManager.LogDebug("Migrating data - root is null");
				}
			}
            else
            {
				dataVersion = root.Root.DataVersion;
			}

			using (DebugStopwatchManager.Create($"MigrateDataSource: version 1.{dataVersion}"))
			{
				// Example: a root at DataVersion 4 with six actions runs i = 5 and 6, that is
				// actions[4] and actions[5], and ends at DataVersion 6; a DataVersion of 6 or more
				// goes to the up-to-date branch.
				if (dataVersion < actions.Count)
				{
					Kernel.UIService.ShowWaitProgress(string.Format(MsgResources.MigratingDataContentToVersionX, 1), actions.Count - 1, progressWindow =>
					{
						try
						{
							for (var i = dataVersion + 1; i <= actions.Count; i++)
							{
								progressWindow.SetProgress(i);
								var version = $"1.{i}";
								LogManager.LogDebug(string.Format(MsgResources.MigratingDataContentToVersionX, version));

								dataSource.BeginBatch();
								try
								{
									var action = actions[i - 1];
									hasChanged = action.Migrate(connections) || hasChanged;

									// Saving after each step means the root always records the
									// last version whose action has run.
									if (root != null)
									{
										root.Root.DataVersion = i;
										dataSource.Engine.SaveRoot(root);
										LogManager.LogDebug("Migrating data - saving root");
									}
								}
								finally
								{
									dataSource.EndBatch();
								}
							}

						}
						catch (UnauthorizedAccessException ex)
						{
							// Access and I/O failures stop the loop and report no change.
							LogManager.LogDebug(ex);
							hasChanged = false;
						}
						catch (IOException ex)
						{
							LogManager.LogDebug(ex);
							hasChanged = false;
						}
					});
				}
				else
				{
					LogManager.LogDebug("Migrating data - up to date");
				}
			}
			return hasChanged;
		}

		internal static void MigrateInDevelopment(Connection[] connections, MigrateConnectionAction migrate)
		{
			if (migrate == null)
			{
				return;
			}

			migrate.Migrate(connections);
		}

		/// <summary>
		/// Runs every action on one connection, without stopping at the first that reports a
		/// change, and returns true if any did.
		/// </summary>
		private static bool DoMigrate(Connection connection)
		{
			var hasChanged = false;

			foreach (var migrateConnectionAction in actions)
			{
				if (migrateConnectionAction.Migrate(connection))
				{
					hasChanged = true;
				}
			}

			return hasChanged;
		}

		private static bool DoMigrateChild(Connection child)
		{
			if (child != null && child.Group != String.Empty)
			{
				child.Group = "";
				return true;
			}

			return false;
		}
	}
}
