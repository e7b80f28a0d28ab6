/*
 * Divides its area among child items, vertically or not, and nests further splits or tabs as
 * children. It walks that tree recursively to gather every session and to check that each tab
 * holds at least one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
	public class WorkspaceSplitItem : BaseWorkspaceItem
    {
        public WorkspaceSplitItem()
        {
            Children = new BaseWorkspaceItem[0];
        }

        public WorkspaceSplitItem(float width, float height, bool isVertical, BaseWorkspaceItem[] children) : base(width, height)
        {
            IsVertical = isVertical;
            Children = children;
        }

        public BaseWorkspaceItem[] Children { get; set; }

        [DefaultValue(false)]
        public bool IsVertical { get; set; }

        /// <summary>
        /// Depth-first, in child order: nested splits are expanded in place before later siblings,
        /// so [tab(A,B), split[tab(C)]] yields A, B, C.
        /// </summary>
        public WorkspaceSessionItem[] GetAllSessions()
        {
            List<WorkspaceSessionItem> sessions = new List<WorkspaceSessionItem>();

            foreach (var item in Children)
            {
                var splitItem = item as WorkspaceSplitItem;
                if (splitItem != null)
                {
                    sessions.AddRange(splitItem.GetAllSessions());
                    continue;
                }

                var tab = item as WorkspaceTabItem;
                if (tab != null)
                {
                    sessions.AddRange(tab.Sessions);
                }
            }

            return sessions.ToArray();
        }

		/// <summary>
		/// Returns false as soon as any tab at any depth has null or zero sessions. A split with no
		/// children, or only empty splits, counts as valid.
		/// </summary>
		public bool IsValid()
	    {
		    foreach (var item in Children)
		    {
		        var splitItem = item as WorkspaceSplitItem;
		        if (splitItem != null)
		        {
			        if (!splitItem.IsValid())
				        return false;
			        continue;
		        }

		        var tab = item as WorkspaceTabItem;
		        if (tab != null)
		        {
			        if (tab.Sessions == null || tab.Sessions.Length < 1)
				        return false;
		        }
		    }

		    return true;
	    }
        /// <summary>
        /// Leaves a null or empty child list out of the serialized output.
        /// </summary>
        public bool ShouldSerializeChildren()
        {
            return Children != null && Children.Length != 0;
        }
    }
}
