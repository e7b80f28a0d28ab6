/*
 * Describes the Pleasant Password Server credential type. It creates the matching resolver and
 * lets the user choose a credential whose ID and name become a dynamic value. Browsing prompts
 * only when the entry always prompts or has no credential ID, then looks that ID up through a
 * PleasantPasswordServerReader.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PassMan.Client;
using PassMan.Client.ServiceModels;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PleasantPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PleasantPasswordServerCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_PleasantPasswordServer, CredentialResolverConnectionType.PleasantPasswordServer, SvgNames.PleasantPasswordServer)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // No clone is made here, so an ID chosen in the prompt is written onto the passed
            // credentials object.
            var cred = credentials.Credentials;

            using (var reader = new PleasantPasswordServerReader(cred))
            {
                if (cred.PromptForCredential || string.IsNullOrEmpty(cred.PleasantPasswordServerCredentialID))
                {
                    cred.PleasantPasswordServerCredentialID = CredentialPleasantPasswordServerResolver.PromptForCredential(cred);

                    // An empty ID after the prompt counts as a cancel.
                    if (string.IsNullOrEmpty(cred.PleasantPasswordServerCredentialID))
                    {
                        return new CredentialDynamicParameterBrowseResult(false);
                    }
                }

                SCredential sCredential = reader.GetCredential(cred.PleasantPasswordServerCredentialID);

                // A lookup that finds no credential also fails the browse, so only IDs the reader
                // can resolve are returned.
                if (sCredential == null)
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }

                return new CredentialDynamicParameterBrowseResult(true, sCredential.Id.ToString(), sCredential.Name);
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPleasantPasswordServerResolver(credentialsConnection);
        }

        /// <summary>
        /// Browsing is offered for this type only when prompting is on or no credential ID is set.
        /// </summary>
        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PleasantPasswordServer &&
                (connection.Credentials.PromptForCredential || string.IsNullOrEmpty(connection.Credentials.PleasantPasswordServerCredentialID));
        }
    }
}
