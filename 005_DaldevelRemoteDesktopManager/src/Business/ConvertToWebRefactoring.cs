/*
 * Converts credential entries or basic data entries into web data entries. Credentials from
 * GetCredentials go into the WebDomain, WebUserName and WebPassword fields, and a Web connection
 * type is added. The entry opens embedded, and the credential-entry and basic data parts are
 * removed. A single selection is prompted for its group handling. A multi-selection is converted
 * without prompts and passed to MarkAsEdited as one array.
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
	/// Convert to web refactoring action
	/// </summary>
	public class ConvertToWebRefactoring : RefactoringAction
	{
		public ConvertToWebRefactoring()
		{
			this.Name = "WebEntry";
			this.Category = BatchActionCategory.ConvertTo;
			this.LargeImage = ImageResources.RibbonConvertWebLarge;
			this.SmallImage = ImageResources.RibbonConvertWebSmall;

			this.Text = UIResources.mnuConvertToWebEntry;
			this.TextRibbon = UIResources.pnlWebEntry;
		}

		public override bool IsEnabled(ConnectionControlStates states)
		{
			if (states == null || states.IsGroupSelected)
				return false;

			// Only an empty, non-null selection array disables the action at this step.
			if (states.CurrentConnections != null && states.CurrentConnections.Length < 1)
				return false;

			// A credential entry qualifies only when it uses custom credentials and does not
			// prompt for a password, since stored credentials are needed to copy across.
			if (states.Connection != null && states.Connection.ConnectionType == ConnectionType.CredentialEntry && states.Connection.Credentials.CredentialType == CredentialResolverConnectionType.Custom && !states.Connection.Credentials.PromptForPassword)
				return true;

			if (states.Connection != null && states.Connection.ConnectionType == ConnectionType.DataEntry)
			{
				// The first loop runs to completion before the second starts. A Web type anywhere
				// in the list therefore disables the action even if a Basic type comes earlier.
				// For example, the list [Basic, Web] gives false.
				foreach (DataEntryConnectionTypeInfo existingTypeInfo in states.Connection.DataEntry.ConnectionTypes)
				{
					if (existingTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Web)
						return false;
				}

				foreach (DataEntryConnectionTypeInfo existingTypeInfo in states.Connection.DataEntry.ConnectionTypes)
				{
					if (existingTypeInfo.DataEntryConnectionType == DataEntryConnectionType.Basic)
						return true;
				}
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

			if (connections == null || connections.Length < 1)
				return false;

			if (connections.Length == 1)
			{
				Connection modifiedConnection = ConvertToWebEntry(connections[0]);

				if (modifiedConnection == null)
					return false;

				this.MarkAsEdited(modifiedConnection);
			}
			else
			{
				Connection[] modifiedConnections = ConvertToWebEntry(connections);

				if (modifiedConnections == null)
					return false;

				// The whole batch is passed to the array overload of MarkAsEdited instead of being
				// marked one entry at a time.
				this.MarkAsEdited(modifiedConnections);
			}

			return true;
		}

		private static Connection[] ConvertToWebEntry(Connection[] connections)
		{
			// Entries with empty credentials are skipped silently. If every entry is skipped, an
			// empty array comes back and DoExecute still returns true.
			List<Connection> convertedConnections = new List<Connection>();

			foreach (Connection connection in connections)
			{
				CredentialInfo credentialInfo = GetCredentials(connection);

				if (!credentialInfo.IsEmpty)
				{
					connection.ConnectionType = ConnectionType.DataEntry;
					connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, string.Empty));
					connection.DataEntry.WebDomain = credentialInfo.Domain;
					connection.DataEntry.WebUserName = credentialInfo.UserName;
					connection.DataEntry.WebPassword = credentialInfo.Password;

					connection.OpenEmbedded = true;

					RemoveCredentialEntry(connection);
					RemoveDataEntry(connection);

					convertedConnections.Add(connection);
				}
			}

			return convertedConnections.ToArray();
		}

		private static Connection ConvertToWebEntry(Connection connection)
		{
			CredentialInfo credentialInfo = GetCredentials(connection);

			if (credentialInfo.IsEmpty)
				return null;

			// Shorter to ask now than to ask when we have a lot of connections
			var uiRes = Kernel.UIService.ShowRefactoringConvertToWebEntry(connection.Name);
			if (uiRes.Canceled)
			{
				return null;
			}
			// Clearing Group moves the entry out of its current group. This happens only when the
			// user opts out of keeping it there.
			if (!uiRes.KeepInTheSameGroup)
			{
				connection.Group = string.Empty;
			}

			// New settings
			connection.ConnectionType = ConnectionType.DataEntry;
			connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, string.Empty));
			connection.DataEntry.WebDomain = credentialInfo.Domain;
			connection.DataEntry.WebUserName = credentialInfo.UserName;
			connection.DataEntry.WebPassword = credentialInfo.Password;

			connection.OpenEmbedded = true;

			// Cleaning
			RemoveCredentialEntry(connection);
			RemoveDataEntry(connection);

			return connection;
		}
	}
}
