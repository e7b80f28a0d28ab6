/*
 * Describes the Passwordstate credential type. It creates CredentialPasswordstateResolver and lets
 * the user pick a password list and a password to store as a dynamic value. Browsing works on a
 * clone and asks for the list and then the password through the resolver's static prompts. It
 * reads both back through a PasswordstateReader and returns them as an ID pair with a readable
 * path.
 */
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordstateCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PasswordstateCredentialResolverConnectionTypeDescriptor()
            : base(BusinessResources.CredentialResolverConnectionType_Passwordstate, CredentialResolverConnectionType.Passwordstate, SvgNames.Passwordstate)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            CredentialsConnection credential = credentials.Credentials.Clone();

            using (var reader = new PasswordstateReader(credential))
            {
                // The list is prompted for when the entry always prompts or the reader reports
                // that no list is set. If the reader still reports that afterwards, the browse
                // fails. A newly chosen list resets the password ID to -1, so the password is
                // chosen again from that list.
                if (credential.PromptForCredential || reader.PromptForPasswordList)
                {
                    credential.PasswordstatePasswordListID = CredentialPasswordstateResolver.PromptForPasswordList(credential);

                    if (reader.PromptForPasswordList)
                    {
                        return new CredentialDynamicParameterBrowseResult(false);
                    }

                    credential.PasswordstatePasswordID = -1;
                }

                // As with the list, the password prompt runs when the entry always prompts or the
                // reader has no password, and the browse fails if the reader still asks for one.
                if (credential.PromptForCredential || reader.PromptForPassword)
                {
                    credential.PasswordstatePasswordID = CredentialPasswordstateResolver.PromptForPassword(credential);

                    if (reader.PromptForPassword)
                    {
                        return new CredentialDynamicParameterBrowseResult(false);
                    }
                }

                RDMPasswordList list = reader.GetPasswordList(credential.PasswordstatePasswordListID);
                RDMPassword password = reader.GetPassword(credential.PasswordstatePasswordID);

                // For list 12 named "Servers" and password 345 named "root", the description is
                // "Servers\root" and the value is "12|345".
                var description = $"{list.Name}\\{password.Name}";
                var value = $"{list.PasswordListID}|{password.PasswordID}";

                return new CredentialDynamicParameterBrowseResult(true, value, description);
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordstateResolver(credentialsConnection);
        }

        /// <summary>
        /// In either ID, -1 marks the value as unset, which makes browsing available.
        /// </summary>
        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.Passwordstate &&
                (connection.Credentials.PromptForCredential || connection.Credentials.PasswordstatePasswordListID == -1 || connection.Credentials.PasswordstatePasswordID == -1);
        }

        public static readonly string ApplicationName = "Passwordstate";
    }
}
