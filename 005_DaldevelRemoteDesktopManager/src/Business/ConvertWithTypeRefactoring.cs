/*
 * Converts the selected session entries to another connection type that the user picks in a
 * dialog, producing one cloned entry per selection. The action is visible only to administrators
 * or when the private connection service is current. It is enabled only when every selection is a
 * session and neither a group nor the root is selected. DoExecute passes the selections to
 * ConvertWithType, which asks the UI for a type and template, and then reports the clones through
 * MarkAsEdited so the caller can read them from EditedConnection.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Collections.Generic;
    using RemoteDesktopManager.Kernel;
    using RemoteDesktopManager.Managers;
    using RemoteDesktopManager.Properties;
    using RemoteDesktopManager.Services;

    public class ConvertWithTypeRefactoring : RefactoringAction
    {
        public ConvertWithTypeRefactoring()
        {
            this.Name = "ApplyType";
            this.Category = BatchActionCategory.ConvertTo;
            this.LargeImage = ImageResources.RibbonRefactorTypeLarge;
            this.SmallImage = ImageResources.RibbonRefactorTypeSmall;
            this.Text = UIResources.mnuConvertWithType;
            this.TextRibbon = UIResources.pnlChangeType;
        }

        public override bool IsEnabled(ConnectionControlStates states)
        {
            if (states == null || states.IsGroupSelected)
            {
                return false;
            }

            return states.IsAllSessionType && !states.IsRootSelected;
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

            // Null means the dialog was cancelled or no type was picked; nothing is marked then,
            // so the edited list stays empty.
            Connection[] convertedConnections = ConvertWithType(connections);

            if (convertedConnections == null)
            {
                return false;
            }

            // The edited list receives the clones, not the passed-in objects.
            this.MarkAsEdited(convertedConnections);

            return true;
        }

        private static Connection[] ConvertWithType(Connection[] connections)
        {
            IConvertWithTypeResult result = Kernel.UIService.ShowRefactoringConvertWithType();
            if (result.Canceled)
            {
                return null;
            }

            List<Connection> list = new List<Connection>();
            ConnectionTypeDescriptor type = result.SelectedTypeDescriptor;
            if (type == null)
            {
                return null;
            }

            ConnectionType connectionType = type.ConnectionType;
            string templateId = result.SelectedDetailID;

            foreach (Connection connection in connections)
            {
                // Each entry is cloned before its type changes, so the passed-in connection keeps
                // its original settings.
                Connection newConnection = connection.Clone(true, true);
                newConnection.ConnectionType = connectionType;

                // For the group type the selected detail ID is stored directly as the subtype;
                // every other type has its subtype and add-on properties blanked and lets the
                // descriptor apply the template.
                if (connectionType == ConnectionType.Group)
                {
                    newConnection.ConnectionSubType = templateId;
                }
                else
                {
                    newConnection.ConnectionSubType = string.Empty;
                    newConnection.AddOn.Properties = string.Empty;
                    type.ApplySubTemplate(newConnection, templateId);
                }

                // The host fields are copied from the source after the template step, so whatever
                // ApplySubTemplate set for them, the clone ends with the source's host, host user
                // name, domain and password.
                newConnection.Host = connection.Host;
                newConnection.HostUserName = connection.HostUserName;
                newConnection.HostDomain = connection.HostDomain;
                newConnection.HostPassword = connection.HostPassword;

                list.Add(newConnection);
            }

            return list.ToArray();
        }
    }
}
