/*
 * Turns a single data entry that carries either basic or web credentials into a credential entry.
 * IsEnabled offers the action only when the entry has exactly one of the two kinds. DoExecute then
 * takes one connection and reads its credentials through GetCredentials. It asks the user for a
 * name and group choice, rewrites the entry's type and credentials, strips the old data and web
 * parts, and marks the entry as edited.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using System;

	using Daldevel.RemoteDesktopManager.Kernel;
	using Daldevel.RemoteDesktopManager.Managers;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.RemoteDesktopManager.Services;

	using global::RemoteDesktopManager.AddOn;

	/// <summary>
	/// Convert to credential entry refactoring action
	/// </summary>
	public class ConvertToCredentialEntryRefactoring : RefactoringAction
	{
		public ConvertToCredentialEntryRefactoring()
		{
			this.Name = "CredentialEntry";
			this.Category = BatchActionCategory.ConvertTo;
			this.LargeImage = ImageResources.RibbonConvertCredentialsLarge;
			this.SmallImage = ImageResources.RibbonConvertCredentialsSmall;

			this.Text = UIResources.mnuConvertToCredentialEntry;
			this.TextRibbon = UIResources.pnlCredentialEntry;
		}

		public override bool IsEnabled(ConnectionControlStates states)
		{
			if (states == null || states.IsGroupSelected)
				return false;

			// The loop flags Basic types, and flags Web types only when no CredentialConnectionID
			// is set. Basic alone enables the action, and so does Web alone with no linked
			// credential. Basic plus such a Web disables it, as does a Web entry that already has
			// a linked credential. A non-empty CurrentConnections array is also required.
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

				return (hasDataEntry || hasWebEntry) && !(hasDataEntry && hasWebEntry) && states.CurrentConnections != null && states.CurrentConnections.Length > 0;
			}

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

			// Exactly one connection is accepted, because the conversion prompts the user for that
			// entry's new name.
			if (connections == null || connections.Length != 1)
				return false;

			Connection modifiedConnection = ConvertToCredentialEntry(connections[0]);

			if (modifiedConnection == null)
				return false;

			this.MarkAsEdited(modifiedConnection);

			return true;
		}

		private static Connection ConvertToCredentialEntry(Connection connection)
		{
			// The order matters here. Credentials are captured before the type is switched and
			// before RemoveDataEntry and RemoveWebEntry clear the old parts, so the copied domain,
			// user name and password survive the cleanup. An empty credential set or a cancelled
			// prompt leaves the connection untouched.
			CredentialInfo credentialInfo = GetCredentials(connection);

			if (credentialInfo.IsEmpty)
				return null;

			// Shorter to ask now than to ask when we have a lot of connections
			var uiRes = Kernel.UIService.ShowRefactoringConvertToCredential(connection.Name);
			if (uiRes.Canceled)
			{
				return null;
			}

			// New settings
			connection.ConnectionType = ConnectionType.CredentialEntry;
			connection.Credentials.CredentialType = CredentialResolverConnectionType.Custom;

			// Backup information
			connection.Name = uiRes.EntryName;

			if (!uiRes.KeepInTheSameGroup)
			{
				connection.Group = string.Empty;
			}

			connection.Credentials.Domain = credentialInfo.Domain;
			connection.Credentials.UserName = credentialInfo.UserName;
			connection.Credentials.Password = credentialInfo.Password;

			// Cleaning
			RemoveDataEntry(connection);
			RemoveWebEntry(connection);

			return connection;
		}
	}
}
