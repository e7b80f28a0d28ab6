/*
 * Keeps per-kind counts of the connections held by a ConnectionEngine's InternalConnectionList.
 * The constructor subscribes to the list's Dirty event, which only sets a flag. SetCounts must
 * then be called to recompute, and it does nothing while the flag is clear, so the counts stay
 * stale until it runs. EntryCount and VirtualGroupCount are computed on every read instead of
 * being stored.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class ConnectionEngineStats
	{
		/// <summary>
		/// Starts false, so a SetCounts call before any Dirty event leaves every count at zero.
		/// </summary>
		private bool isDirty;
		internal ConnectionEngine Engine { get; private set; }

		internal ConnectionEngineStats(ConnectionEngine engine)
		{
			this.Engine = engine;
			engine.InternalConnectionList.Dirty += this.InternalConnectionList_Dirty;
		}

		public int CertificateCount { get; private set; }

		public int ContactCount { get; private set; }

		public int CredentialCount { get; private set; }

		public int DataEntryCount { get; private set; }

		public int DocumentCount { get; private set; }

		public int EntryCount
		{
			// VPN and synchronizer sessions are already inside SessionCount, and certificates
			// inside DocumentCount, so they are not added again; groups and ItemCount are left
			// out.
			get { return this.SessionCount + this.DataEntryCount + this.CredentialCount + this.SubConnectionCount + this.DocumentCount + this.ContactCount + this.SessionScriptToolCount; }
		}

		public int GroupCount { get; private set; }

		public int ItemCount { get; private set; }

		public int SessionCount { get; private set; }

		public int SessionScriptToolCount { get; private set; }

		public int SubConnectionCount { get; private set; }

		public int SynchronizerCount { get; private set; }

		public int VirtualGroupCount
		{
			get
			{
				var connectionGroups = this.Engine.Groups;

				// The non-group connections are ConnectionsCache minus the engine's Groups.
				var connections = this.Engine.ConnectionsCache.Except(connectionGroups).ToArray();
				var names = connectionGroups.Select(c => c.Group).ToArray();

				// Each Group string may hold several paths separated by ';'; each path is expanded
				// by Connection.SplitGroup, and the names are flattened and de-duplicated before
				// those matching a real group's Group are removed.
				var allDefinedVirtualGroups = connections.Select(c => c.Group.Split(';'))
				                                         .SelectMany(g => g)
				                                         .Select(Connection.SplitGroup)
				                                         .SelectMany(g => g)
				                                         .Distinct()
				                                         .ToList();

				var virtualGroups = allDefinedVirtualGroups.Except(names).ToList();

				return virtualGroups.Count();
			}
		}

		public int VPNCount { get; private set; }

		internal void SetCounts()
		{
			if (!this.isDirty)
				return;

			// The flag is cleared before recounting, so a Dirty event raised during the loop marks
			// the stats again for the next call.
			this.isDirty = false;
			this.SessionCount = 0;
			this.GroupCount = 0;
			this.CredentialCount = 0;
			this.DataEntryCount = 0;
			this.DocumentCount = 0;
			this.CertificateCount = 0;
			this.ContactCount = 0;
			this.SessionScriptToolCount = 0;
			this.SubConnectionCount = 0;
			this.ItemCount = 0;
			this.SynchronizerCount = 0;
			this.VPNCount = 0;

			try
			{
				// Iterates the list's cached array snapshot rather than the live List.
				foreach (Connection c in this.Engine.InternalConnectionList.ToArray())
				{
					if (!(c is null))
					{
						// Children are counted for every non-null connection, shortcuts included.
						this.SubConnectionCount += c.Children.Length;

						// Shortcuts add to no count other than SubConnectionCount.
						if (c.ConnectionType != ConnectionType.Shortcut)
						{
							// ItemCount includes every other non-shortcut of any category, except
							// shared templates.
							if (!c.SharedTemplate)
								this.ItemCount++;

							// The else-if chain puts each connection in at most one category, and
							// the first matching check in this order wins.
							if (ConnectionDefinitionManager.IsGroupType(c, true))
							{
								this.GroupCount++;
							}
							else if (ConnectionDefinitionManager.IsCredentialType(c, true))
							{
								this.CredentialCount++;
							}
							else if (ConnectionDefinitionManager.IsDataEntryType(c, true))
							{
								this.DataEntryCount++;
							}
							else if (ConnectionDefinitionManager.IsSessionType(c, true))
							{
								if (c.ConnectionType == ConnectionType.VPN)
									this.VPNCount++;
								else if (c.ConnectionType == ConnectionType.Synchronizer)
									this.SynchronizerCount++;

								// VPN and synchronizer entries are also counted as sessions.
								this.SessionCount++;
							}
							else if (ConnectionDefinitionManager.IsSessionScriptToolType(c, true))
							{
								this.SessionScriptToolCount++;
							}
							else if (ConnectionDefinitionManager.IsDocumentType(c, true))
							{
								if (c.Document.DocumentType == DocumentConnectionType.Certificate)
									this.CertificateCount++;

								this.DocumentCount++;
							}
							else if (ConnectionDefinitionManager.IsContactType(c, true))
							{
								this.ContactCount++;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                // If an exception stops the loop, the partial counts remain and isDirty stays
                // false, so no recount happens until the next Dirty event.
                LogManager.LogDebug(ex, false, true);
            }
		}

		private void InternalConnectionList_Dirty()
		{
			this.isDirty = true;
		}
	}
}
