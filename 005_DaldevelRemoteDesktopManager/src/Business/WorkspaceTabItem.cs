/*
 * Holds the sessions shown together as tabs in one area of a workspace split. The parameterless
 * constructor starts with an empty array, so Sessions is not null after default construction.
 */
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
	[Serializable]
	public class WorkspaceTabItem : BaseWorkspaceItem
	{
		public WorkspaceTabItem()
		{
			Sessions = new WorkspaceSessionItem[0];
		}

		public WorkspaceTabItem(float width, float height, WorkspaceSessionItem[] sessions) : base(width, height)
		{
			this.Sessions = sessions;
		}

		public WorkspaceSessionItem[] Sessions { get; set; }

		public bool ShouldSerializeConnections()
		{
			return Sessions != null && Sessions.Length != 0;
		}
	}
}
