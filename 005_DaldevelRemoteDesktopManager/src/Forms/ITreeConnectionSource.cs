/*
 * A connection source backed by a tree list. It exposes the tree and its selected nodes, expands
 * or collapses everything, and selects connections or groups. It also gathers a group node's
 * connections, and marks an entry connected or disconnected by id, group name and remote app name.
 */
using Daldevel.RemoteDesktopManager.Business;
using Client;

namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface ITreeConnectionSource : IConnectionSource
    {
        ITreeListNode[] CurrentSelectedNodes { get; }
        ITreeList TreeView { get; }
        void CollapseAll();
        Connection[] GetGroupConnections(ITreeListNode nodeParam, bool includeConnectionGroup);
        void ExpandAll();
        void SelectConnection(Connection connection, bool extendSelection);
        void SelectGroup(string groupName, ConnectionRootType connectionRootType);
        void UpdateConnectedConnection(System.Guid id, string groupName, string remoteAppName);
        void UpdateDisconnectedConnection(System.Guid id, string groupName, string remoteAppName);
    }
}
