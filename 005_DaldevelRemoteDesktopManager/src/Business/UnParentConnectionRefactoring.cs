/*
 * Detaches the selected child entries from their parents after the user confirms. The parents' IDs
 * are gathered first, and ActionService.UnParentSubConnections then performs the detach and
 * returns the affected connections. The parents are filtered out so that only the former children
 * are selected, while every returned connection is marked as edited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Collections.Generic;
    using RemoteDesktopManager.Kernel;
    using RemoteDesktopManager.Managers;
    using RemoteDesktopManager.Properties;

    public class UnParentConnectionRefactoring : RefactoringAction
    {
        public UnParentConnectionRefactoring()
        {
            this.Name = "UnParentConnection";
            this.Category = BatchActionCategory.Hierarchy;
            this.LargeImage = ImageResources.RibbonRefactorUnParentLarge;
            this.SmallImage = ImageResources.RibbonRefactorUnParentLarge;
            this.Text = UIResources.lblUnParentConnection;
            this.TextRibbon = UIResources.lblUnParent;
        }

        public override bool IsEnabled(ConnectionControlStates states)
        {
            if (states == null || states.IsGroupSelected)
            {
                return false;
            }

            // Enabled only when every selected entry is a child.
            return states.IsAllChildren;
        }

        public override bool IsVisible(ConnectionControlStates states)
        {
            if (states == null)
            {
                return false;
            }

            return (SecurityManager.IsAdministrator || PrivateConnectionService.IsCurrent);
        }

        protected override bool DoExecute(Connection[] connections)
        {
            this.Reset();

            if (connections == null)
            {
                return false;
            }

            if (!UIService.ShowConfirmationMessage(MsgResources.DoYouReallyWantToUnParentTheSelectedEntries, false, global::System.Windows.Forms.MessageBoxIcon.Question))
            {
                return false;
            }

            // Parent IDs are read before the detach, while the Parent links are still in place. If
            // the returned array holds parent P and its children A and B, all three are marked
            // edited and only A and B are selected.
            List<System.Guid> parentIDs = this.GetParentIDs(connections);
            Connection[] allConvertedConnections = ActionService.UnParentSubConnections(connections);

            if (allConvertedConnections == null)
            {
                return false;
            }

            Connection[] allConnections = ExcludeConnections(parentIDs, allConvertedConnections);

            this.MarkAsEdited(allConvertedConnections);
            this.MarkAsToSelect(allConnections);

            return true;
        }

        private List<System.Guid> GetParentIDs(IEnumerable<Connection> connections)
        {
            var parentIDs = new List<System.Guid>();
            foreach (Connection connection in connections)
            {
                // Entries without a parent are skipped, and a parent shared by several selections
                // is listed once.
                if (connection.Parent != null && !parentIDs.Contains(connection.Parent.ID))
                {
                    parentIDs.Add(connection.Parent.ID);
                }
            }
            return parentIDs;
        }
    }
}
