/*
 * Wraps a List of Connection with three lazily built caches: an array snapshot, a lookup of group
 * connections keyed by GroupMain, and a lookup from child ID to parent connection. Every mutator
 * sets IsDirty, which drops all three caches, clears the sorted flag and raises Dirty so that
 * listeners such as ConnectionEngineStats can recount. Sort orders the list once and then skips
 * further calls until the next change, unless it is forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public class InternalConnectionList
	{
		/// <summary>
		/// Holds the snapshot returned by ToArray; null means the next call rebuilds it.
		/// </summary>
		Connection[] cachedArray;
		readonly object groupsLock = new object();
		Dictionary<string, Connection> groups;
		bool isSorted;
		readonly object parentsLock = new object();
		Dictionary<Guid, Connection> parents;

		public List<Connection> List { get; } = new List<Connection>();

		public int Count
		{
			get { return this.List.Count; }
		}

		public Dictionary<string, Connection> GroupsCached
		{
			get
			{
				if (this.groups is object)
					return this.groups;

				lock (this.groupsLock)
				{
					try
					{
						// Grouping before ToDictionary keeps only the first group in list order
						// for a repeated GroupMain, so duplicate keys do not throw.
						return this.groups = this.List.Where(c => !(c is null) && c.ConnectionType == ConnectionType.Group).ToList()
                            .GroupBy(t => t.GroupMain, r => r).ToDictionary(f => f.Key, f => f.FirstOrDefault());
					}
					catch
					{
						// The fallback runs only if the first attempt throws, and it copies the
						// list with ToList before filtering.
						return this.groups = this.List.ToList().Where(c => !(c is null) && c.ConnectionType == ConnectionType.Group)
							.GroupBy(t => t.GroupMain, r => r).ToDictionary(f => f.Key, f => f.FirstOrDefault());
					}
				}
			}
		}

		public Dictionary<Guid, Connection> ParentsCached
		{
			get
			{
				if (this.parents is object)
					return this.parents;

				lock (this.parentsLock)
				{
					try
					{
						// Maps each child ID to its parent. When two parents list the same child,
						// the first in list order wins: parents P1 and P2 that both hold child X
						// give {X: P1}.
						return this.parents = this.List.Where(c => !(c is null) && c.Children.Length > 0)
						                          .ToArray()
						                          .SelectMany(parentConnection => parentConnection.Children.Select(childConnection => new KeyValuePair<Guid, Connection>(childConnection.ID, parentConnection)))
						                          .GroupBy(kv => kv.Key)
						                          .ToDictionary(kv => kv.Key, kv => kv.FirstOrDefault().Value);
					}
					catch
					{
						return this.parents = this.List.ToArray()
							.Where(c => !(c is null) && c.Children.Length > 0)
							.SelectMany(parentConnection => parentConnection.Children.Select(childConnection => new KeyValuePair<Guid, Connection>(childConnection.ID, parentConnection)))
							.GroupBy(kv => kv.Key)
							.ToDictionary(kv => kv.Key, kv => kv.FirstOrDefault().Value);
                    }
				}
			}
		}

		public event Action Dirty;

		public bool IsDirty
		{
			// True whenever the list has not been sorted since its last change.
			get { return !this.isSorted; }
			private set
			{
				// Assigning false is ignored; only Sort sets isSorted back.
				if (!value)
					return;

				this.isSorted = false;
				this.cachedArray = null;
				// Clearing the dictionary before dropping it means a caller still holding the old
				// GroupsCached result sees it empty.
				this.groups?.Clear();
				this.groups = null;
				this.parents = null;
				this.Dirty?.Invoke();
			}
		}

		public void Add(Connection connection)
		{
			if (connection is null)
				return;

			this.List.Add(connection);
			this.IsDirty = true;
		}

		public void AddRange(Connection[] connections)
		{
			if (connections is null || connections.Length == 0)
				return;

			// A null or empty array returns early, so no Dirty event is raised.
			this.List.AddRange(connections);
			this.IsDirty = true;
		}

		public void Clear(bool dispose = true)
		{
			// With dispose true, every connection is disposed before the list is emptied; with
			// false, connections are only removed.
			if (dispose)
				this.List.ForEach(c =>
				{
					c.Dispose();
				});

			this.List.Clear();
			this.IsDirty = true;
		}


		public void MarkAsDirty()
		{
			this.IsDirty = true;
		}
		
		public void Remove(Connection connection)
		{
			if (connection is null)
				return;

			this.List.Remove(connection);
			this.IsDirty = true;
		}

		public void RemoveAll(Predicate<Connection> match)
		{
			// Marks the list dirty even when no connection matched.
			this.List.RemoveAll(match);
			this.IsDirty = true;
		}

		public void Sort(bool forceSort = false)
		{
			// An empty list returns without setting isSorted, so IsDirty stays true.
			if (this.List.Count == 0)
				return;

			if (this.isSorted && !forceSort)
				return;

			this.SortConnections();

			// Only the array snapshot is dropped after reordering; GroupsCached and ParentsCached
			// are kept.
			this.cachedArray = null;
			this.isSorted = true;
		}

		public Connection[] ToArray()
		{
			// The same array instance is returned until a change or a sort, so all callers share
			// it.
			return this.cachedArray ?? (this.cachedArray = this.List.ToArray());
		}

		void SortConnections()
		{
			VariableManager.Initialize();

			try
			{
				this.List.Sort(ConnectionManager.SortConnection);
			}
			catch (Exception ex)
			{
                // A failed sort is only logged, and Sort still marks the list as sorted.
                LogManager.LogDebug(ex, false, true);
            }
		}
	}
}
