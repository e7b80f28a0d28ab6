/*
 * Pulls the VPN settings of one selected session out into a new VPN entry and makes the session
 * use that entry as an existing-session VPN. After a dialog supplies the name,
 * GetNewVpnFromConnection builds the entry from the session's VPN settings.
 * AttachExistingVpnToConnection then rewrites the session to point at the new entry. The new entry
 * is marked as added and the session as edited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using RemoteDesktopManager;
    using RemoteDesktopManager.Kernel;
    using RemoteDesktopManager.Managers;
    using RemoteDesktopManager.Properties;

    public class ExtractVPNRefactoring : RefactoringAction
    {
        public ExtractVPNRefactoring()
        {
            this.Name = "VPN";
            this.Category = BatchActionCategory.SubConnection;
            this.LargeImage = ImageResources.RibbonExtractVPNLarge;
            this.SmallImage = ImageResources.RibbonExtractVPNSmall;
            this.Text = UIResources.mnuExtractVPN;
            this.TextRibbon = UIResources.pnlHomeVPN;
        }

        public override bool IsEnabled(ConnectionControlStates states)
        {
            if (states == null || states.IsGroupSelected)
            {
                return false;
            }

            return states.IsSessionType && states.HasNoExistingSessionVPN && (states.CurrentConnections != null && states.CurrentConnections.Length == 1);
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

            if (connections == null || connections.Length != 1)
            {
                return false;
            }

            return this.ExtractAndApplyVPN(connections[0]);
        }

        private bool ExtractAndApplyVPN(Connection selectedConnection)
        {
            // A null name means the dialog was cancelled.
            string newVPNName = UIService.ShowRefactoringNewVPNEntry(selectedConnection);
            if(newVPNName == null)
            {
                return false;
            }

            // The entry must be built before the session is rewritten, because
            // GetNewVpnFromConnection reads the session's VPN application and VPN credential link,
            // which AttachExistingVpnToConnection then overwrites.
            Connection newVPN = RefactoringAction.GetNewVpnFromConnection(selectedConnection, newVPNName);

            this.MarkAsAdded(newVPN);

            RefactoringAction.AttachExistingVpnToConnection(selectedConnection, newVPN);

            this.MarkAsEdited(selectedConnection);

            UIService.ShowMessage(MsgResources.VPNEntryHasBeenCreatedSuccesfullyAndSessionHasBeenLinkedToIt);

            return true;
        }
    }
}
