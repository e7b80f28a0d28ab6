/*
 * Edits a connection-string credential, made up of a data source type, a data provider type and
 * the connection string itself. The constructor fills the data-source combo from the enum, leaving
 * out Redshift. It then calls LoadDataProviders to fill the provider combo with only the providers
 * not banned for that source, and loads the stored connection string into a masked entry. Save
 * reads both combos' enum values from model column 1, plus the connection string, back into the
 * credentials.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.CredentialSettings
{
	[EditorForTypeDescriptor(typeof(ConnectionStringCredentialResolverConnectionTypeDescriptor))]
	public class ConnectionStringCredentialSettingsView : BaseConnectionSettingsView
	{
		[Builder.Object] private readonly ComboBox cbDataProvider;
		[Builder.Object] private readonly ComboBox cbDataSource;

		private readonly PasswordEntry txtConnectionString;
		private readonly Connection credentialsConnection;

		public ConnectionStringCredentialSettingsView(Connection credentialsConnection) : this(credentialsConnection, BuilderHelper.CreateBuilder())
		{
		}

		private ConnectionStringCredentialSettingsView(Connection credentialsConnection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			this.credentialsConnection = credentialsConnection;
			new PasswordVisibilityButton(builder.GetRawOwnedObject("butHidePassword"));

			// Pairs the connection-string entry with the visibility button created above, so the
			// string is masked like a password.
			txtConnectionString = new PasswordEntry(builder.GetRawOwnedObject("txtConnectionString"), builder.GetObject("butHidePassword") as Button){TouchConnection = this.credentialsConnection};
			EnumHelper.PopulateLocalized<ConnectionStringDataSourceType>(cbDataSource, value => value == credentialsConnection.Credentials.DataSourceType, ConnectionStringDataSourceType.Redshift); //Not supported

			// Called directly with this and EventArgs.Empty so the provider list matches the data
			// source just selected.
			LoadDataProviders(this, EventArgs.Empty);

			txtConnectionString.Password = credentialsConnection.Credentials.ConnectionString;
		}

		/// <summary>
		/// Returns false without a message when either combo has no active row. If only the
		/// provider combo is empty, the data source type has already been written but the provider
		/// and string have not.
		/// </summary>
		public override bool Save()
		{
			//Datasource
			if (!cbDataSource.GetActiveIter(out var iter))
			{
				return false;
			}

			credentialsConnection.Credentials.DataSourceType = (ConnectionStringDataSourceType) cbDataSource.Model.GetValue(iter, 1);

			if (!cbDataProvider.GetActiveIter(out iter))
			{
				return false;
			}
			credentialsConnection.Credentials.DataProviderType = (ConnectionStringDataProviderType)cbDataProvider.Model.GetValue(iter, 1);
			credentialsConnection.Credentials.ConnectionString = txtConnectionString.Password;
			return true;

		}

		/// <summary>
		/// Clears the provider list, then, if a data source is active, builds the list of providers
		/// to exclude for it and repopulates. With no active data source the list stays empty, so
		/// Save returns false.
		/// </summary>
		private void LoadDataProviders(object sender, EventArgs args)
		{
			((ListStore) cbDataProvider.Model).Clear();

			var banList = new List<ConnectionStringDataProviderType>();

			//Fill our data provider only with what make sense for the selected data source
			if (!cbDataSource.GetActiveIter(out var iter))
			{
				return;
			}

			// Data source types with no case here get an empty ban list, so every provider is
			// offered for them.
			switch ((ConnectionStringDataSourceType) cbDataSource.Model.GetValue(iter, 1))
			{
				case ConnectionStringDataSourceType.SqlServer:
					banList.Add(ConnectionStringDataProviderType.MySql);
					banList.Add(ConnectionStringDataProviderType.SystemDataSqlite);
					break;

				case ConnectionStringDataSourceType.MySql:
					banList.Add(ConnectionStringDataProviderType.MySql);
					banList.Add(ConnectionStringDataProviderType.SystemDataSqlite);
					banList.Add(ConnectionStringDataProviderType.MySqlData);
					break;

				case ConnectionStringDataSourceType.Access:
					banList.Add(ConnectionStringDataProviderType.MySql);
					banList.Add(ConnectionStringDataProviderType.OleDb);
					break;

				case ConnectionStringDataSourceType.Sqlite:
					banList.Add(ConnectionStringDataProviderType.MySql);
					banList.Add(ConnectionStringDataProviderType.SystemDataSqlite);
					banList.Add(ConnectionStringDataProviderType.OleDb);
					break;

				case ConnectionStringDataSourceType.MariaDb:
					banList.Add(ConnectionStringDataProviderType.SystemDataSqlite);
					banList.Add(ConnectionStringDataProviderType.OleDb);
					banList.Add(ConnectionStringDataProviderType.MySqlData);
					break;
			}

			
				// The selection predicate is true for every value when the stored provider is
				// banned for this source, and otherwise only for the stored provider. For example,
				// source MySql with stored provider MySqlData matches every offered value.
				EnumHelper.PopulateLocalized<ConnectionStringDataProviderType>(cbDataProvider, value => banList.Contains(credentialsConnection.Credentials.DataProviderType) || value == credentialsConnection.Credentials.DataProviderType, banList.ToArray());
		}
	}
}
