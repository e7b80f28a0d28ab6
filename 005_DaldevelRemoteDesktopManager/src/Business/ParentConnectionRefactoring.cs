/*
 * Moves the selected top-level entries under another top-level entry that the user picks in a
 * dialog. GetNewParent offers the candidates and resolves the choice to the stored connection.
 * DoExecute records the parent's existing children and lets ActionService.ParentConnections
 * perform the move. It then reports the parent as edited, the passed-in selections as deleted, and
 * only the newly added children for selection.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Collections.Generic;
    using RemoteDesktopManager.Kernel;
    using RemoteDesktopManager.Managers;
    using RemoteDesktopManager.Properties;
    using RemoteDesktopManager.Services;

    public class ParentConnectionRefactoring : RefactoringAction
    {
        public ParentConnectionRefactoring()
        {
            this.Name = "ParentConnection";
            this.Category = BatchActionCategory.Hierarchy;
            this.LargeImage = ImageResources.RibbonRefactorParentLarge;
            this.SmallImage = ImageResources.RibbonRefactorParentSmall;
            this.Text = UIResources.lblParentConnection;
            this.TextRibbon = UIResources.lblParent;
        }

        public override bool IsEnabled(ConnectionControlStates states)
        {
            if (states == null || states.IsGroupSelected)
            {
                return false;
            }

            // Enabled only when the selection can become children and contains no child, no parent
            // and no root.
            return states.IsChildable && !states.IsChildSelected && !states.IsParentSelected && !states.IsRootSelected;
        }

        public override bool IsVisible(ConnectionControlStates states)
        {
            if (states == null)
            {
                return false;
            }

            return (SecurityManager.IsAdministrator || Kernel.PrivateConnectionService.IsCurrent);
        }

        protected override bool DoExecute(Connection[] connections)
        {
            this.Reset();

            if (connections == null)
            {
                return false;
            }

            bool useParentCredential;
            bool useInheritedVPN;

            Connection newParent = this.GetNewParent(connections, out useParentCredential, out useInheritedVPN);
            if (newParent == null)
            {
                return false;
            }

            // The parent's current children are captured before the move so they can be told apart
            // from the ones it gains: with existing children A and B and selections C and D, only
            // the children whose IDs are not A's or B's get their group blanked and are selected.
            var childIDs = new List<System.Guid>();
            foreach (Connection child in newParent.Children)
            {
                childIDs.Add(child.ID);
            }

            Connection convertedConnection = Kernel.ActionService.ParentConnections(newParent, connections, useParentCredential, useInheritedVPN);
            if (convertedConnection == null)
            {
                return false;
            }

            Connection[] allConvertedConnections = ExcludeConnections(childIDs, convertedConnection.Children);
            foreach (Connection connection in allConvertedConnections)
            {
                connection.Group = global::System.String.Empty;
            }

            this.MarkAsEdited(convertedConnection);
            this.MarkAsDeleted(connections);
            this.MarkAsToSelect(allConvertedConnections);

            return true;
        }

        private Connection GetNewParent(Connection[] selectedConnections, out bool useParentCredentials, out bool useInheritedVPN)
        {
            // Both flags stay false when the dialog is cancelled.
            useParentCredentials = false;
            useInheritedVPN = false;

            IRefactoringSelectParentResult result = Kernel.UIService.ShowRefactoringSelectConnectionForParent(AvailableParents(selectedConnections));

            if (result.Canceled)
            {
                return null;
            }

            useParentCredentials = result.UseParentCredentials;
            useInheritedVPN = result.UseInheritedVPN;

            // The dialog works on clones from AvailableParents that keep the source IDs, so the
            // choice is looked up by ID to obtain the stored connection.
            return EngineCurrencyManager.DataSourceEngine.FindConnection(result.NewParent.ID, null);
        }
    }
}
