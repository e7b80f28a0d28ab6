/*
 * Keeps a registry of credential-type descriptors and turns a connection's credential reference
 * into concrete user name, domain, password and private-key data. The static constructor fills the
 * descriptor list once, and `Find` matches a descriptor by type and case-insensitive subtype;
 * `GetResolver` and `ResolveCredentials` use that match to build and run a resolver.
 * `GetCredentialResolved` is the central path: it may ask the user to pick a credential, then
 * dispatches on special well-known identifiers or looks up a linked entry, applies overrides and
 * variable substitution, and gathers the resolver's output into a `CredentialInfo`.
 * `PrepareCredentials` calls it and writes the result into the connection fields chosen by the
 * destination. `GetProcessedCredentials` and `GetInheritedCredentialConnection` walk overrides and
 * inherited groups without running any resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All state is static, so the descriptor registry and every lookup are shared by all callers
    /// in the process.
    /// </summary>
    public static class CredentialTypeManager
    {
        /// <summary>
        /// Filled only by `Load` from the static constructor. Because `Find` returns the first
        /// match, the order of registration decides which descriptor wins if two share a type and
        /// subtype.
        /// </summary>
        private static readonly List<CredentialResolverConnectionTypeDescriptor> descriptors;

        /// <summary>
        /// These special identifiers are stored in `CredentialConnectionID` instead of a real entry
        /// ID. They are written in uppercase, and `GetCredentialResolved` upper-cases the incoming
        /// ID before its switch so that stored IDs in any letter case still match.
        /// </summary>
        private const string CredentialManualEntryGuid = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
        private const string CredentialMyPersonalGuid = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
        private const string CredentialPersonalGuid = "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
        private const string CredentialNoneGuid = "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
        private const string CredentialInheritedGuid = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
        private const string CredentialParentGuid = "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
        private const string CredentialPrivateVaultSearchGuid = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
        private const string CredentialPamUsageGuid = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

        /// <summary>
        /// Runs before any member of the class is first used, so `Descriptors` and `Find` always
        /// see the fully loaded list.
        /// </summary>
        static CredentialTypeManager()
        {
            descriptors = new List<CredentialResolverConnectionTypeDescriptor>();
            Load();
        }

        public static CredentialResolverConnectionTypeDescriptor[] Descriptors
        {
            // Returns a new array on every call, so callers can enumerate or change it without
            // affecting the registry.
            get { return descriptors.ToArray(); }
        }

        /// <summary>
        /// Replaces the credential on `currentConnection` with `credential`. A null target returns
        /// without a change, and `credential` must be non-null because its ID is read. For one
        /// fixed ID the host values are copied inline and the reference is emptied; for any other
        /// ID only the reference is stored.
        /// </summary>
        public static void ApplyCredentialEntry(Connection credential, Connection currentConnection)
        {
            if (currentConnection == null)
            {
                return;
            }

            // Clearing first means no values from a previous credential survive, whichever branch
            // follows.
            currentConnection.ClearCredential();

            // When the ID equals this fixed value, the credential's host fields are copied
            // directly and no reference is kept. Any other ID is stored as a reference, to be
            // resolved later.
            if (credential.ID == Guid.Parse("2904ECF2-D3B5-4912-95DC-93F091CA032D"))
            {
                currentConnection.CredentialConnectionID = String.Empty;
                currentConnection.HostUserName = credential.HostUserName;
                currentConnection.HostDomain = credential.HostDomain;
                currentConnection.HostPassword = credential.HostPassword;
            }
            else
            {
                currentConnection.CredentialConnectionID = credential.ID.ToString();
            }
        }

        /// <summary>
        /// Delegates to the descriptor of `credential`. The result is null when `credential` is
        /// null, is not a Credentials connection, or has no registered descriptor.
        /// </summary>
        public static CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credential, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var descriptor = Find(credential);

            return descriptor?.BrowseDynamicValue(connection, credential, credentialDynamicValue, credentialDynamicDescription);
        }

        /// <summary>
        /// Only connections of type Credentials carry a descriptor. Any other type, or null, yields
        /// null rather than a guess.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor Find(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.Credentials)
            {
                return null;
            }

            return Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
        }

        /// <summary>
        /// Performs a linear scan and returns the first descriptor whose type is equal and whose
        /// subtype matches after null is mapped to empty and both sides are upper-cased. For
        /// example, a null subtype matches "", and "abc" matches "ABC". It returns null when no
        /// descriptor matches.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            foreach (var descriptor in descriptors)
            {
                if (descriptor.ConnectionType == connectionType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
                {
                    return descriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null both for a null connection and for a connection that is not of type
        /// Credentials.
        /// </summary>
        public static DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.ConnectionType != ConnectionType.Credentials ? null : connection.Credentials.ToConnectionString();
        }

        /// <summary>
        /// Resolves `credentialConnectionID` for the part of `connection` named by `destination`.
        /// It returns null on null or empty input, when a prompt is skipped and the reference is
        /// cleared, when a linked entry is missing or not permitted, and in a few other cases. It
        /// can throw `UserCancelConnectionException` when the user declines or cancels a prompt. It
        /// may change `connection` by clearing its reference or by replacing `Credentials` with a
        /// variable-expanded copy.
        /// </summary>
        public static CredentialInfo GetCredentialResolved(
            Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination,
            CredentialResolveMode credentialResolveMode = CredentialResolveMode.FullResolve, Connection inheritingConnection = null)
        {
            if (connection == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(credentialConnectionID))
            {
                return null;
            }

            // Holds the entry the user picks from the list, if any. The default branch later uses
            // it directly when its ID is not found in the data source.
            Connection tempCredential = null;

            // These comparisons are exact string matches against the uppercase constants, unlike
            // the switch further down, which upper-cases the ID first.
            bool isPamCredential = credentialConnectionID == CredentialPrivateVaultSearchGuid;
            bool isPersonalCredential;
            // Marks the personal or vault-search identifier as needing a pick when the
            // destination's personal-entry field still equals the empty-GUID text. Vpn and
            // DataEntry read their own field, and every other destination reads the
            // connection-level `PersonalConnectionID`.
            switch (destination)
            {
                case CredentialRepositoryDestination.Vpn:
                    isPersonalCredential = (credentialConnectionID == CredentialPersonalGuid || isPamCredential) && connection.VPN.PersonalConnectionID == Guid.Empty.ToString();
                    break;
                case CredentialRepositoryDestination.DataEntry:
                    isPersonalCredential = (credentialConnectionID == CredentialPersonalGuid || isPamCredential) && connection.DataEntry.PersonalConnectionID == Guid.Empty.ToString();
                    break;
                default:
                    isPersonalCredential = (credentialConnectionID == CredentialPersonalGuid || isPamCredential) && connection.PersonalConnectionID == Guid.Empty.ToString();
                    break;
            }

            // Because `&&` binds tighter than `||`, the list prompt is reached either when the ID
            // is the empty-GUID text and the destination is not ConnectionString, or when
            // `isPersonalCredential` is true.
            if (credentialConnectionID == Guid.Empty.ToString() && destination != CredentialRepositoryDestination.ConnectionString || isPersonalCredential)
            {
                string groupName = String.Empty;
                // For an ordinary pick, the list is narrowed to the group set for that
                // destination. Destinations without a case here, such as Putty or Default, keep an
                // empty group name.
                if (!isPamCredential)
                {
                    switch (destination)
                    {
                        case CredentialRepositoryDestination.Connection:
                        case CredentialRepositoryDestination.ConnectionPrivateKey:
                            groupName = connection.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.Vpn:
                            groupName = connection.VPN.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.GatewayOrInsight:
                            groupName = connection.RDP.GatewayCredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.DataEntry:
                            groupName = connection.DataEntry.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.Tool:
                            groupName = connection.Tools.CredentialConnectionGroup;
                            break;
                    }
                }
                else
                {
                    // A vault search that ends up here has found nothing. This happens only when a
                    // search string exists and the option asks for a prompt. In interactive modes
                    // a "No" answer cancels the connection, and in RetrieveCredentialOnly mode the
                    // reference is cleared without asking.
                    if (!String.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString) && OptionManager.Options.PromptForCredentialsOnEmptyPrivateVaultSearchResult)
                    {
                        if (credentialResolveMode != CredentialResolveMode.RetrieveCredentialOnly)
                        {
                            if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.UnableToFindThePrivateVaultCredentialXDoYouWantToSelectAnotherCredential, connection.CredentialPrivateVaultSearchString)) != System.Windows.Forms.DialogResult.Yes)
                            {
                                throw new UserCancelConnectionException();
                            }
                        }
                        else
                        {
                            connection.CredentialConnectionID = string.Empty;
                        }
                    }
                }

                // The picker is shown only in modes other than RetrieveCredentialOnly, and then
                // only if one of three conditions holds: repositories are allowed in the private
                // vault, the connection and any parent are not private, or the ID is the personal
                // constant. Otherwise the reference is cleared, and the emptied ID may still lead
                // to a null result below.
                if (credentialResolveMode != CredentialResolveMode.RetrieveCredentialOnly &&
                    (ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault ||
                     (!connection.IsPrivate && (!connection.IsChild || !connection.Parent.IsPrivate)) ||
                     credentialConnectionID == CredentialPersonalGuid
                    )
                    )
                {
                    // `SelectCredentialsFromList` throws on cancel, so when it returns, the value
                    // is never null.
                    tempCredential = SelectCredentialsFromList(connection.NameExpanded, groupName, isPersonalCredential, isPamCredential);
                }
                else
                {
                    connection.CredentialConnectionID = string.Empty;
                }

                if (tempCredential != null)
                {
                    // The picked entry's ID replaces the placeholder, so the switch below resolves
                    // what the user chose, normally through the default branch.
                    credentialConnectionID = tempCredential.ID.ToString();
                }
            }

            if (string.IsNullOrEmpty(credentialConnectionID))
            {
                return null;
            }

            CredentialResolver resolver = null;
            var resolvedCredential = new CredentialInfo();

            // Upper-casing lets lower-case stored IDs match the uppercase constants. Any ID that
            // is not one of the constants goes to the default branch as an entry lookup.
            switch (credentialConnectionID.ToUpper())
            {
                // Serializing, replacing variables and deserializing expands variables in every
                // field of the manual credential at once. The expanded copy replaces
                // `connection.Credentials` and is then resolved with FullResolve, whatever mode
                // the caller asked for.
                case CredentialManualEntryGuid:
                    {
                        string data = SerializationManager.SaveObjectToString(connection.Credentials);
                        data = VariableManager.ReplaceVariables(data, connection);
                        connection.Credentials = SerializationManager.LoadObjectFromString<CredentialsConnection>(data);
                        resolvedCredential.UserName = connection.Credentials.UserName;
                        resolvedCredential.Domain = connection.Credentials.Domain;
                        resolvedCredential.AssociatedEmail = connection.MetaInformation.AssociatedEmail;
                        resolvedCredential.UPN = connection.MetaInformation.UPN;

                        resolver = ResolveCredentials(connection, connection, destination, CredentialResolveMode.FullResolve, true);
                    }
                    break;

                // Each special identifier gets its own resolver, run with `connection` as both
                // source and owner. Any resolver that is set here has its output copied into the
                // result after the switch.
                case CredentialMyPersonalGuid:
                    {
                        resolver = new CredentialMyPersonalCredentialResolver(connection.Credentials) { CredentialResolveMode = credentialResolveMode };
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                case CredentialPersonalGuid:
                    {
                        resolver = new CredentialPersonalCredentialResolver(connection.Credentials) { CredentialResolveMode = credentialResolveMode };
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                case CredentialNoneGuid:
                    {
                        resolver = new CredentialNoneResolver(connection.Credentials);
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                case CredentialInheritedGuid:
                    {
                        // The mode is used only for the log message. None is reported as Parent,
                        // and the resolver below reads the connection's own settings.
                        var mode = connection.CredentialInheritedMode == CredentialInheritedMode.None ? CredentialInheritedMode.Parent : connection.CredentialInheritedMode;
                        LogManager.LogConnectionInformation(connection, string.Format(Properties.BusinessResources.LogMessage_InheritsCredentialFromX, LocalizationManager.GetEnumText(mode)));
                        resolver = new CredentialInheritedResolver(connection.Credentials) { CredentialResolveMode = credentialResolveMode };
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                case CredentialParentGuid:
                    {
                        resolver = new CredentialParentResolver(connection.Credentials) { CredentialResolveMode = credentialResolveMode };
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                // A vault search uses the same resolver class as the personal identifier.
                // `PrepareCredentials` has already stored the found entry's ID in the
                // personal-entry field by this point.
                case CredentialPrivateVaultSearchGuid:
                    {
                        resolver = new CredentialPersonalCredentialResolver(connection.Credentials) { CredentialResolveMode = credentialResolveMode };
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                // Unlike the none resolver above, this resolver and the other special ones are
                // given the caller's resolve mode.
                case CredentialPamUsageGuid:
                    {
                        resolver = new CredentialPAMCredentialResolver(connection.Credentials) { CredentialResolveMode = credentialResolveMode };
                        resolver.Execute(connection, connection, destination);
                    }
                    break;

                default:
                    {
                        // Any other ID is treated as the ID of a linked entry in the current data
                        // source.
                        var linkedConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionID);

                        if (linkedConnection == null)
                        {
                            // When the ID is not in the data source, the only accepted case is a
                            // picked entry named exactly "Custom". Its values are copied without a
                            // resolver, so its password is returned as stored.
                            if (tempCredential == null || tempCredential.Name != "Custom")
                            {
                                return null;
                            }

                            resolvedCredential.UserName = tempCredential.Credentials.UserName;
                            resolvedCredential.Domain = tempCredential.Credentials.Domain;
                            resolvedCredential.Password = tempCredential.Credentials.Password;
                            resolvedCredential.AssociatedEmail = tempCredential.MetaInformation.AssociatedEmail;
                            resolvedCredential.UPN = tempCredential.MetaInformation.UPN;
                        }
                        else
                        {
                            // The current user must be allowed to execute the linked entry. Any
                            // result other than Allow makes the whole resolution return null.
                            if (SecurityRoleManager.CanExecute(linkedConnection, false) != CanExecuteResult.Allow)
                            {
                                var message = string.Format(MsgResources.UnableToResolveCredentialXYouDoNotHaveTheRequiredRights, linkedConnection.NameFormatted, ImageResources.RibbonCredentialsLarge);
                                return null;
                            }
                            // When the connection or its parent lives in the private vault and the
                            // data-source setting forbids repositories there, some linked entries
                            // are rejected by returning null.
                            if (connection.IsPrivate || (connection.IsChild && connection.Parent.IsPrivate))
                            {
                                if (!ConnectionManager.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
                                {
                                    if (!linkedConnection.IsPrivate || (linkedConnection.IsChild && !linkedConnection.Parent.IsPrivate))
                                    {
                                        return null;
                                    }
                                }
                            }
                            
                            // Usage is recorded before the values are read, so it is counted even
                            // if a later resolver step fails.
                            DataEntryConnectionTypeService.TouchCredentialUsed(linkedConnection, connection, destination);

                            // For a data-entry link, the visible values come from its DataEntry
                            // section, and the resolver runs with a null owner.
                            if (linkedConnection.ConnectionType == ConnectionType.DataEntry)
                            {
                                resolvedCredential.UserName = linkedConnection.DataEntry.UserName;
                                resolvedCredential.Domain = linkedConnection.DataEntry.Domain;
                                resolvedCredential.AssociatedEmail = linkedConnection.MetaInformation.AssociatedEmail;
                                resolvedCredential.UPN = linkedConnection.MetaInformation.UPN;
                                resolver = new DataEntryCredentialResolver(linkedConnection.Credentials);
                                resolver.Execute(null, linkedConnection, destination);
                            }
                            else
                            {
                                // Round-tripping through text expands variables against
                                // `inheritingConnection` when one is given, and against
                                // `connection` otherwise. Later reads use the reloaded object, not
                                // the stored entry.
                                string data = SerializationManager.SaveObjectToString(linkedConnection);
                                data = VariableManager.ReplaceVariables(data, inheritingConnection ?? connection);
                                linkedConnection = SerializationManager.LoadObjectFromString<Connection>(data);

                                // A credential override on the linked entry takes precedence over
                                // the entry's own values.
                                var connectionOverride = ConnectionOverrideManager.GetConnectionOverride(linkedConnection, OverrideMode.Credential);
                                if (connectionOverride != null)
                                {
                                    if (connectionOverride.CredentialsConnection != null)
                                    {
                                        resolvedCredential.UserName = connectionOverride.CredentialsConnection.Credentials.UserName;
                                        resolvedCredential.Domain = connectionOverride.CredentialsConnection.Credentials.Domain;
                                        resolvedCredential.AssociatedEmail = connectionOverride.CredentialsConnection.MetaInformation.AssociatedEmail;
                                        resolvedCredential.UPN = connectionOverride.CredentialsConnection.MetaInformation.UPN;

                                        // The resolver, which supplies the password, runs unless
                                        // two things are both true: the mode is
                                        // RetrieveCredentialOnly and a prompt flag is set. In that
                                        // case only user name, domain, e-mail and UPN are
                                        // returned.
                                        if (((!connectionOverride.CredentialsConnection.Credentials.PromptForPassword && !linkedConnection.Credentials.PromptForCredential) || credentialResolveMode != CredentialResolveMode.RetrieveCredentialOnly))
                                        {
                                            resolver = ResolveCredentials(connectionOverride.CredentialsConnection, connection, destination, credentialResolveMode, true);
                                        }
                                    }
                                    else
                                    {
                                        // An override without an embedded credential connection is
                                        // turned into a temporary Credentials connection, so it
                                        // can go through the normal prepare and resolve path.
                                        var tempOverrideConnection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credentials);
                                        tempOverrideConnection.CredentialConnectionID = connectionOverride.CredentialConnectionID;
                                        tempOverrideConnection.CredentialConnectionGroup = connectionOverride.CredentialConnectionGroup;
                                        tempOverrideConnection.CredentialDynamicDescription = connectionOverride.CredentialDynamicDescription;
                                        tempOverrideConnection.CredentialDynamicValue = connectionOverride.CredentialDynamicValue;
                                        tempOverrideConnection.PersonalConnectionID = connectionOverride.PersonalCredentialConnectionID;
                                        tempOverrideConnection.PamCredentialID = connectionOverride.PamCredentialId;
                                        tempOverrideConnection.PamCredentialName= connectionOverride.PamCredentialName;
                                        tempOverrideConnection.Credentials = connectionOverride.Credentials.Clone();

                                        // Fields left empty in the override's credential settings
                                        // are filled from the override's own top-level `UserName`,
                                        // `Domain` and `Password`.
                                        if (String.IsNullOrEmpty(tempOverrideConnection.Credentials.UserName))
                                        {
                                            tempOverrideConnection.Credentials.UserName = connectionOverride.UserName;
                                        }

                                        if (String.IsNullOrEmpty(tempOverrideConnection.Credentials.Domain))
                                        {
                                            tempOverrideConnection.Credentials.Domain = connectionOverride.Domain;
                                        }

                                        if (String.IsNullOrEmpty(tempOverrideConnection.Credentials.Password))
                                        {
                                            tempOverrideConnection.Credentials.Password = connectionOverride.Password;
                                        }

                                        // This copies the linked entry's password-variable
                                        // permission, which `ResolveCredentials` later passes on
                                        // to the owner when it is false.
                                        tempOverrideConnection.AllowPasswordVariable = linkedConnection.AllowPasswordVariable;

                                        // The temporary connection is prepared with FullResolve.
                                        // One flag is set to whether the override itself points at
                                        // another credential ID.
                                        tempOverrideConnection = ConnectionManager.Prepare(tempOverrideConnection, true, false, false, true, true, !String.IsNullOrEmpty(tempOverrideConnection.CredentialConnectionID), CredentialResolveMode.FullResolve);

                                        resolvedCredential.UserName = tempOverrideConnection.Credentials.UserName;
                                        resolvedCredential.Domain = tempOverrideConnection.Credentials.Domain;
                                        resolvedCredential.AssociatedEmail = linkedConnection.MetaInformation.AssociatedEmail;
                                        resolvedCredential.UPN = linkedConnection.MetaInformation.UPN;

                                        if ((!tempOverrideConnection.Credentials.PromptForPassword && !linkedConnection.Credentials.PromptForCredential) || credentialResolveMode != CredentialResolveMode.RetrieveCredentialOnly)
                                        {
                                            resolver = ResolveCredentials(tempOverrideConnection, connection, destination, credentialResolveMode, true);
                                        }
                                    }
                                }
                                else
                                {
                                    resolvedCredential.UserName = linkedConnection.Credentials.UserName;
                                    resolvedCredential.Domain = linkedConnection.Credentials.Domain;
                                    resolvedCredential.AssociatedEmail = linkedConnection.MetaInformation.AssociatedEmail;
                                    resolvedCredential.UPN = linkedConnection.MetaInformation.UPN;

                                    if ((!linkedConnection.Credentials.PromptForPassword && !linkedConnection.Credentials.PromptForCredential) || credentialResolveMode != CredentialResolveMode.RetrieveCredentialOnly)
                                    {
                                        resolver = ResolveCredentials(linkedConnection, connection, destination, credentialResolveMode, true);
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            // Resolver output overwrites the values set in the branches above, including with
            // empty values. So when a resolver ran, the final result is whatever it produced.
            if (resolver != null)
            {
                resolvedCredential.UserName = resolver.UserName;
                resolvedCredential.Domain = resolver.Domain;
                resolvedCredential.Password = resolver.Password;
                resolvedCredential.Description = resolver.Description;
                resolvedCredential.AssociatedEmail = resolver.AssociatedEmail;
                resolvedCredential.UPN = resolver.UPN;

                // Private-key data is copied only when the resolver has some. `PrivateKeyType` is
                // stored as an int and cast back in `PrepareCredentials`.
                if (resolver.DataPrivateKey != null)
                {
                    resolvedCredential.PrivateKeyConnectionID = resolver.DataPrivateKey.PrivateKeyConnectionID;
                    resolvedCredential.PrivateKeyFileName = resolver.DataPrivateKey.PrivateKeyFileName;
                    resolvedCredential.PrivateKeyData = resolver.DataPrivateKey.PrivateKeyData;
                    resolvedCredential.PrivateKeyOverridePassword = resolver.DataPrivateKey.PrivateKeyOverridePassword;
                    resolvedCredential.PrivateKeyOverrideUsername = resolver.DataPrivateKey.PrivateKeyOverrideUsername;
                    resolvedCredential.PrivateKeyOverrideDomain = resolver.DataPrivateKey.PrivateKeyOverrideDomain;
                    resolvedCredential.PrivateKeyPassPhrase = resolver.DataPrivateKey.PrivateKeyPassPhrase;
                    resolvedCredential.PrivateKeyPromptForPassPhrase = resolver.DataPrivateKey.PrivateKeyPromptForPassPhrase;
                    resolvedCredential.PrivateKeyType = (int)resolver.DataPrivateKey.PrivateKeyType;
                }

                resolvedCredential.CanUseInsecure = resolver.CanUseInsecure;
                resolvedCredential.CanViewPassword = resolver.CanViewPassword;
                resolvedCredential.CanUsePassword = resolver.CanUsePassword;
            }

            // The result may be partial. For example, it can lack a password when the resolver was
            // skipped because of a prompt flag in RetrieveCredentialOnly mode.
            return resolvedCredential;
        }

        /// <summary>
        /// A null connection maps to OpenConnectionPassword. A per-entry action of Default falls
        /// back to the global option, and that value is then mapped by `GetOpenConnectionMode`.
        /// </summary>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            if (connection == null) return OpenConnectionMode.OpenConnectionPassword;

            var action = connection.Credentials.DefaultAction;

            if (action == CredentialEntryAction.Default)
            {
                action = OptionManager.Options.DefaultCredentialEntryAction;
            }

            return GetOpenConnectionMode(action);
        }

        /// <summary>
        /// Finds the entry that supplies the credential, without resolving it. The order is: the
        /// child's own credential override, then its direct reference if that is not the inherited
        /// constant, then the inherited groups. The method returns null when nothing concrete is
        /// found.
        /// </summary>
        public static Connection GetInheritedCredentialConnection(Connection childConnection)
        {
            if (childConnection == null)
            {
                return null;
            }

            // The override's ID is looked up directly, even if it is empty, so an override always
            // stops the search.
            var connectionOverride = ConnectionOverrideManager.GetConnectionOverride(childConnection, OverrideMode.Credential);
            if (connectionOverride != null)
            {
                return EngineCurrencyManager.DataSourceEngine.FindConnection(connectionOverride.CredentialConnectionID);
            }

            string credentialConnectionId = childConnection.CredentialConnectionID;
            // Credential-entry connections keep their reference in the DataEntry section, not on
            // the connection itself.
            if (childConnection.ConnectionType == ConnectionType.CredentialEntry)
            {
                credentialConnectionId = childConnection.DataEntry.CredentialConnectionID;
            }

            if (credentialConnectionId != CredentialInheritedGuid)
            {
                return EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);
            }

            var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(childConnection);

            // The groups are scanned from the last index to the first. For example, with groups
            // [A, B, C] the order is C, B, A. Null slots are skipped.
            for (int i = inheritedGroups.Length - 1; i > -1; i--)
            {
                var inheritedGroup = inheritedGroups[i];

                if (inheritedGroup == null)
                {
                    continue;
                }

                connectionOverride = ConnectionOverrideManager.GetConnectionOverride(inheritedGroup, OverrideMode.Credential);
                if (connectionOverride != null)
                {
                    return EngineCurrencyManager.DataSourceEngine.FindConnection(connectionOverride.CredentialConnectionID);
                }

                // The first group that does not inherit decides the result: an empty ID gives
                // null, and any other ID is looked up. Groups that still inherit are passed over.
                if (inheritedGroup.CredentialConnectionID != CredentialInheritedGuid)
                {
                    if (String.IsNullOrEmpty(inheritedGroup.CredentialConnectionID))
                    {
                        return null;
                    }

                    return EngineCurrencyManager.DataSourceEngine.FindConnection(inheritedGroup.CredentialConnectionID);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null both for a null connection and for a connection that is not of type
        /// Credentials.
        /// </summary>
        public static DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.ConnectionType != ConnectionType.Credentials ? null : connection.Credentials.ToPrivateKey();
        }

        /// <summary>
        /// Gives plain user name, domain and password, read through `ConnectionTypeManager` getters
        /// without running any resolver. The sources are tried in order: an active override on the
        /// child, its direct reference, the inherited groups, and finally the child itself. If the
        /// chosen source's descriptor has the KeyOnly category, an empty `CredentialInfo` is
        /// returned.
        /// </summary>
        public static CredentialInfo GetProcessedCredentials(Connection childConnection, DataEntryConnectionType dataEntryConnectionType = DataEntryConnectionType.Credentials)
        {
            if (childConnection == null)
            {
                return null;
            }

            Connection tempCredential;
            var resolvedCredential = new CredentialInfo();

            var connectionOverride = ConnectionOverrideManager.GetConnectionOverride(childConnection, OverrideMode.Credential);
            // Here an override counts only when its `OverrideCredential` flag is set. If its
            // referenced entry is missing, the override's inline values are returned.
            if (connectionOverride != null && connectionOverride.OverrideCredential)
            {
                tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionOverride.CredentialConnectionID);

                if (tempCredential != null)
                {
                    if (Find(tempCredential.Credentials.CredentialType, tempCredential.Credentials.ConnectionSubType).Category == CredentialCategory.KeyOnly)
                    {
                        return resolvedCredential;
                    }
                    resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(tempCredential);
                    resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(tempCredential);
                    resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(tempCredential);
                    return resolvedCredential;
                }
                
                resolvedCredential.UserName = connectionOverride.UserName;
                resolvedCredential.Domain = connectionOverride.Domain;
                resolvedCredential.Password = connectionOverride.Password;
                return resolvedCredential;
            }

            string credentialConnectionID = childConnection.CredentialConnectionID;
            // For a credential entry, the reference is taken from the send-key field or the
            // standard field, depending on `dataEntryConnectionType`.
            if (childConnection.ConnectionType == ConnectionType.CredentialEntry)
            {
                if (dataEntryConnectionType == DataEntryConnectionType.SendKeyPattern)
                {
                    credentialConnectionID = childConnection.DataEntry.SendKeyCredentialConnectionID;
                }
                else
                {
                    credentialConnectionID = childConnection.DataEntry.CredentialConnectionID;
                }
            }
            else if (childConnection.ConnectionType == ConnectionType.Credentials)
            {
                // A Credentials connection does not follow a reference. With an empty ID, the
                // lookup below is expected to miss, and the values come from the connection
                // itself.
                credentialConnectionID = string.Empty;
            }

            if (credentialConnectionID != CredentialInheritedGuid)
            {
                tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionID);

                if (tempCredential != null)
                {
                    if (Find(tempCredential.Credentials.CredentialType, tempCredential.Credentials.ConnectionSubType).Category == CredentialCategory.KeyOnly)
                    {
                        return resolvedCredential;
                    }
                    resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(tempCredential);
                    resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(tempCredential);
                    resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(tempCredential);
                    return resolvedCredential;
                }

                // This is reached when a non-inherited reference is empty or not found. The
                // child's own values are used.
                if (Find(childConnection.Credentials.CredentialType, childConnection.Credentials.ConnectionSubType).Category == CredentialCategory.KeyOnly)
                {
                    return resolvedCredential;
                }
                resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(childConnection);
                resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(childConnection);
                resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(childConnection);
                return resolvedCredential;
            }

            var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(childConnection);

            for (int i = inheritedGroups.Length - 1; i > -1; i--)
            {
                var inheritedGroup = inheritedGroups[i];

                if (inheritedGroup == null)
                {
                    continue;
                }

                // Group overrides are taken as they are found, without checking
                // `OverrideCredential`.
                connectionOverride = ConnectionOverrideManager.GetConnectionOverride(inheritedGroup, OverrideMode.Credential);
                if (connectionOverride != null)
                {
                    tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(connectionOverride.CredentialConnectionID);

                    if (tempCredential != null)
                    {
                        if (Find(tempCredential.Credentials.CredentialType, tempCredential.Credentials.ConnectionSubType).Category == CredentialCategory.KeyOnly)
                        {
                            return resolvedCredential;
                        }
                        resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(tempCredential);
                        resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(tempCredential);
                        resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(tempCredential);
                        return resolvedCredential;
                    }

                    resolvedCredential.UserName = connectionOverride.UserName;
                    resolvedCredential.Domain = connectionOverride.Domain;
                    resolvedCredential.Password = connectionOverride.Password;
                    return resolvedCredential;
                }

                if (inheritedGroup.CredentialConnectionID != CredentialInheritedGuid)
                {
                    // A group with an empty reference supplies its own stored values.
                    if (String.IsNullOrEmpty(inheritedGroup.CredentialConnectionID))
                    {
                        resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(inheritedGroup);
                        resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(inheritedGroup);
                        resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(inheritedGroup);
                        return resolvedCredential;
                    }

                    tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(inheritedGroup.CredentialConnectionID);

                    if (tempCredential != null)
                    {
                        if (Find(tempCredential.Credentials.CredentialType, tempCredential.Credentials.ConnectionSubType).Category == CredentialCategory.KeyOnly)
                        {
                            return resolvedCredential;
                        }
                        resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(tempCredential);
                        resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(tempCredential);
                        resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(tempCredential);
                        return resolvedCredential;
                    }
                }
            }


            // This is reached when every group inherits, is null, or points at a missing entry.
            // The child's own values are used.
            if (Find(childConnection.Credentials.CredentialType, childConnection.Credentials.ConnectionSubType).Category == CredentialCategory.KeyOnly)
            {
                return resolvedCredential;
            }
            resolvedCredential.UserName = ConnectionTypeManager.GetHostUserName(childConnection);
            resolvedCredential.Domain = ConnectionTypeManager.GetHostDomain(childConnection);
            resolvedCredential.Password = ConnectionTypeManager.GetHostPassword(childConnection);
            return resolvedCredential;
        }

        /// <summary>
        /// Returns null for null settings or an unregistered type and subtype. The descriptor
        /// receives a `Clone()` of the settings, not the caller's instance.
        /// </summary>
        public static CredentialResolver GetResolver(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
            {
                return null;
            }

            var descriptor = Find(credentialConnection.CredentialType, credentialConnection.ConnectionSubType);

            if (descriptor == null)
            {
                return null;
            }

            credentialConnection = credentialConnection.Clone();

            return descriptor.CreateResolver(credentialConnection);
        }

        /// <summary>
        /// Builds a type identifier string. ManualEntry gives "CredManualEntry" and ignores the
        /// subtype. Any other type gives its enum name, with the subtype appended when it is
        /// non-empty: for a type T, null gives "T" and "S" gives "TS".
        /// </summary>
        public static string GetTypeID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            if (connectionType == CredentialResolverConnectionType.ManualEntry)
            {
                return FormattableString.Invariant($"Cred{connectionType.ToString()}");
            }
            if (String.IsNullOrEmpty(connectionSubType))
            {
                return connectionType.ToString();
            }

            return $"{connectionType.ToString()}{connectionSubType}";
        }

        /// <summary>
        /// Resolves the credential and writes it into the part of `connection` named by
        /// `destination`. It returns false for a null connection or an unresolved credential. It
        /// throws `UserCancelConnectionException` when a vault search finds nothing, a prompt is
        /// cancelled, or the password may not be used.
        /// </summary>
        public static bool PrepareCredentials(
            Connection connection, String credentialConnectionID, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Default,
            string privateVaultSearchString = null, CredentialResolveMode credentialResolveMode = CredentialResolveMode.FullResolve,
            Connection inheritingConnection = null)
        {
            if (connection == null)
            {
                return false;
            }

            // For a vault search, the search string (the parameter, or the connection's own) is
            // variable-expanded and looked up among the private vault's Credentials entries. The
            // found ID is stored in the destination's personal-entry field before resolving.
            if (credentialConnectionID == CredentialPrivateVaultSearchGuid)
            {
                var searchStringResult = PrivateConnectionManager.FindConnectionIDByName(VariableManager.ReplaceVariables(privateVaultSearchString ?? connection.CredentialPrivateVaultSearchString, connection), ConnectionType.Credentials);
                var connectionId = searchStringResult?.GetConnectionID(true);

                // A search with no result stops the connection attempt. A debug line is logged
                // only when the search itself returned nothing, as opposed to returning a result
                // without an ID.
                if (connectionId == null)
                {
                    if (searchStringResult == null)
                    {
                        LogManager.LogDebug("PrepareCredentials: searchStringResult is null");
                    }
                    throw new UserCancelConnectionException();
                }

                if (destination == CredentialRepositoryDestination.Vpn)
                {
                    connection.VPN.PersonalConnectionID = connectionId;
                }
                else if (destination == CredentialRepositoryDestination.GatewayOrInsight)
                {
                    connection.RDP.GatewayPersonalConnectionID = connectionId;
                }
                else if (destination == CredentialRepositoryDestination.DataEntry)
                {
                    connection.DataEntry.PersonalConnectionID = connectionId;
                }
                else
                {
                    connection.PersonalConnectionID = connectionId;
                }
            }

            var resolvedCredentials = GetCredentialResolved(connection, credentialConnectionID, destination, credentialResolveMode, inheritingConnection);

            if (resolvedCredentials == null)
            {
                return false;
            }

            // Resolvers that forbid password use end the attempt with a message instead of
            // returning partial data.
            if (!resolvedCredentials.CanUsePassword)
            {
                UIService.ShowMessage(MsgResources.UnableToResolveCredentialYouDoNotHaveTheRequiredRights);
                throw new UserCancelConnectionException();
            }

            // Only a connection set to the Default user-name format takes the format from the
            // entry behind its reference. Manual and none references have no such entry, so the
            // format stays as it is.
            if (connection.UserNameFormat == ConnectionUserNameFormat.Default)
            {
                Connection tempCredential = null;
                switch (credentialConnectionID)
                {
                    case CredentialManualEntryGuid:
                    case CredentialNoneGuid:
                        // Leave tempCredential NULL
                        break;
                    case CredentialPersonalGuid:
                        tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PersonalConnectionID);
                        break;
                    case CredentialMyPersonalGuid:
                        tempCredential = TemplateService.CreateMyPersonalCredentials(false);
                        break;
                    case CredentialInheritedGuid:
                        tempCredential = GetInheritedCredentialConnection(connection);
                        break;
                    case CredentialPrivateVaultSearchGuid:
                        tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(connection.PersonalConnectionID);
                        break;
                    default:
                        // Expecting to find linked cred at this stage
                        tempCredential = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionID);
                    break;
                }

                if (tempCredential != null)
                {
                    connection.UserNameFormat = tempCredential.UserNameFormat;
                }
            }

            // For inherited credentials, the private-key data gathered from the resolver is
            // applied to the connection. It is skipped when it equals a freshly created
            // `DataPrivateKey`.
            if (credentialConnectionID == CredentialInheritedGuid)
            {
                var dataPrivateKey = new DataPrivateKey();
                dataPrivateKey.PrivateKeyConnectionID = resolvedCredentials.PrivateKeyConnectionID;
                dataPrivateKey.PrivateKeyFileName = resolvedCredentials.PrivateKeyFileName;
                dataPrivateKey.PrivateKeyData = resolvedCredentials.PrivateKeyData;
                dataPrivateKey.PrivateKeyOverridePassword = resolvedCredentials.PrivateKeyOverridePassword;
                dataPrivateKey.PrivateKeyOverrideUsername = resolvedCredentials.PrivateKeyOverrideUsername;
                dataPrivateKey.PrivateKeyPassPhrase = resolvedCredentials.PrivateKeyPassPhrase;
                dataPrivateKey.PrivateKeyPromptForPassPhrase = resolvedCredentials.PrivateKeyPromptForPassPhrase;
                dataPrivateKey.PrivateKeyType = (PrivateKeyType)resolvedCredentials.PrivateKeyType;

                if (!DataPrivateKey.IsEqual(dataPrivateKey, new DataPrivateKey()))
                {
                    ConnectionTypeManager.Find(connection).SetPrivateKey(connection, dataPrivateKey);

                    // The key's override user name, domain and password fill in only the values
                    // the resolver left empty, and never replace existing ones.
                    if (!String.IsNullOrEmpty(resolvedCredentials.PrivateKeyOverrideUsername) && String.IsNullOrEmpty(resolvedCredentials.UserName))
                    {
                        resolvedCredentials.UserName = resolvedCredentials.PrivateKeyOverrideUsername;
                    }
                    if (!String.IsNullOrEmpty(resolvedCredentials.PrivateKeyOverrideDomain) && String.IsNullOrEmpty(resolvedCredentials.Domain))
                    {
                        resolvedCredentials.Domain = resolvedCredentials.PrivateKeyOverrideDomain;
                    }
                    if (!String.IsNullOrEmpty(resolvedCredentials.PrivateKeyOverridePassword) && String.IsNullOrEmpty(resolvedCredentials.Password))
                    {
                        resolvedCredentials.Password = resolvedCredentials.PrivateKeyOverridePassword;
                    }
                }
            }

            // This can only turn `CanUseInsecure` off. A resolver that allows insecure use leaves
            // the connection's setting as it was.
            if (!resolvedCredentials.CanUseInsecure)
            {
                connection.Credentials.CanUseInsecure = false;
            }

            // Each destination receives the resolved values in its own fields. Most cases also
            // empty the reference and dynamic-value fields, so later use reads the inline values.
            // Destinations without a case here write nothing back.
            switch (destination)
            {
                case CredentialRepositoryDestination.Connection:
                {
                    connection.CredentialConnectionID = String.Empty;
                    connection.PersonalConnectionID = string.Empty;
                    connection.CredentialDynamicValue = String.Empty;
                    connection.HostUserName = resolvedCredentials.UserName;
                    connection.HostDomain = resolvedCredentials.Domain;
                    connection.HostPassword = resolvedCredentials.Password;
                    connection.MetaInformation.AssociatedEmail = resolvedCredentials.AssociatedEmail;
                    connection.MetaInformation.UPN = resolvedCredentials.UPN;
                }
                    break;
                case CredentialRepositoryDestination.Vpn:
                {
                    // VPN values are written through the VPN descriptor's setters. If no
                    // descriptor exists for the application and subtype, nothing is written and
                    // the references stay.
                    var descriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);

                    if (descriptor != null)
                    {
                        connection.VPN.VPNCredentialConnectionID = String.Empty;
                        connection.VPN.PersonalConnectionID = string.Empty;
                        connection.VPN.CredentialDynamicValue = String.Empty;
                        descriptor.SetUserName(connection, resolvedCredentials.UserName);
                        descriptor.SetDomain(connection, resolvedCredentials.Domain);
                        descriptor.SetPassword(connection, resolvedCredentials.Password);
                    }
                }
                    break;
                case CredentialRepositoryDestination.GatewayOrInsight:
                {
                    connection.RDP.GatewayCredentialConnectionID = string.Empty;
                    connection.RDP.GatewayPrivateVaultSearchString = string.Empty;
                    connection.RDP.GatewayPersonalConnectionID = string.Empty;
                    connection.RDP.GatewayCredentialDynamicValue = string.Empty;
                    connection.RDP.GatewayUserName = resolvedCredentials.UserName;
                    connection.RDP.GatewayDomain = resolvedCredentials.Domain;
                    connection.RDP.GatewayPassword = resolvedCredentials.Password;
                }
                break;
                case CredentialRepositoryDestination.Tool:
                {
                    connection.Tools.CredentialConnectionID = string.Empty;
                    connection.Tools.PersonalConnectionID = string.Empty;
                    connection.Tools.CredentialDynamicValue = string.Empty;
                    connection.Tools.UserName = resolvedCredentials.UserName;
                    connection.Tools.Domain = resolvedCredentials.Domain;
                    connection.Tools.Password = resolvedCredentials.Password;
                }
                break;
                case CredentialRepositoryDestination.DataEntry:
                {
                    // A data entry can have both types. The plain and web fields are each filled
                    // when their type is present, and the reference is emptied only in the web
                    // branch.
                    if (connection.DataEntry.HasType(DataEntryConnectionType.Credentials))
                    {
                        connection.DataEntry.UserName = resolvedCredentials.UserName;
                        connection.DataEntry.Domain = resolvedCredentials.Domain;
                        connection.DataEntry.Password = resolvedCredentials.Password;
                    }

                    if (connection.DataEntry.HasType(DataEntryConnectionType.WebBrowser))
                    {
                        connection.DataEntry.CredentialConnectionID = string.Empty;
                        connection.DataEntry.WebUserName = resolvedCredentials.UserName;
                        connection.DataEntry.WebDomain = resolvedCredentials.Domain;
                        connection.DataEntry.WebPassword = resolvedCredentials.Password;
                    }

                    connection.MetaInformation.AssociatedEmail = resolvedCredentials.AssociatedEmail;
                    connection.MetaInformation.UPN = resolvedCredentials.UPN;
                }
                break;
                // The send-key pattern has no domain field, so only the user name and password are
                // copied.
                case CredentialRepositoryDestination.DataEntrySendKeyPattern:
                {
                    if (connection.DataEntry.HasType(DataEntryConnectionType.SendKeyPattern))
                    {
                        connection.DataEntry.ApplicationSendKeyUsername = resolvedCredentials.UserName;
                        connection.DataEntry.ApplicationSendKeyPassword = resolvedCredentials.Password;
                    }
                }
                break;
                case CredentialRepositoryDestination.Putty:
                {
                    connection.Putty.ProxyUserName = resolvedCredentials.UserName;
                    connection.Putty.ProxyDomain = resolvedCredentials.Domain;
                    connection.Putty.ProxyPassword = resolvedCredentials.Password;
                }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Copies only the domain, and only when the ID refers to a Credentials entry of
        /// ManualEntry type in the current data source. Resolution uses the ConnectionString
        /// destination, which keeps an empty-GUID ID from opening the picker.
        /// </summary>
        public static void PrepareCredentialsDomainOnly(Connection connection, String credentialConnectionID, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection)
        {
            if (!IsDefaultCredentialEntry(credentialConnectionID))
            {
                return;
            }

            var resolvedCredentials = GetCredentialResolved(connection, credentialConnectionID, CredentialRepositoryDestination.ConnectionString);

            if (resolvedCredentials == null)
            {
                return;
            }

            switch (destination)
            {
                case CredentialRepositoryDestination.Connection:
                    {
                        connection.HostDomain = resolvedCredentials.Domain;
                        break;
                    }
                case CredentialRepositoryDestination.Vpn:
                    {
                        var descriptor = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);

                        if (descriptor != null)
                        {
                            descriptor.SetDomain(connection, resolvedCredentials.Domain);
                        }
                    }
                    break;
                case CredentialRepositoryDestination.GatewayOrInsight:
                    {
                        connection.RDP.GatewayDomain = resolvedCredentials.Domain;
                    }
                    break;
                case CredentialRepositoryDestination.DataEntry:
                    {
                        connection.DataEntry.Domain = resolvedCredentials.Domain;
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a resolver for the credential connection's settings and runs it on behalf of
        /// `owner`. It returns null when there are no settings, no descriptor, or `Execute` fails.
        /// The order matters: the dynamic value is injected first, so it goes through
        /// owner-variable resolution along with the other fields.
        /// </summary>
        public static CredentialResolver ResolveCredentials(Connection connectionCredential, Connection owner, CredentialRepositoryDestination destination = CredentialRepositoryDestination.Connection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Auto, bool resolveSensitive = true)
        {
            if (connectionCredential == null)
            {
                return null;
            }

            var credential = connectionCredential.Credentials;

            var resolver = GetResolver(credential);

            if (resolver == null)
            {
                return null;
            }

            resolver.CredentialResolveMode = credentialResolveMode;

            resolver.InjectDynamicValue(credential, owner, destination);

            // `Cid` is saved here and set again on the reloaded object after the text round trip.
            var cardId = credential.Cid;

            var credentialData = SerializationManager.SaveObjectToString(credential);
            credentialData = VariableManager.ResolveLinkedOwnerVariables(credentialData, owner);
            var credentialLoad = SerializationManager.LoadObjectFromString<CredentialsConnection>(credentialData);
            credentialLoad.Cid = cardId;
            // This replaces the settings on the passed-in connection, so the caller's object holds
            // the variable-resolved copy afterwards.
            connectionCredential.Credentials = credentialLoad;

            if (!resolver.Execute(connectionCredential, owner, destination))
            {
                return null;
            }

            // A credential that forbids password variables also disables them on the owner. This
            // step never enables them.
            if (!connectionCredential.AllowPasswordVariable)
            {
                if (owner != null)
                {
                    owner.AllowPasswordVariable = false;
                }
            }

            return resolver;
        }

        /// <summary>
        /// This does nothing for null or non-Credentials connections. Only Credentials settings
        /// hold a connection string.
        /// </summary>
        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.Credentials)
            {
                return;
            }

            connection.Credentials.SetConnectionString(connectionString);
        }

        /// <summary>
        /// This does nothing for null or non-Credentials connections, the same as
        /// `SetConnectionString`.
        /// </summary>
        public static void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.Credentials)
            {
                return;
            }

            connection.Credentials.SetPrivateKey(privateKey);
        }

        /// <summary>
        /// Returns false when no data-source engine is loaded, even for a private-vault lookup. It
        /// also returns false when the entry is not found or has no descriptor. Otherwise the
        /// descriptor decides.
        /// </summary>
        public static bool SupportCredentialDynamicValue(string credentialConnectionId, bool isPrivateVault = false)
        {
            if (EngineCurrencyManager.DataSourceEngine == null)
            {
                return false;
            }

            var connection = isPrivateVault ? EngineCurrencyManager.PrivateVaultEngine.FindConnection(credentialConnectionId) : EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);

            if (connection == null)
            {
                return false;
            }

            var descriptor = Find(connection);

            if (descriptor == null)
            {
                return false;
            }

            return descriptor.SupportCredentialDynamicValue(connection);
        }

        /// <summary>
        /// Maps entry actions to open modes. OpenConnectionConsole maps to
        /// OpenConnectionPasswordConsole, and any unlisted action, including Default, gives
        /// OpenConnection.
        /// </summary>
        private static OpenConnectionMode GetOpenConnectionMode(CredentialEntryAction action)
        {
            switch (action)
            {
                case CredentialEntryAction.OpenConnection:
                    return OpenConnectionMode.OpenConnection;
                case CredentialEntryAction.OpenConnectionUserName:
                    return OpenConnectionMode.OpenConnectionUserName;
                case CredentialEntryAction.OpenConnectionPassword:
                    return OpenConnectionMode.OpenConnectionPassword;
                case CredentialEntryAction.OpenConnectionConsole:
                    return OpenConnectionMode.OpenConnectionPasswordConsole;
                case CredentialEntryAction.OpenConnectionSSHTunnel:
                    return OpenConnectionMode.OpenConnectionSSHTunnel;
            }
            return OpenConnectionMode.OpenConnection;
        }

        /// <summary>
        /// Requires a loaded data-source engine. It is true only for an existing Credentials entry
        /// of ManualEntry type.
        /// </summary>
        private static bool IsDefaultCredentialEntry(string credentialConnectionId)
        {
            var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(credentialConnectionId);
            return connection != null && connection.ConnectionType == ConnectionType.Credentials
                    && connection.Credentials.CredentialType == CredentialResolverConnectionType.ManualEntry;
        }

        /// <summary>
        /// The built-in descriptors are added before the others, which sets the order in which
        /// `Find` checks them.
        /// </summary>
        private static void Load()
        {
            LoadDefaultDescriptors();
            LoadRemoteDesktopManagerDescriptors();
        }

        /// <summary>
        /// Chooses where the list comes from. A vault search lists private credential entries in
        /// the group, or all of them when the group is empty. A personal pick lists the private
        /// vault's group, and any other pick lists the data source's group. It throws
        /// `UserCancelConnectionException` when no entry is chosen.
        /// </summary>
        private static Connection SelectCredentialsFromList(string connectionName, string groupName, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            Connection[] connections;
            if (promptFromPrivateVault)
            {
                if (isPrivateVaultSearch)
                {
                    connections = PrivateConnectionManager.Engine.CredentialsAndCredentialDataEntries.Where(c => (c.Groups.Contains(groupName) || string.IsNullOrEmpty(groupName))
                                                                                                       && c.ConnectionType == ConnectionType.CredentialEntry).ToArray();
                }
                else
                {
                    // Only Credentials entries, and credential entries that carry the Alarm type,
                    // are offered.
                    connections = EngineCurrencyManager.PrivateVaultEngine.FindConnectionsInGroup(groupName).Where(c => c.ConnectionType == ConnectionType.Credentials || (c.ConnectionType == ConnectionType.CredentialEntry && c.DataEntry.HasType(DataEntryConnectionType.Alarm))).ToArray();
                }
            }
            else
            {
                connections = EngineCurrencyManager.DataSourceEngine.FindConnectionsInGroup(groupName).Where(c => c.ConnectionType == ConnectionType.Credentials || (c.ConnectionType == ConnectionType.CredentialEntry && c.DataEntry.HasType(DataEntryConnectionType.Alarm))).ToArray();
            }

            var result = ShowCredentialList(connections, connectionName, groupName, isPrivateVaultSearch, promptFromPrivateVault);

            if (result == null)
            {
                throw new UserCancelConnectionException();
            }

            return result;
        }

        /// <summary>
        /// This is true only when a descriptor is registered for the settings' type and subtype and
        /// `SupportService` accepts it.
        /// </summary>
        public static bool IsSupported(CredentialsConnection connection)
        {
            var descriptor = Find(connection.CredentialType, connection.ConnectionSubType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        /// <summary>
        /// Same check as the overload above, but on an explicit type and subtype.
        /// </summary>
        public static bool IsSupported(CredentialResolverConnectionType type, string subType)
        {
            var descriptor = Find(type, subType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        /// <summary>
        /// Registers the built-in descriptors. This runs first, so it takes priority in `Find`.
        /// </summary>
        private static void LoadDefaultDescriptors()
        {
            descriptors.Add(new DefaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new WindowsVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new ConnectionStringCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PrivateKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new OTPCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordListResolverConnectionTypeDescriptor());
        }

        /// <summary>
        /// Registers the descriptors for external password managers and vault services after the
        /// built-in ones.
        /// </summary>
        private static void LoadRemoteDesktopManagerDescriptors()
        {
            descriptors.Add(new ApiKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AppleKeychainCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AzureKeyVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new CyberArkAimCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new CyberArkCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DashlaneCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DaldevelHubCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DPSCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new FirefoxCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new GoogleChromeCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KeePassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KasperskyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KeeperCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new LastPassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PassPortalCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordSafeCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordstateCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordVaultManagerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PleasantPasswordServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PMProCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new OnePasswordCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new SecretServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new StickyPasswordCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new TeamPassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new TrueKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new ZohoVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new BitwardenCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new RSASecurIDCredentialResolverConnectionTypeDescriptor());
        }
        /// <summary>
        /// The dialog runs through `ThreadManager.Invoke`, and the lambda stores the pick in a
        /// captured local. The local is read after `Invoke` returns and stays null when nothing is
        /// picked.
        /// </summary>
        private static Connection ShowCredentialList(
            Connection[] connections, string connectionName, string group, bool isPrivateVaultSearch, bool promptFromPrivateVault)
        {
            Connection connection = null;
            ThreadManager.Invoke(() => { connection = UIService.ShowSelectCredentialsFromList(connections, group, promptFromPrivateVault, isPrivateVaultSearch); });
            return connection;
        }
    }
}
