/*
 * Resolves credentials by delegating to a personal entry held in the private vault. Execute picks
 * the personal connection ID that matches the destination (RDP gateway, VPN, tools, data entry, or
 * the owner itself) and clones the entry it finds. A data entry's credentials are then read
 * directly; for any other type, the clone goes to CredentialTypeManager.ResolveCredentials and the
 * resulting user name, domain, password, email and UPN are copied over. HasPromptForCredentials
 * asks the same vault whether that personal entry would prompt.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class CredentialPersonalCredentialResolver : CredentialResolver
	{
		public CredentialPersonalCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Auto)
		{
		}

		public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
		{
			Connection personalConnection;

			// Each destination keeps its own personal connection ID on the owner; any destination
			// not listed falls back to the owner's own PersonalConnectionID.
			if (destination == CredentialRepositoryDestination.RDPGateway)
			{
				personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(owner.RDP.GatewayPersonalConnectionID);
			}
			else if (destination == CredentialRepositoryDestination.VPN)
			{
				personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(owner.VPN.PersonalConnectionID);
			}
			else if (destination == CredentialRepositoryDestination.Tools)
			{
				personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(owner.Tools.PersonalConnectionID);
			}
			else if (destination == CredentialRepositoryDestination.DataEntry)
			{
				personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(owner.DataEntry.PersonalConnectionID);
			}
			else
			{
				personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(owner.PersonalConnectionID);
			}

			// A missing personal entry counts as success: true is returned with every credential
			// property left as it was.
			if (personalConnection == null)
			{
				return true;
			}
            // Resolution works on the clone rather than on the object returned by the vault; other
            // resolvers write into the credentials they resolve, as the PMPro one does with its
            // token.
            personalConnection = personalConnection.Clone(true, true);

            if (personalConnection.ConnectionType == ConnectionType.DataEntry)
            {
                // A data entry is read field by field; ResolveDataEntry returns false unless it is
                // of the credentials type.
                return ResolveDataEntry(personalConnection);
            }

            // The nested resolver runs in this resolver's mode, so a Silent or Cancel caller also
            // suppresses prompts in the personal entry's own source. A null resolver means
            // failure.
            CredentialResolver resolver = CredentialTypeManager.ResolveCredentials(personalConnection, owner, destination, this.CredentialResolveMode, true);
			if (resolver == null)
			{
				return false;
			}

			this.UserName = resolver.UserName;
			this.Domain = resolver.Domain;
			this.Password = resolver.Password;
			this.AssociatedEmail = resolver.AssociatedEmail;
			this.UPN = resolver.UPN;

			return true;
		}

		/// <summary>
		/// Looks only in the private vault engine, as Execute does,
		/// so the two see the same entries.
		/// </summary>
		public override bool HasPromptForCredentials(Connection connection)
		{
			Connection personalConnection;
            
            // Only data entries and everything else are told apart here. The gateway, VPN and
            // tools IDs that Execute can use are not consulted.
            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(connection.DataEntry.PersonalConnectionID);
            }
            else
            {
                personalConnection = EngineCurrencyManager.PrivateVaultEngine.FindConnection(connection.PersonalConnectionID);
            }

			// With no personal entry there is nothing that could prompt.
			if (personalConnection == null)
			{
				return false;
			}

			return ConnectionTypeManager.GetHostHasPromptForCredentials(personalConnection);
        }
    }
}
