/*
 * Abstract base for workspace layout items, holding a width and a height. XmlInclude registers the
 * split and tab item subclasses so XmlSerializer can write and read them through this base type.
 * XmlSerializer also needs the parameterless constructor.
 */
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
	[Serializable]
	[XmlInclude(typeof(WorkspaceSplitItem))]
	[XmlInclude(typeof(WorkspaceTabItem))]
	public abstract class BaseWorkspaceItem
	{
		public BaseWorkspaceItem()
		{

		}

		public BaseWorkspaceItem(float width, float height)
		{
			this.Width = width;
			this.Height = height;
		}

		[System.ComponentModel.DefaultValue(0)]
		public float Height { get; set; }

		[System.ComponentModel.DefaultValue(0)]
		public float Width { get; set; }
	}
}
