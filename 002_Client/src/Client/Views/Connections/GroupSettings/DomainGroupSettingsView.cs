/*
 * Edits only the domain of a domain group. The constructor copies the stored domain into the
 * entry, and Save writes the entry text back and always returns true.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupDomainConnectionTypeDescriptor))]
    public class DomainGroupSettingsView :  BaseConnectionSettingsView
    {
        #region Fields

        private Connection connection;

        [Builder.Object]
        private readonly Entry txtDomain;
        
        #endregion

        #region Constructors

        public DomainGroupSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }
        private DomainGroupSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect fills txtDomain from the builder, so it must run before LoadSettings
            // writes into it.
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;
            
            
            this.LoadSettings(connection);
        }

        #endregion

        #region Public methods

        public override bool Save()
        {
            // The text is saved as typed, so an empty entry clears the stored domain.
            this.connection.GroupDetails.Domain = this.txtDomain.Text;

            return true;
        }

        #endregion

        #region Private methods

        private void LoadSettings(Connection connection)
        {
            this.txtDomain.Text = connection.GroupDetails.Domain;
        }

        #endregion
    }
}
