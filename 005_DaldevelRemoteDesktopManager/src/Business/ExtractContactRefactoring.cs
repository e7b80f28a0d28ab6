/*
 * Creates a contact entry from the contact data held in one selected entry's meta information. It
 * is enabled only when exactly one connection is current, that connection has contact data and it
 * is not already a contact. It is visible only to administrators or under the private connection
 * service. The new entry is reported through MarkAsAdded, and the source entry is not marked as
 * edited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using RemoteDesktopManager;
    using RemoteDesktopManager.Kernel;
    using RemoteDesktopManager.Managers;
    using RemoteDesktopManager.Properties;

    public class ExtractContactRefactoring : RefactoringAction
    {
        public ExtractContactRefactoring()
        {
            this.Name = "ContactDefault";
            this.Category = BatchActionCategory.SubConnection;
            this.LargeImage = ImageResources.RibbonExtractContactLarge;
            this.SmallImage = ImageResources.RibbonExtractContactSmall;
            this.Text = UIResources.mnuExtractContact;
            this.TextRibbon = UIResources.gbContact;
        }

        public override bool IsEnabled(ConnectionControlStates states)
        {
            if (states == null || states.IsGroupSelected)
            {
                return false;
            }

            return !states.IsContact && states.HasContact && (states.CurrentConnections != null && states.CurrentConnections.Length == 1);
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

            // Exactly one connection is required; an empty or multi-entry array returns false.
            if (connections == null || connections.Length != 1)
            {
                return false;
            }

            return this.ExtractContactDefault(connections[0]);
        }

        private bool ExtractContactDefault(Connection selectedConnection)
        {
            if(!selectedConnection.MetaInformation.HasContact)
            {
                return false;
            }

            // The clone takes its name from the meta information's name label, so the new contact
            // is listed under the contact's name rather than the session's.
            var newContact = selectedConnection.Clone(false, false);
            newContact.ConnectionType = ConnectionType.Contact;
            newContact.Name = newContact.MetaInformation.NameLabel;

            this.MarkAsAdded(newContact);

            return true;
        }
    }
}
