/*
 * Moves the user name, domain and password of one selected session into a new credential entry and
 * links the session to it. A dialog supplies the entry name, whether to create it in the main
 * window's current group and whether to also relink other sessions that hold the same credentials.
 * The shared helpers in RefactoringAction build the entry, find and relink matching sessions and
 * attach the link. The results go to the edited and added lists, and a confirmation message
 * follows.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using RemoteDesktopManager;
    using RemoteDesktopManager.Kernel;
    using RemoteDesktopManager.Managers;
    using RemoteDesktopManager.Properties;
    using RemoteDesktopManager.Services;

    public class ExtractCredentialEntryRefactoring : RefactoringAction
    {
        public ExtractCredentialEntryRefactoring()
        {
            this.Name = "CredentialEntry";
            this.Category = BatchActionCategory.SubConnection;
            this.LargeImage = ImageResources.RibbonExtractCredentialsLarge;
            this.SmallImage = ImageResources.RibbonExtractCredentialsSmall;
            this.Text = UIResources.mnuExtractCredentialEntry;
            this.TextRibbon = UIResources.pnlCredentialEntry;
        }

        public override bool IsEnabled(ConnectionControlStates states)
        {
            if (states == null || states.IsGroupSelected)
            {
                return false;
            }

            return states.IsSessionType && states.HasUserName && (states.CurrentConnections != null && states.CurrentConnections.Length == 1);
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

            if (connections == null || connections.Length != 1)
            {
                return false;
            }

            return this.ExtractAndApplyCredentialEntry(connections[0]);
        }

        private bool ExtractAndApplyCredentialEntry(Connection selectedConnection)
        {
            IExtractCredentialResult result = Kernel.UIService.ShowRefactoringExtractCredentialEntry(selectedConnection);

            // A null result means the dialog was dismissed.
            if (result == null)
            {
                return false;
            }

            string newCredentialEntryName = result.NewCredentialEntryName;
            bool createInSameGroup = result.CreateCredentialInSameGroup;
            bool applyForAll = result.ApplyToAllMatchingSession;

            // An empty group is used unless the user asked for the main form's current group.
            string group = string.Empty;
            if (createInSameGroup)
            {
                group = Kernel.UIService.FrmMain.CurrentGroup;
            }

            Connection newCredential = RefactoringAction.GetNewCredentialEntryFromConnection(selectedConnection, newCredentialEntryName, group);

            // Null here means the session holds no credentials to extract.
            if (newCredential == null)
            {
                return false;
            }

            int oldEntryCount = 0;
            if (applyForAll)
            {
                Connection[] oldCredentialsConnections = RefactoringAction.SearchAndApplyToAllMatchingSession(this, selectedConnection, newCredential.ID.ToString());

                // Null means the user cancelled the matching list; returning here aborts the whole
                // extraction, so the new entry is never marked as added. An empty array, meaning
                // nothing matched, continues normally.
                if (oldCredentialsConnections == null)
                {
                    return false;
                }

                foreach (Connection connection in oldCredentialsConnections)
                {
                    // SearchAndApplyToAllMatchingSession already relinked these; attaching again
                    // sets the same ID and clears the group and stored credentials once more.
                    RefactoringAction.AttachCredentialEntryToConnection(connection, newCredential);
                }

                this.MarkAsEdited(oldCredentialsConnections);

                oldEntryCount = oldCredentialsConnections.Length;
            }

            RefactoringAction.AttachCredentialEntryToConnection(selectedConnection, newCredential);

            this.MarkAsEdited(selectedConnection);
            this.MarkAsAdded(newCredential);

            if (oldEntryCount == 0)
            {
                Kernel.UIService.ShowMessage(MsgResources.CredentialEntryHasBeenCreatedSuccesfullyAndSessionHasBeenLinkedToIt);
            }
            else
            {
                // The count adds one for the selected session: three relinked matches produce a
                // message about four sessions.
                Kernel.UIService.ShowMessage(string.Format(MsgResources.CredentialEntryHasBeenCreatedSuccesfullyAndXsessionsHaveBeenLinkedToIt, oldEntryCount + 1));
            }

            return true;
        }
    }
}
