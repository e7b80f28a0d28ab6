/*
 * Refers to one session by its Guid inside a tab, and records whether that session is marked as
 * broadcasting.
 */
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
	[Serializable]
	public class WorkspaceSessionItem
	{
		public WorkspaceSessionItem()
		{
		}

		public WorkspaceSessionItem(Guid id, bool isBroadcasting = false)
		{
			ID = id;
			IsBroadcasting = isBroadcasting;
		}

		public Guid ID { get; set; }

		public bool IsBroadcasting { get; set; }
	}
}
