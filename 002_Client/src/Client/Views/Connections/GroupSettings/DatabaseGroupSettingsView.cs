/*
 * Edits the data source type, data provider type and connection string kept on a database group's
 * details. The constructor builds the widgets, fills both combos from their enums with the stored
 * values preselected, and loads the connection string into a masked entry. Save reads the active
 * combo rows and the entry back into the same details.
 */
using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupDatabaseConnectionTypeDescriptor))]
    public class DatabaseGroupSettingsView : BaseConnectionSettingsView
    {
        #region Fields

        [Builder.Object]
        private readonly ComboBox cbDataSource;

        [Builder.Object]
        private readonly ComboBox cbDataProvider;

        private readonly PasswordEntry txtConnectionString;

        private readonly Connection connection;

        #endregion

        #region Constructors

        public DatabaseGroupSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder())
        {
        }
        private DatabaseGroupSettingsView(Connection connection, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;

            var button = new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibility"));
            // The connection string is held in a password entry, so it stays masked until the
            // visibility button reveals it.
            this.txtConnectionString = new PasswordEntry(builder.GetRawOwnedObject("txtConnectionString"), builder.GetObject("butPasswordVisibility") as Button) { TouchConnection = this.connection };

            this.LoadSettings(connection);
        }

        #endregion

        #region Public methods

        public override bool Save()
        {
            var iterSource = default(TreeIter);

            // Column 1 of each combo model holds the enum value. If no row is active, the stored
            // type is left as it was.
            if (this.cbDataSource.GetActiveIter(out iterSource))
            {
                this.connection.GroupDetails.DataSourceType = (ConnectionStringDataSourceType)this.cbDataSource.Model.GetValue(iterSource, 1);
            }

            var iterProvider = default(TreeIter);

            if (this.cbDataProvider.GetActiveIter(out iterProvider))
            {
                this.connection.GroupDetails.DataProviderType = (ConnectionStringDataProviderType)this.cbDataProvider.Model.GetValue(iterProvider, 1);
            }

            this.connection.GroupDetails.ConnectionString = this.txtConnectionString.Password;

            return true;
        }

        #endregion

        #region Private methods

        private void LoadSettings(Connection connection)
        {
            // Each predicate picks the row to activate, so each combo opens on the value already
            // saved.
            EnumHelper.PopulateLocalized<ConnectionStringDataSourceType>(this.cbDataSource, value => value == connection.GroupDetails.DataSourceType);
            EnumHelper.PopulateLocalized<ConnectionStringDataProviderType>(this.cbDataProvider, value => value == connection.GroupDetails.DataProviderType);

            this.txtConnectionString.Password = connection.GroupDetails.ConnectionString;
        }

        #endregion
    }
}
