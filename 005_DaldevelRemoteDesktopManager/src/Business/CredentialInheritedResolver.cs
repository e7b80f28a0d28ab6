/*
 * Resolves credentials that a connection inherits from its parent groups. Execute and
 * HasPromptForCredentials both fetch the inherited groups (only the direct parent in ParentOnly
 * mode) and walk the array from its last element to its first. They skip groups that have nothing
 * to inherit and act on the first one that remains, working on a clone with any local override
 * applied. Execute copies that group's own username, domain, password, email and UPN. When the
 * group points to a credential entry, Execute first builds a private key through SetPrivateKey and
 * then resolves the entry through CredentialTypeManager. HasPromptForCredentials asks the
 * connection type service whether that group would prompt.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Kernel;
    using global::RemoteDesktopManager.AddOn;
    using Daldevel.RemoteDesktopManager.Managers;

    public class CredentialInheritedResolver : CredentialResolver
    {
        public CredentialInheritedResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, Daldevel.RemoteDesktopManager.CredentialResolveMode.Forced)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, Daldevel.RemoteDesktopManager.CredentialRepositoryDestination destination)
        {
            // A RemoteDesktopManager owner, or an RDPConfigured owner resolved for the Resolver
            // destination, that uses its own gateway settings takes the gateway's inheritance
            // mode. This changes the owner itself and feeds the ParentOnly check below.
            if (owner.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.RemoteDesktopManager || (owner.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.RDPConfigured && destination == CredentialRepositoryDestination.Resolver))
            {
                if (owner.RDP != null && owner.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.UseTheseGatewaySettings)
                {
                    owner.CredentialInheritedMode = owner.RDP.GatewayCredentialInheritedMode;
                }
            }

            var loopThroughHierarchy = true;

            if (owner.CredentialInheritedMode == CredentialInheritedMode.ParentOnly)
            {
                loopThroughHierarchy = false;
            }

            var ancestors = GroupConnectionTypeManager.GetInheritedGroups(owner, loopThroughHierarchy);

            // The walk runs from the last index down to 0. The first group that passes both skip
            // checks ends the loop, so groups at lower indices are never looked at.
            for (int i = ancestors.Length - 1; i > -1; i--)
            {
                var inheritedGroup = ancestors[i];

                if (inheritedGroup == null)
                {
                    continue;
                }

                var credentialInfo = this.GetCredentialInfo(inheritedGroup);

                // A group with no credential ID, no username, no password and no local credentials
                // override has nothing to inherit and is skipped.
                if (string.IsNullOrEmpty(inheritedGroup.CredentialConnectionID) && string.IsNullOrEmpty(credentialInfo.UserName)
                    && string.IsNullOrEmpty(credentialInfo.Password) && !ConnectionOverrideManager.HasCredentialsOverride(inheritedGroup, OverrideMode.Local))
                {
                    continue;
                }

                // A group whose credential ID equals this specific value is skipped too, unless it
                // has a local credentials override.
                if (inheritedGroup.CredentialConnectionID == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF" && !ConnectionOverrideManager.HasCredentialsOverride(inheritedGroup, OverrideMode.Local))
                {
                    continue;
                }

                // Overrides are applied to the clone, and credentialInfo is read again from it so
                // the override values are used.
                var clone = inheritedGroup.Clone(true, false);

                if (ConnectionOverrideManager.HasOverride(clone, OverrideMode.Local))
                {
                    ConnectionOverrideManager.ApplyOverride(clone, OverrideMode.Local, true);
                    credentialInfo = this.GetCredentialInfo(clone);
                }

                // This specific credential ID ends resolution with false and sets no values on the
                // resolver.
                if (clone.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
                {
                    return false;
                }

                // With no credential ID, the group's own credentials read above are used.
                if (string.IsNullOrEmpty(clone.CredentialConnectionID))
                {
                    // A Specific domain override replaces the stored domain with the domain from
                    // the meta information.
                    if (clone.DomainOverrideType == DomainOverrideType.Specific)
                    {
                        credentialInfo.Domain = clone.MetaInformation.Domain;
                    }
                    
                    this.SetCredentialValues(credentialInfo);
                    break;
                }
                else
                {
                    // SetPrivateKey runs first and may clear clone.CredentialConnectionID in the
                    // Secret Server override-password case. That changes the ID passed to
                    // PrepareCredentials on the next line.
                    this.SetPrivateKey(clone);

                    CredentialTypeManager.PrepareCredentials(clone, clone.CredentialConnectionID, CredentialRepositoryDestination.Local, clone.CredentialPrivateVaultSearchString, this.CredentialResolveMode, owner);

                    // The credentials are read again from the clone so that what
                    // PrepareCredentials wrote into it is used.
                    credentialInfo = this.GetCredentialInfo(clone);

                    if (clone.DomainOverrideType == DomainOverrideType.Specific)
                    {
                        credentialInfo.Domain = clone.MetaInformation.Domain;
                    }

                    this.SetCredentialValues(credentialInfo);
                    break;
                }
            }

            // True is also returned when no group qualified, which leaves the resolver's values
            // unset.
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            var loopThroughHierarchy = true;

            if (connection.CredentialInheritedMode == CredentialInheritedMode.ParentOnly)
            {
                loopThroughHierarchy = false;
            }

            var ancestors = GroupConnectionTypeManager.GetInheritedGroups(connection, loopThroughHierarchy);

            // This follows the same walk as Execute, but returns at the first remaining group
            // without building any credentials.
            for (int i = ancestors.Length - 1; i > -1; i--)
            {
                var inheritedGroup = ancestors[i];

                if (inheritedGroup == null)
                {
                    continue;
                }

                var credentialInfo = this.GetCredentialInfo(inheritedGroup);

                // Unlike Execute, this skip test is passed by any local override, not only a
                // credentials override.
                if (string.IsNullOrEmpty(inheritedGroup.CredentialConnectionID) && string.IsNullOrEmpty(credentialInfo.UserName)
                    && string.IsNullOrEmpty(credentialInfo.Password) && !ConnectionOverrideManager.HasOverride(inheritedGroup, OverrideMode.Local))
                {
                    continue;
                }

                if (inheritedGroup.CredentialConnectionID == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF" && !ConnectionOverrideManager.HasCredentialsOverride(inheritedGroup, OverrideMode.Local))
                {
                    continue;
                }

                var clone = inheritedGroup.Clone(true, false);

                if (ConnectionOverrideManager.HasOverride(inheritedGroup, OverrideMode.Local))
                {
                    ConnectionOverrideManager.ApplyOverride(clone, OverrideMode.Local, true);
                }

                // Unlike Execute, this branch has no check for the ID that ends resolution with
                // false.
                return Kernel.ConnectionTypeService.GetHostHasPromptForCredentials(clone);
            }

            // When no ancestor qualifies, a prompt is reported.
            return true;
        }

        /// <summary>
        /// Groups other than folders keep their credentials in GroupDetails. Every other
        /// connection, folders included, uses the host fields. Email and UPN always come from the
        /// meta information.
        /// </summary>
        private global::RemoteDesktopManager.AddOn.CredentialInfo GetCredentialInfo(Connection clone)
        {
            var credentialInfo = new global::RemoteDesktopManager.AddOn.CredentialInfo();

            credentialInfo.AssociatedEmail = clone.MetaInformation.AssociatedEmail;
            credentialInfo.UPN = clone.MetaInformation.UPN;

            if (clone.ConnectionType == ConnectionType.RemoteDesktopGroup && clone.GroupDetails.GroupType != GroupConnectionType.Folder)
            {
                credentialInfo.UserName = clone.GroupDetails.UserName;
                credentialInfo.Domain = clone.GroupDetails.Domain;
                credentialInfo.Password = clone.GroupDetails.Password;
                return credentialInfo;
            }

            credentialInfo.UserName = clone.HostUserName;
            credentialInfo.Domain = clone.HostDomain;
            credentialInfo.Password = clone.HostPassword;

            return credentialInfo;
        }

        /// <summary>
        /// A null info leaves every value unchanged.
        /// </summary>
        private void SetCredentialValues(global::RemoteDesktopManager.AddOn.CredentialInfo info)
        {
            if (info == null)
            {
                return;
            }

            this.UserName = info.UserName;
            this.Domain = info.Domain;
            this.Password = info.Password;
            this.AssociatedEmail = info.AssociatedEmail;
            this.UPN = info.UPN;
        }

        /// <summary>
        /// Finds the credential entry named by the connection's CredentialConnectionID and sets
        /// DataPrivateKey from it. Several specific IDs choose a source other than a direct lookup
        /// by that ID.
        /// </summary>
        private void SetPrivateKey(Connection connection)
        {
            Connection cred = null;

            // For this ID the entry is found by name, using the private vault search string with
            // its variables replaced. The found ID, or null when nothing matches, goes into
            // PersonalConnectionID, which the matching case below uses.
            if (connection.CredentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC")
            {
                var connectionID = PrivateConnectionManager.FindConnectionIDByName(
                    VariableManager.ReplaceVariables(connection.CredentialPrivateVaultSearchString, connection), ConnectionType.Credential)?.GetConnectionID(false);
                connection.PersonalConnectionID = connectionID;
            }

            switch (connection.CredentialConnectionID)
            {
                // These two IDs leave cred null, so the method returns without setting a key.
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    // Do nothing in this case
                    break;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    cred = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PersonalConnectionID);
                    break;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    cred = TemplateService.CreateMyPersonalCredentials(false);
                    break;
                // This builds an in-memory credential of type PromptForCredentials from the
                // connection's own credentials, so it passes the type checks and reaches the
                // serialization path below.
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    cred = new Connection();
                    cred.ConnectionType = Daldevel.RemoteDesktopManager.ConnectionType.Credential;
                    cred.Credentials = connection.Credentials.Clone();
                    cred.Credentials.CredentialType = Daldevel.RemoteDesktopManager.CredentialResolverConnectionType.PromptForCredentials;
                    break;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    cred = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PersonalConnectionID);
                    break;
                // Any other ID is looked up as a connection ID in the data source.
                default:
                    cred = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.CredentialConnectionID);
                    break;
            }

            // A missing entry, or one that is not a Credential connection, leaves DataPrivateKey
            // unchanged.
            if (cred == null)
            {
                return;
            }

            if (cred.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.Credential)
            {
                return;
            }

            // Of the types other than PromptForCredentials, only Secret Server in OverridePassword
            // mode sets a key. Every other type returns without one.
            if (cred.Credentials.CredentialType != Daldevel.RemoteDesktopManager.CredentialResolverConnectionType.PromptForCredentials)
            {
                if (cred.Credentials.CredentialType == Daldevel.RemoteDesktopManager.CredentialResolverConnectionType.SecretServer
                    && cred.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.OverridePassword)
                {
                    var cloned = connection.Clone(true, true);

                    // The Secret Server entry is resolved against a deep clone of the connection,
                    // and its resolved fields are copied into a new private key.
                    var credentialInfo = CredentialTypeManager.GetCredentialResolved(cloned, cred.ID.ToString(), CredentialRepositoryDestination.Local, this.CredentialResolveMode);

                    DataPrivateKey privateKey = new DataPrivateKey();
                    privateKey.PrivateKeyOverridePassword = credentialInfo.Password;
                    privateKey.PrivateKeyOverrideUsername = credentialInfo.UserName;
                    privateKey.PrivateKeyOverrideDomain = credentialInfo.Domain;
                    privateKey.PrivateKeyConnectionID = credentialInfo.PrivateKeyConnectionID;
                    privateKey.PrivateKeyFileName = credentialInfo.PrivateKeyFileName;
                    privateKey.PrivateKeyData = credentialInfo.PrivateKeyData;
                    privateKey.PrivateKeyPassPhrase = credentialInfo.PrivateKeyPassPhrase;
                    privateKey.PrivateKeyPromptForPassPhrase = credentialInfo.PrivateKeyPromptForPassPhrase;
                    privateKey.PrivateKeyType = (PrivateKeyType)credentialInfo.PrivateKeyType;

                    this.DataPrivateKey = privateKey;
                    // This clears the ID on the connection passed in. In Execute that is the group
                    // clone, so the PrepareCredentials call that follows receives an empty ID.
                    connection.CredentialConnectionID = string.Empty;
                }

                return;
            }

            // The entry is serialized to text, its variables are replaced against the connection,
            // and the text is loaded back as a new Connection. The key is therefore built from
            // expanded values.
            var resolvedCred = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(cred), connection), false);

            var credentialOverride = ConnectionOverrideManager.GetConnectionOverride(resolvedCred, OverrideMode.Local);

            // A local override on the entry comes first. Its embedded credentials connection is
            // used when present. Otherwise a dynamic Credential connection is built from the
            // override's reference fields and prepared in Forced mode.
            if (credentialOverride != null)
            {
                if (credentialOverride.CredentialsConnection != null)
                {
                    this.DataPrivateKey = credentialOverride.CredentialsConnection.Credentials.ToPrivateKey();
                }
                else
                {
                    var clone = Kernel.ConnectionService.CreateConnectionDynamicInstance(Daldevel.RemoteDesktopManager.ConnectionType.Credential, false);
                    clone.CredentialConnectionID = credentialOverride.CredentialConnectionID;
                    clone.CredentialConnectionGroup = credentialOverride.CredentialConnectionGroup;
                    clone.CredentialDynamicDescription = credentialOverride.CredentialDynamicDescription;
                    clone.CredentialDynamicValue = credentialOverride.CredentialDynamicValue;
                    clone.PersonalConnectionID = credentialOverride.PersonalCredentialConnectionID;
                    clone.PamCredentialID = credentialOverride.PamCredentialId;
                    clone.PamCredentialName = credentialOverride.PamCredentialName;
                    clone.Credentials = credentialOverride.Credentials;

                    var preparedConnection = ConnectionManager.Prepare(clone, true, false, false, true, true, false, CredentialResolveMode.Forced);
                    this.DataPrivateKey = preparedConnection.Credentials.ToPrivateKey();
                }

                return;
            }

            // With no override, the key comes straight from the variable-expanded entry.
            this.DataPrivateKey = resolvedCred.Credentials.ToPrivateKey();
        }
    }
}
