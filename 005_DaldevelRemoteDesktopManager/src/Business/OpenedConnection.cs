using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A session that is open for an entry: which entry, since when, and how to close or focus it.
	/// </summary>
	public abstract class OpenedConnection
	{
		protected OpenedConnection(Guid connectionId, ConnectionType connectionType, string connectionSubType, string title, OpenedMode openedMode, DateTime startTime)
		{
			ConnectionID = connectionId;
			ConnectionType = connectionType;
			ConnectionSubType = connectionSubType;
			Title = title;
			OpenedMode = openedMode;
			StartTime = startTime;
		}

		public Guid ConnectionID { get; private set; }

		public string ConnectionSubType { get; private set; }

		public ConnectionType ConnectionType { get; private set; }

		public OpenedMode OpenedMode { get; private set; }

		public DateTime StartTime { get; private set; }

		public string Title { get; private set; }

		public abstract void Close();

		public abstract void Focus();
	}
}
