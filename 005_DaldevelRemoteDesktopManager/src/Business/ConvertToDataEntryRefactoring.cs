/*
 * Converts connections into basic data entries. The credentials read by GetCredentials are copied
 * into the DataEntry domain, user name and password fields, a Basic connection type is added, the
 * entry is set to open embedded, and the credential and web parts are removed. A single connection
 * goes through a prompt for group handling. Several connections are converted silently, skipping
 * any whose credentials are empty. Every converted connection is marked as edited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using System;
	using System.Collections.Generic;

	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.RemoteDesktopManager.Services;

	using global::RemoteDesktopManager.AddOn;

	/// <summary>
	/// Convert to data entry refactoring action
	/// </summary>
	public class ConvertToDataEntryRefactoring : RefactoringAction
	{
		public ConvertToDataEntryRefactoring()
		{
			this.Name = "DataEntry";
			this.Category = BatchActionCategory.ConvertTo;
			this.LargeImage = ImageResources.RibbonConvertDataEntryLarge;
			this.SmallImage = ImageResources.RibbonConvertDataEntrySmall;

			this.Text = UIResources.mnuConvertToDataEntry;
			this.TextRibbon = UIResources.pnlDataEntry;
		}

		public override bool IsEnabled(ConnectionControlStates states)
		{
			if (states == null || states.IsGroupSelected)
				return false;

			if (states.Connection != null && states.Connection.ConnectionType == ConnectionType.DataEntry)
			{
				bool hasDataEntry = false;
				bool hasWebEntry = false;

				foreach (DataEntryConnectionTypeInfo existingTypeInfo in states.Connection.DataEntry.ConnectionTypes)
				{
					if (existingTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Basic)
						hasDataEntry = true;

					if (existingTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Web && string.IsNullOrEmpty(states.Connection.DataEntry.CredentialConnectionID))
						hasWebEntry = true;
				}

				// On a data entry, the action is enabled only for a web-only entry, meaning Web
				// with no CredentialConnectionID and no Basic type, that also has a non-empty
				// selection.
				return hasWebEntry && !hasDataEntry && states.CurrentConnections != null && states.CurrentConnections.Length > 0;
			}

			// A credential-type connection is always convertible when something is selected.
			if (states.Connection != null && states.Connection.ConnectionType == ConnectionType.Credential)
				return states.CurrentConnections != null && states.CurrentConnections.Length > 0;

			return false;
		}

		public override bool IsVisible(ConnectionControlStates states)
		{
			if (states == null)
				return false;

			return SecurityManager.IsAdministrator || Kernel.PrivateConnectionService.IsCurrent;
		}

		protected override bool DoExecute(Connection[] connections)
		{
			this.Reset();

			if (connections == null || connections.Length < 1)
				return false;

			// The single-entry path can cancel, which yields null and a false result. The batch
			// path never returns null. If every selected entry has empty credentials, it returns
			// an empty array, so DoExecute still returns true with nothing marked.
			if (connections.Length == 1)
			{
				Connection modifiedConnection = ConvertToDataEntry(connections[0]);

				if (modifiedConnection == null)
					return false;

				this.MarkAsEdited(modifiedConnection);
			}
			else
			{
				Connection[] modifiedConnections = ConvertToDataEntry(connections);

				if (modifiedConnections == null)
					return false;

				foreach (Connection modifiedConnection in modifiedConnections)
				{
					this.MarkAsEdited(modifiedConnection);
				}
			}

			return true;
		}

		private static Connection ConvertToDataEntry(Connection connection)
		{
			CredentialInfo credentialInfo = GetCredentials(connection);

			if (credentialInfo.IsEmpty)
				return null;

			// Shorter to ask now than to ask when we have a lot of connections
			var uiRes = Kernel.UIService.ShowRefactoringConvertToDataEntry(connection.Name);
			if (uiRes.Canceled)
			{
				return null;
			}

			// Group clearing happens before the type switch. It only affects entries the user did
			// not ask to keep in place.
			if (!uiRes.KeepInTheSameGroup)
			{
				connection.Group = string.Empty;
			}

			// New settings
			connection.ConnectionType = ConnectionType.DataEntry;
			// Appends a Basic type with an empty second argument alongside any types already in
			// the list rather than replacing them.
			connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Basic, string.Empty));
			connection.DataEntry.Domain = credentialInfo.Domain;
			connection.DataEntry.UserName = credentialInfo.UserName;
			connection.DataEntry.Password = credentialInfo.Password;

			connection.OpenEmbedded = true;

			// Cleaning
			RemoveCredentialEntry(connection);
			RemoveWebEntry(connection);

			return connection;
		}

		/// <summary>
		/// Unlike the single-entry overload, this one shows no prompt and never touches Group. Each
		/// connection is still converted in place, in input order.
		/// </summary>
		private static Connection[] ConvertToDataEntry(Connection[] connections)
		{
			List<Connection> convertedConnections = new List<Connection>();

			foreach (Connection connection in connections)
			{
				CredentialInfo credentialInfo = GetCredentials(connection);

				if (!credentialInfo.IsEmpty)
				{
					connection.ConnectionType = ConnectionType.DataEntry;
					connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Basic, string.Empty));
					connection.DataEntry.Domain = credentialInfo.Domain;
					connection.DataEntry.UserName = credentialInfo.UserName;
					connection.DataEntry.Password = credentialInfo.Password;

					connection.OpenEmbedded = true;

					RemoveCredentialEntry(connection);
					RemoveWebEntry(connection);

					convertedConnections.Add(connection);
				}
			}

			return convertedConnections.ToArray();
		}
	}
}
