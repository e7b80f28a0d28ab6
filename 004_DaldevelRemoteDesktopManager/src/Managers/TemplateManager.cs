/*
 * Manages entry templates: local templates kept in the user options, shared templates cached by
 * the current data source engine, per-type default templates stored as .rdt files, and the user's
 * personal credential and private-key entries stored as files in the local application directory.
 * Lookups search both template lists, creation paths copy a template and then record and reset its
 * identity through SetTemplateSourceID or InitializeTemplateInstance, and editing paths open the
 * connection editor and write back only when it reports an edit. ApplySpecificSettingsToTemplate
 * merges one entry's host, credentials and metadata onto another under flag control. Every member
 * is static and reads shared application state through the other managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Core;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    public static class TemplateManager
    {
        /// <summary>
        /// Reads the data source setting on every access and maps Default to AddButton, so callers
        /// never receive Default.
        /// </summary>
        public static AddEntryMode AddEntryMode
        {
            get
            {
                var addEntryMode = EngineCurrencyManager.DataSourceEngine.DataSourceSettings.AddEntryMode;
                if (addEntryMode == AddEntryMode.Default)
                    addEntryMode = AddEntryMode.AddButton;

                return addEntryMode;
            }
        }

        /// <summary>
        /// False when no data source is open; otherwise whatever the data source reports.
        /// </summary>
        public static bool IsPermissionSupported => ConnectionManager.DataSource?.SupportTemplatePermissions ?? false;

        public static bool IsLocalTemplateSupported
        {
            get
            {
                // Checks run in order: no data source gives false, any non-enterprise edition
                // gives true, local-file and offline data sources give true in every edition, and
                // only then does the AllowLocalTemplates setting decide; a missing engine or
                // settings object yields false.
                var dataSource = ConnectionManager.DataSource;
                if (dataSource == null)
                    return false;

                if (!RegistrationManager.IsEnterpriseEdition)
                    return true;

                if (dataSource.DataSourceType == DataSourceType.RDMLocalFile || dataSource.DataSourceType == DataSourceType.RDMLocalFileOldFormat || dataSource.DataSourceType == DataSourceType.Offline)
                    return true;

                return dataSource.Engine?.DataSourceSettings?.AllowLocalTemplates == true;
            }
        }

        public static bool IsSharedTemplateSupported
        {
            get
            {
                if (ConnectionManager.DataSource == null)
                    return false;

                // Outside the enterprise edition shared templates count as supported only when at
                // least one is already loaded; after that the data source setting decides in every
                // edition.
                if (!RegistrationManager.IsEnterpriseEdition && (SharedTemplates == null || SharedTemplates.Count == 0))
                    return false;

                return EngineCurrencyManager.DataSourceEngine.DataSourceSettings.AllowSharedTemplates;
            }
        }

        /// <summary>
        /// Live list from the options; changes are persisted only when OptionManager.SaveOptions is
        /// called, as AddTemplate and RemoveLocalTemplate do.
        /// </summary>
        public static SortableBindingList<Connection> LocalTemplates => OptionManager.Options.Templates;

        /// <summary>
        /// Live list owned by the current data source engine; adding or removing here changes the
        /// in-memory cache only, while persistence goes through ConnectionManager.
        /// </summary>
        public static SortableBindingList<Connection> SharedTemplates => EngineCurrencyManager.DataSourceEngine.Templates;

        /// <summary>
        /// Built from the merged Templates list, so local and shared templates in the same folder
        /// yield that folder once.
        /// </summary>
        public static string[] TemplateFolders => Templates.Select(x => x.Template.Folder).Distinct().ToArray();

        public static SortableBindingList<Connection> Templates
        {
            get
            {
                // A new list is built on every get, holding the same Connection objects as the
                // shared and local lists, so adding to or removing from the result changes neither
                // source list. Shared templates go in first, then local ones, and the sort is
                // ordinal by TemplateName, so case matters: "Zeta" sorts before "alpha".
                SortableBindingList<Connection> connections = new SortableBindingList<Connection>();
                connections.AddRange(SharedTemplates);
                connections.AddRange(LocalTemplates);
                connections.Sort((aConnection1, aConnection2) => string.Compare(aConnection1.TemplateName.NullToEmpty(), aConnection2.TemplateName, StringComparison.Ordinal));
                return connections;
            }
        }

        /// <summary>
        /// Local templates replace any matching entry and are saved with the options. Shared
        /// templates drop any cached copy with the same ID, are optionally persisted through
        /// ConnectionManager, and then the result of Clone(true) is cached rather than the caller's
        /// instance.
        /// </summary>
        public static void AddTemplate(Connection connection, bool addConnection = true)
        {
            if (connection == null) return;

            if (connection.LocalTemplate)
            {
                // Removing first keeps a re-added template from appearing twice;
                // RemoveLocalTemplate already saves the options, and the save after Add stores the
                // final list.
                RemoveLocalTemplate(connection);
                LocalTemplates.Add(connection);
                OptionManager.SaveOptions();

            }
            else
            {
                var sharedConnection = FindSharedTemplate(connection.ID.ToString());
                if (sharedConnection != null)
                {
                    SharedTemplates.Remove(sharedConnection);
                }

                // Returns after the old cached copy has been removed, so a template with this
                // cache action is neither persisted here nor re-added to SharedTemplates.
                if (connection.IntelligentCacheAction == IntelligentCacheAction.AlwaysAskToCache)
                    return;

                if (addConnection)
                    ConnectionManager.AddConnection(ConnectionManager.DataSource, connection, true, false, false);

                SharedTemplates.Add(connection.Clone(true));
            }
        }

        /// <summary>
        /// Copies fields from source onto destination, with destination.Template's PortSource and
        /// UseCredentialsFromTemplate settings steering host, port and credential handling. Name,
        /// Parent, RepositoryID and, at the very end, ID always come from the source; each flag
        /// decides whether its group of fields is copied. Both arguments must be non-null or
        /// nothing happens.
        /// </summary>
        public static void ApplySpecificSettingsToTemplate(Connection destination, Connection source, bool applyHost = true, bool applyUsername = true, bool applyDomain = true, bool applyPassword = true, bool applyDescription = true, bool applyGroup = true, bool applyVPN = false, bool applyInformation = true, bool applyCustomImage = false, bool keepAlternateHost = true, bool keepTags = true)
        {
            if (destination == null || source == null)
                return;

            destination.Name = source.Name;
            destination.Parent = source.Parent;
            destination.RepositoryID = source.RepositoryID;
            
            // The port is read from the source when PortSource is AcceptConnection, from the
            // destination when it is ApplyTemplate, and from neither for any other value, in which
            // case port stays -1.
            Connection portSourceConnection = null;
            if (destination.Template.PortSource == TemplatePortSource.AcceptConnection)
                portSourceConnection = source;
            else if (destination.Template.PortSource == TemplatePortSource.ApplyTemplate)
                portSourceConnection = destination;
            
            int port = -1;

            if (portSourceConnection != null)
            {
                if (!string.IsNullOrEmpty(portSourceConnection.CustomPort))
                {
                    // A custom port is expanded for variables first; a value that does not parse
                    // leaves port at 0, because int.TryParse sets its out value on failure.
                    int.TryParse(VariableManager.ReplaceVariables(portSourceConnection.CustomPort, portSourceConnection), out port);
                }
                else
                {
                    // Without a custom port HostPort is the starting value, but a colon in
                    // HostFull overrides it with the text after the last colon. For "srv01:3390"
                    // this gives 3390; for "srv01:" the empty text fails to parse and port becomes
                    // 0.
                    port = portSourceConnection.HostPort;
                    if (portSourceConnection.HostFull.Contains(":"))
                    {
                        int.TryParse(portSourceConnection.HostFull.Substring(portSourceConnection.HostFull.LastIndexOf(':') + 1), out port);
                    }
                }
            }

            if (applyHost)
            {
                // External connections keep the port inside HostFull, so their full text is used;
                // other types use the bare Host.
                var hostFull = source.ConnectionType == ConnectionType.External ? source.HostFull : source.Host;
                var hostFullDestination = destination.ConnectionType == ConnectionType.External ? destination.HostFull : destination.Host;

                // When the destination host text contains a host variable it acts as a pattern and
                // the source host is substituted into it, e.g. a destination of HostVariable
                // followed by "-mgmt" with source host "srv01" yields "srv01-mgmt". Each
                // replacement below starts again from the destination's original text rather than
                // from the previous result.
                if (hostFullDestination != null)
                {
                    if (hostFullDestination.Contains(VariableManager.HostVariable))
                    {
                        hostFull = hostFullDestination.Replace(VariableManager.HostVariable, hostFull);
                    }
                    if (hostFullDestination.Contains(VariableManager.HostWithoutDomainVariable))
                    {
                        // GetHostWithoutDomain is applied to hostFull, which already holds the
                        // HostVariable result when both variables are present.
                        var hostNameWithoutDomain = VariableManager.GetHostWithoutDomain(hostFull);
                        hostFull = hostFullDestination.Replace(VariableManager.HostWithoutDomainVariable, hostNameWithoutDomain);
                    }
                    if (hostFullDestination.Contains(VariableManager.RemoteManagementServerHostVariable))
                    {
                        // A missing or non-absolute remote-management URL yields an empty host
                        // instead of an exception, because Uri.TryCreate is used.
                        var remoteManagementHost = Uri.TryCreate(source.MetaInformation.ServerRemoteManagementUrl, UriKind.Absolute, out var uri) ? uri.Host : string.Empty;
                        hostFull = hostFullDestination.Replace(VariableManager.RemoteManagementServerHostVariable, remoteManagementHost);
                    }
                }

                // Three ways to store the host: External entries take the whole text in HostFull,
                // ApplyConnection stores it in Host only, and every other PortSource rebuilds
                // HostFull around the computed port.
                if (destination.ConnectionType == ConnectionType.External)
                {
                    destination.HostFull = hostFull;
                }
                else if (destination.Template.PortSource == TemplatePortSource.ApplyConnection)
                {
                    destination.Host = hostFull;
                }
                else
                {
                    // A positive port replaces or appends the ":port" suffix on the destination's
                    // current HostFull; a zero or negative port falls back to the destination's
                    // bare Host.
                    if (port > 0)
                    {
                        destination.HostPort = port;
                        if (destination.HostFull.Contains(":"))
                        {
                            destination.HostFull = destination.HostFull.Substring(0, destination.HostFull.LastIndexOf(":", StringComparison.Ordinal)) + ":" + port;
                        }
                        else
                        {
                            destination.HostFull = destination.HostFull + ":" + port;
                        }
                    }
                    else
                    {
                        destination.HostFull = destination.Host;
                    }

                    // The final HostFull is the new host plus whatever follows the last colon of
                    // the HostFull built just above. Example: hostFull "srv01" with HostFull
                    // "old:3390" gives "srv01:3390"; with an empty hostFull the suffix is dropped
                    // and HostFull becomes empty.
                    destination.HostFull = hostFull + (destination.HostFull.Contains(":") && !string.IsNullOrEmpty(hostFull) ? destination.HostFull.Substring(destination.HostFull.LastIndexOf(':')) : string.Empty);
                }
            }
            else if (destination.ConnectionType != ConnectionType.External)
            {
                // With host copying off, non-External destinations still take the computed port,
                // which is -1 when no port source applies.
                destination.HostPort = port;
            }

            // Everything up to the brace after the private-key copy, including username, domain,
            // password and key, is skipped when the template supplies its own credentials;
            // description and the later steps run either way.
            if (!destination.Template.UseCredentialsFromTemplate)
            {
                // The credential link fields move as one set whenever any credential flag is on,
                // so a username-only copy also brings the source's credential reference and
                // private-vault search string.
                if ((applyUsername || applyDomain || applyPassword))
                {
                    destination.CredentialConnectionID = source.CredentialConnectionID;
                    destination.CredentialConnectionSavedPath = source.CredentialConnectionSavedPath;
                    destination.CredentialDynamicValue = source.CredentialDynamicValue;
                    destination.PersonalConnectionID = source.PersonalConnectionID;
                    destination.CredentialPrivateVaultSearchString = source.CredentialPrivateVaultSearchString;
                }

                if (applyUsername)
                {
                    destination.HostUserName = source.HostUserName;
                }

            if (applyDomain)
            {
                destination.HostDomain = source.HostDomain;
            }

            if (applyPassword)
            {
                destination.HostPassword = source.HostPassword;
            }

            // Copy private key 
            if (applyPassword)
            {
                // Private keys live in type-specific settings objects; the source type picks where
                // to read one, and a type outside these cases yields no key, so nothing is written
                // to the destination.
                DataPrivateKey privatekey = null;
                switch (source.ConnectionType)
                {
                    case ConnectionType.Telnet:
                    case ConnectionType.Terminal:
                    case ConnectionType.SSHShell:
                        privatekey = source.Terminal.ToPrivateKey();
                        break;
                    case ConnectionType.FTP:
                    case ConnectionType.FTPS:
                        privatekey = source.Ftp.ToPrivateKey();
                        break;
                    case ConnectionType.PuTTY:
                        privatekey = source.Putty.ToPrivateKey();
                        break;
                    case ConnectionType.SFTP:
                        privatekey = source.Scp.ToPrivateKey();
                        break;
                    case ConnectionType.DAV:
                        privatekey = source.WebDav.ToPrivateKey();
                        break;
                }

                // The key is written according to the destination's own type, so for example an
                // SFTP source and a PuTTY destination move the key from the Scp settings into the
                // Putty settings.
                if (privatekey != null)
                {
                    switch (destination.ConnectionType)
                    {
                        case ConnectionType.Telnet:
                        case ConnectionType.Terminal:
                        case ConnectionType.SSHShell:
                            destination.Terminal.SetPrivateKey(privatekey);
                            break;
                        case ConnectionType.FTP:
                        case ConnectionType.FTPS:
                            destination.Ftp.SetPrivateKey(privatekey);
                            break;
                        case ConnectionType.PuTTY:
                            destination.Putty.SetPrivateKey(privatekey);
                            break;
                        case ConnectionType.SFTP:
                            destination.Scp.SetPrivateKey(privatekey);
                            break;
                        case ConnectionType.DAV:
                            destination.WebDav.SetPrivateKey(privatekey);
                            break;
                    }
                }
            }

        }

            if (applyDescription)
            {
                destination.Description = source.Description;
                destination.DescriptionRtf = source.DescriptionRtf;
                destination.DescriptionUrl = source.DescriptionUrl;
            }

            if (applyGroup)
            {
                destination.Group = source.Group;
            }

            if (applyVPN)
            {
                destination.VPN = source.VPN.Clone();
            }

            // When set, the source's alternate-host mode and hosts replace the destination's; when
            // clear, the destination keeps its own.
            if (keepAlternateHost)
            {
                destination.AlternateHostMode = source.AlternateHostMode;
                destination.AlternateHosts = source.AlternateHosts;
            }

            // Both keyword values are captured before MetaInformation may be replaced below, so
            // the keepTags choice can still restore the destination's original keywords
            // afterwards.
            var originalKeywords = destination.MetaInformation.Keywords;
            var keywordSource = source.MetaInformation.Keywords;

            // applyInformation replaces the whole metadata object with a clone of the source's;
            // otherwise the destination keeps its metadata and takes only the password history and
            // its safe copy from the source.
            if (applyInformation)
            {
                destination.MetaInformation = source.MetaInformation.Clone();
            }
            else
            {
                var sourceHistoryList = source.MetaInformation.ClonePasswordHistoryList();
                // A null history list leaves the destination's PasswordHistory as it was, while
                // SafePasswordHistory is copied regardless.
                if (sourceHistoryList != null)
                {
                    destination.MetaInformation.PasswordHistory = sourceHistoryList.ToArray();
                }

                destination.MetaInformation.SafePasswordHistory = source.MetaInformation.SafePasswordHistory;
            }

            // keepTags true gives the source's keywords and false the destination's original ones,
            // in both branches of applyInformation.
            if (keepTags)
            {
                destination.MetaInformation.Keywords = keywordSource;
            }
            else
            {
                destination.MetaInformation.Keywords = originalKeywords;
            }

            if (applyCustomImage)
            {
                destination.Image = source.Image;
                destination.ImageName = source.ImageName;
                destination.ImageMD5 = source.ImageMD5;
            }

            // ID is assigned last, so the destination ends up carrying the source's identity.
            destination.ID = source.ID;
        }

        /// <summary>
        /// Loads or builds the default template for a type ID. With reset the template name is
        /// cleared and the ID reset, so the result is treated as a fresh entry rather than the
        /// stored template; every typed overload below passes reset true.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, string templateSubModeID = null, bool allowNull = false, string currentGroup = null, bool reset = false)
        {
            var connection = DoCreateDefaultTypeTemplate(defaultTemplateTypeId, templateSubModeID, allowNull, currentGroup);

            if (reset && connection != null)
            {
                connection.TemplateName = string.Empty;
                Connection.ResetID(connection);
            }

            return connection;
        }

        /// <summary>
        /// Each typed overload converts its enum and subtype to a type ID with the matching type
        /// manager, passes no sub-template ID, and always resets.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(ConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => CreateDefaultTypeTemplate(ConnectionTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);

        public static Connection CreateDefaultTypeTemplate(GroupConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => CreateDefaultTypeTemplate(GroupConnectionTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);

        public static Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => CreateDefaultTypeTemplate(DataEntryConnectionTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);

        public static Connection CreateDefaultTypeTemplate(CredentialResolverConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => CreateDefaultTypeTemplate(CredentialTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);

        public static Connection CreateDefaultTypeTemplate(ContactConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => CreateDefaultTypeTemplate(ContactTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);

        public static Connection CreateDefaultTypeTemplate(DocumentConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => CreateDefaultTypeTemplate(DocumentTypeManager.GetTypeID(connectionType, connectionSubType), null, allowNull, currentGroup, true);

        /// <summary>
        /// Local templates are searched before shared ones. With no match, allowEmpty true returns
        /// null and false returns a new RemoteDesktop entry. Only the copy goes through
        /// InitializeTemplateInstance; the template in the list is passed only to Copy.
        /// </summary>
        public static Connection CreateFromTemplate(string id, bool allowEmpty = true)
        {
            Connection template = FindTemplate(id);

            if (template == null)
            {
                return allowEmpty ? null : ConnectionManager.CreateConnectionInstance(ConnectionType.RemoteDesktop);
            }

            Connection instance = template.Copy();

            TemplateManager.InitializeTemplateInstance(instance);

            return instance;
        }



        /// <summary>
        /// Loads the user's personal default credentials from the credential file. Each failure
        /// path (policy disabled, no file, failed decryption, nothing to deserialize, free edition
        /// with an excluded type) returns null when allowNull is set, otherwise a placeholder
        /// Credential entry with the "my default" name and template security. A loaded entry gets
        /// the same name and role override.
        /// </summary>
        public static Connection CreateMyPersonalCredentials(bool allowNull = false)
        {
            if (PolicyManager.Policy.DisableMyPersonalCredentials)
            {
                if (allowNull)
                {
                    return null;
                }

                var credentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                credentials.Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;
                credentials.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return credentials;
            }

            var fileName = GetMyPersonalCredentialsFileName();
            // With allowNull the editor is opened when no file exists, giving the user a chance to
            // create one before the check below. EditMyPersonalCredentials calls back here with
            // allowNull false, so this branch is not re-entered from there.
            if (!File.Exists(fileName) && allowNull) EditMyPersonalCredentials();

            if (!File.Exists(fileName))
            {
                if (allowNull)
                {
                    return null;
                }
                var credentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                credentials.Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;
                credentials.Name = BusinessResources.CredentialSourceMode_MyDefault;
                // The Unknown credential type on this placeholder is what makes
                // EditMyPersonalCredentials ask for a type before opening the editor.
                credentials.Credentials.CredentialType = CredentialResolverConnectionType.Unknown;
                return credentials;
            }

            var rawContent = File.ReadAllText(fileName);

            try
            {
                // An empty decryption result keeps the text as read from the file; only a thrown
                // DaldevelCryptoException ends loading.
                var decryptedContent = Daldevel.Cryptography.Managed.DecryptWithKeyAsUtf8String(rawContent, UnsafeAdvancedEncryptionManager.Masterkey);
                if (!string.IsNullOrEmpty(decryptedContent))
                {
                    rawContent = decryptedContent;
                }
            }
            catch (DaldevelCryptoException ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);

                if (allowNull)
                {
                    return null;
                }
                var credentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                credentials.Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;
                credentials.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return credentials;
            }

            // The file holds a Connection array and only its first element is used; any further
            // elements are ignored.
            var connection = SerializationManager.LoadObjectFromString(rawContent, typeof(Connection[])) as Connection[];
            if (connection == null || connection.Length == 0 || (RegistrationManager.IsFreeEdition && ConnectionTypeManager.GetDescriptor(connection[0]).IsExcludedFromFree))
            {
                if (allowNull)
                {
                    return null;
                }

                var credentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                credentials.Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;
                credentials.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return credentials;
            }

            connection[0].Name = BusinessResources.CredentialSourceMode_MyDefault;
            connection[0].Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;

            return connection[0];
        }

        /// <summary>
        /// Follows the same file pattern as CreateMyPersonalCredentials for the personal private
        /// key, with two differences: the policy check returns null even when allowNull is false,
        /// and content that deserializes to nothing returns null rather than a placeholder.
        /// </summary>
        public static Connection CreateMyPersonalPrivateKey(bool allowNull = false)
        {
            if (PolicyManager.Policy.DisableMyPersonalCredentials)
            {
                return null;
            }

            var fileName = GetMyPersonalPrivateKeyFileName();
            if (!File.Exists(fileName))
            {
                if (allowNull)
                {
                    return null;
                }
                var credentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                credentials.Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                credentials.Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;
                return credentials;
            }

            var rawContent = File.ReadAllText(fileName);
            try
            {
                var decryptedContent = Daldevel.Cryptography.Managed.DecryptWithKeyAsUtf8String(rawContent, UnsafeAdvancedEncryptionManager.Masterkey);
                if (!string.IsNullOrEmpty(decryptedContent))
                {
                    rawContent = decryptedContent;
                }
            }
            catch (DaldevelCryptoException ex)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(ex);

                if (allowNull)
                {
                    return null;
                }
                var credentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                credentials.Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
                credentials.Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;
                return credentials;
            }

            var connection = SerializationManager.LoadObjectFromString(rawContent, typeof(Connection[])) as Connection[];

            if (connection == null)
            {
                return null;
            }

            if (connection.Length == 0)
            {
                return null;
            }

            connection[0].Name = BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
            connection[0].Security.RoleOverride = SecurityRoleOverride.UseTemplateSecurity;

            return connection[0];
        }

        /// <summary>
        /// Opens the template editor on a clone of the stored or built default template and writes
        /// the file only when the editor reports an edit. Returns true only in that case; a null
        /// template, a dialog that returns no ConnectionEditorResult, or an unedited result all
        /// give false.
        /// </summary>
        public static bool EditDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId)
        {
            Connection connection = TemplateManager.CreateDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId, false, string.Empty);
            // allowNull is false, yet null still comes back when a template file exists but
            // deserializes to nothing.
            if (connection == null)
                return false;
            connection = connection.Clone();

            ConnectionEditorParameters parameters = new ConnectionEditorParameters();
            parameters.Connection = connection;
            parameters.IsNew = false;
            parameters.ShowSidebar = true;
            parameters.ConnectionEditMode = ConnectionEditMode.UseTemplateEditor;

            if (!(UIService.ShowConnectionEditor(parameters) is ConnectionEditorResult result))
                return false;

            if (result.Edited)
            {
                SaveDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId, connection);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the personal credential editor. A blank entry of Unknown type, as produced when no
        /// file exists, first asks for a credential type, and canceling that choice ends with false
        /// before the editor opens.
        /// </summary>
        public static bool EditMyPersonalCredentials()
        {
            // Called with allowNull false, and every path in CreateMyPersonalCredentials then
            // returns an entry, so credential is not null here.
            var credential = CreateMyPersonalCredentials();
            if (credential.Credentials.CredentialType == CredentialResolverConnectionType.Unknown && string.IsNullOrEmpty(credential.Credentials.UserName))
            {
                var result = UIService.SelectCredentialType();
                if (result.Canceled)
                    return false;

                credential.Credentials.CredentialType = result.CredentialType;
                credential.Credentials.ConnectionSubType = result.ConnectionSubType;
            }

            // The general tab is hidden and the type may be changed, unlike the private-key editor
            // below.
            ConnectionEditorParameters parameters = new ConnectionEditorParameters { Connection = credential, IsNew = false, ShowSidebar = true, ConnectionEditMode = ConnectionEditMode.UseTemplateEditor, ShowGeneralTab = false, CanChangeType = true, IsMyDefaultCredentialsMode = true };

            if (!(UIService.ShowConnectionEditor(parameters) is ConnectionEditorResult editorResult))
                return false;

            if (editorResult.Edited)
            {
                SaveMyPersonalCredentialTypeTemplate(credential);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forces the credential type to PrivateKey before editing and does not allow the type to
        /// be changed. Null from CreateMyPersonalPrivateKey, when the policy disables personal
        /// credentials or the file deserializes to nothing, ends with false.
        /// </summary>
        public static bool EditMyPersonalPrivateKey()
        {
            Connection credentials = CreateMyPersonalPrivateKey();
            if (credentials == null)
                return false;
            credentials.Credentials.CredentialType = CredentialResolverConnectionType.PrivateKey;

            ConnectionEditorParameters parameters = new ConnectionEditorParameters();
            parameters.Connection = credentials;
            parameters.IsNew = false;
            parameters.ShowSidebar = true;
            parameters.ConnectionEditMode = ConnectionEditMode.UseTemplateEditor;
            parameters.ShowGeneralTab = false;
            parameters.CanChangeType = false;
            parameters.IsMyDefaultPrivateKeyMode = true;

            if (!(UIService.ShowConnectionEditor(parameters) is ConnectionEditorResult result))
                return false;

            if (result.Edited)
            {
                SaveMyPersonalPrivateKeyTypeTemplate(credentials);
                return true;
            }

            return false;
        }

        public static Connection FindLocalTemplate(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            // IDs are compared as upper-cased strings, so GUID text in any letter case matches;
            // text that is not a template's ID simply finds nothing.
            return LocalTemplates.FirstOrDefault(t => t.ID.ToString().ToUpper() == id.ToUpper());
        }

        public static Connection FindLocalTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return LocalTemplates.FirstOrDefault(t => string.Equals(t.TemplateName, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public static Connection FindSharedTemplate(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            // Text that does not parse as a GUID returns null instead of throwing.
            if (!Guid.TryParse(id, out var guid))
                return null;

            return FindSharedTemplate(guid);
        }

        public static Connection FindSharedTemplate(Guid id)
        {
            // Guid.Empty is treated as no template and is never matched.
            if (id == Guid.Empty)
                return null;

            return SharedTemplates.FirstOrDefault(t => t.ID == id);
        }

        public static Connection FindSharedTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return SharedTemplates.FirstOrDefault(t => string.Equals(t.TemplateName, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public static Connection FindTemplate(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            // Local templates take precedence over shared ones with the same ID.
            return FindLocalTemplate(id) ?? FindSharedTemplate(id);
        }

        public static Connection FindTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // GUID-shaped names are treated as IDs. Plain names are matched case-insensitively in
            // shared templates first, then local ones, the reverse of the order FindTemplate uses
            // for IDs.
            if (name.IsGuid())
                return FindTemplate(name);

            return FindSharedTemplateByName(name) ?? FindLocalTemplateByName(name);
        }

        public static Connection[] GetAddTemplates(Connection mask)
        {
            // Only shared templates are offered for adding: those the user holds the Add right on,
            // flagged UseInAdd, and whose type matches the mask.
            return GetTemplatesWithPermission(SecurityRoleRight.Add, true).Where(t => t.Template.UseInAdd && t.IsTypeMatch(mask)).ToArray();
        }

        /// <summary>
        /// Falls back from TemplateName to Name to the generic default-template label; a null
        /// connection gives an empty string.
        /// </summary>
        public static string GetTemplateName(Connection connection)
        {
            if (connection == null)
                return string.Empty;

            string name = connection.TemplateName;
            if (!string.IsNullOrEmpty(name))
                return name;

            if (!string.IsNullOrEmpty(connection.Name))
                return connection.Name;

            return UIResources.lblDefaultTemplate;
        }

        public static SortableBindingList<Connection> GetTemplatesWithPermission(SecurityRoleRight right, bool sharedOnly = false)
        {
            SortableBindingList<Connection> baseList = sharedOnly ? SharedTemplates : Templates;

            // Private-connection mode and administrators get the base list itself, which for
            // sharedOnly is the live SharedTemplates list, so changes to it reach the cache.
            if (PrivateConnectionManager.IsCurrent || SecurityManager.IsAdministrator)
                return baseList;

            SortableBindingList<Connection> connections = new SortableBindingList<Connection>();
            foreach (Connection connection in baseList)
            {
                PermissionSecurityRoleInfo info = connection.Template.GetPermissions(right);
                // Other users get a new filtered list: specific security requires the user to hold
                // one of the template's roles for this right, UseTemplateSecurity and
                // TemplateMaker always pass, and any other override value excludes the template.
                switch (info.Override)
                {
                    case SecurityRoleOverride.UseSpecificSecurity:
                        if (SecurityRoleManager.UserHasRole(info.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName))
                            connections.Add(connection);
                        break;
                    case SecurityRoleOverride.UseTemplateSecurity:
                    case SecurityRoleOverride.TemplateMaker:
                        connections.Add(connection);
                        break;
                }
            }

            return connections;
        }

        /// <summary>
        /// Uses the same file naming as loading and saving, so it tells whether
        /// DoCreateDefaultTypeTemplate will read a stored file.
        /// </summary>
        public static bool HasDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId) => File.Exists(TemplateManager.GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId));

        /// <summary>
        /// Turns a copied template into a standalone entry. SetTemplateSourceID runs first so the
        /// template's ID is recorded before any reset. A named template security group is resolved
        /// to its current ID and the name cleared so it is not resolved again; the template flags
        /// are cleared and the entry is tied to the current repository.
        /// </summary>
        public static void InitializeTemplateInstance(Connection connection, bool resetId = true)
        {
            if(connection == null)
                return;

            TemplateManager.SetTemplateSourceID(connection, resetId);

            if (!string.IsNullOrEmpty(connection.TemplateSecurityGroup))
            {
                connection.SecurityGroup = SecurityManager.GetSecurityGroupIDByName(connection.TemplateSecurityGroup);
                connection.TemplateSecurityGroup = string.Empty;
            }

            connection.SharedTemplate = false;
            connection.LocalTemplate = false;
            connection.RepositoryID = RepositoryManager.RepositoryID;

            // With resetId the entry gets a fresh GUID here, after SetTemplateSourceID has already
            // reset it through Connection.ResetID.
            if (resetId)
            {
                connection.ID = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Re-encrypts the two personal files when the master key changes. Each existing file is
        /// decrypted with the old key, keeping its content as read if decryption fails or returns
        /// nothing, then encrypted with the new key. A null old key treats the content as plain
        /// text and a null new key writes it without encrypting. Crypto exceptions are logged at
        /// debug level and the content from the previous step is kept.
        /// </summary>
        public static void RekeyMyPersonnalFiles(byte[] oldMasterKey, byte[] newMasterKey)
        {
            string encryptedContentCredentials = null;
            string encryptedContentPrivateKey = null;

            string rawContentCredentials = null;
            string rawContentPrivateKey = null;

            if (File.Exists(GetMyPersonalCredentialsFileName()))
            {
                encryptedContentCredentials = File.ReadAllText(GetMyPersonalCredentialsFileName());
            }

            if (File.Exists(GetMyPersonalPrivateKeyFileName()))
            {
                encryptedContentPrivateKey = File.ReadAllText(GetMyPersonalPrivateKeyFileName());
            }

            if (oldMasterKey != null)
            {
                if (!string.IsNullOrEmpty(encryptedContentCredentials))
                {
                    rawContentCredentials = encryptedContentCredentials;
                    try
                    {
                        var decryptedContentCredentials = Daldevel.Cryptography.Managed.DecryptWithKeyAsUtf8String(encryptedContentCredentials, oldMasterKey);
                        if (!string.IsNullOrEmpty(decryptedContentCredentials))
                            rawContentCredentials = decryptedContentCredentials;
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                if (!string.IsNullOrEmpty(encryptedContentPrivateKey))
                {
                    rawContentPrivateKey = encryptedContentPrivateKey;
                    try
                    {
                        var decryptedContentPrivateKey = Daldevel.Cryptography.Managed.DecryptWithKeyAsUtf8String(encryptedContentPrivateKey, oldMasterKey);
                        if (!string.IsNullOrEmpty(decryptedContentPrivateKey))
                            rawContentPrivateKey = decryptedContentPrivateKey;
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
            }
            else
            {
                rawContentCredentials = encryptedContentCredentials;
                rawContentPrivateKey = encryptedContentPrivateKey;
            }

            if (newMasterKey != null)
            {
                if (!string.IsNullOrEmpty(rawContentCredentials))
                {
                    try
                    {
                        rawContentCredentials = Daldevel.Cryptography.Managed.EncryptWithKeyAsBase64String(rawContentCredentials, newMasterKey);
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                if (!string.IsNullOrEmpty(rawContentPrivateKey))
                {
                    try
                    {
                        rawContentPrivateKey = Daldevel.Cryptography.Managed.EncryptWithKeyAsBase64String(rawContentPrivateKey, newMasterKey);
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
            }

            // Only files that existed are rewritten; an existing empty file is written back empty,
            // because the steps above skip empty content.
            if (encryptedContentCredentials != null)
                File.WriteAllText(GetMyPersonalCredentialsFileName(), rawContentCredentials);

            if (encryptedContentPrivateKey != null)
                File.WriteAllText(GetMyPersonalPrivateKeyFileName(), rawContentPrivateKey);
        }

        public static void RemoveLocalTemplate(Connection connection)
        {
            if (connection == null)
                return;

            // Removal relies on the list's Remove matching; the options are saved even if nothing
            // was removed.
            LocalTemplates.Remove(connection);
            OptionManager.SaveOptions();
        }

        public static void RemoveSharedTemplate(Connection connection)
        {
            if (connection == null)
                return;

            // The cached copy is found by ID, since AddTemplate caches a clone rather than the
            // caller's instance. The entry is then removed from the offline store and deleted from
            // the data source.
            SharedTemplates.Remove(SharedTemplates.FirstOrDefault(x => x.ID == connection.ID));

            OfflineManager.RemoveConnection(ConnectionManager.DataSource, connection);
            ConnectionManager.DeleteConnection(ConnectionManager.DataSource, connection, ConnectionDataSourceDestination.DataSource);
        }

        public static void ResetDefaultTypeTemplate(string defaultTemplateTypeId)
        {
            // Only the base file for the type is deleted; sub-template files stay in place.
            var fileName = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, null);
            if (!File.Exists(fileName))
            {
                return;
            }

            File.Delete(fileName);
        }

        /// <summary>
        /// Loads the personal credentials with allowNull false, so a placeholder entry is resolved
        /// when nothing is stored. The entry is passed as both arguments to Execute.
        /// </summary>
        public static CredentialMyPersonalCredentialResolver ResolveMyDefaultCredentials()
        {
            var credential = TemplateManager.CreateMyPersonalCredentials();

            CredentialResolver resolver = new CredentialMyPersonalCredentialResolver(credential.Credentials);
            resolver.Execute(credential, credential);
            return (CredentialMyPersonalCredentialResolver)resolver;
        }

        /// <summary>
        /// Writes the entry as a one-element array, which CreateMyPersonalCredentials reads back as
        /// element zero. When the application password encryption option is on and a master key
        /// exists, the export password is that key encoded as Base64; otherwise none is given.
        /// </summary>
        public static void SaveMyPersonalCredentialTypeTemplate(Connection connection)
        {
            var connections = new[] { connection };
            SecureString customPassword = null;
            if (UnsafeAdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                customPassword = Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            ImportExportManager.ExportToRDMFile(GetMyPersonalCredentialsFileName(), connections, true, true, false, customPassword);
        }

        public static Connection SelectAddEntryTemplate(bool isOpenWithParameter = false) => SelectTemplate(false, null, IsLocalTemplateSupported, isOpenWithParameter);

        /// <summary>
        /// A null or empty ID list opens the full picker. Otherwise the IDs are resolved through
        /// FindTemplate, unknown ones are skipped, the rest are sorted by name and only they are
        /// offered; this path goes through the overload that passes allowLocalTemplates true.
        /// </summary>
        public static Connection SelectHostConnectorTemplate(Guid[] templatesID, bool allowLocalTemplates)
        {
            if (templatesID == null || templatesID.Length == 0)
                return SelectTemplate(false, null, allowLocalTemplates, false);

            var list = new SortableBindingList<Connection>();

            foreach (Guid templateID in templatesID)
            {
                var template = FindTemplate(templateID.ToString());
                if (template != null)
                    list.Add(template);
            }

            list.Sort((aConnection1, aConnection2) => string.Compare(aConnection1.TemplateName.NullToEmpty(), aConnection2.TemplateName, StringComparison.Ordinal));
            return TemplateManager.SelectTemplate(false, list.ToArray(), false);
        }

        public static Connection SelectTemplate(bool keepId, Connection[] templates, bool isOpenWithParameters = false) => SelectTemplate(keepId, templates, true, isOpenWithParameters);

        public static Connection SelectTemplate(bool keepId, Connection[] templates, bool allowLocalTemplates, bool isOpenWithParameters = false)
        {
            // OK copies the chosen template and records its source ID, resetting the copy's ID
            // unless keepId is set, and stores the dialog's credential choice on the copy. Cancel
            // gives null, and any other dialog result falls through to a new RemoteDesktop entry.
            var selectTemplateResult = UIService.ShowSelectTemplate(templates, true, false, isOpenWithParameters, allowLocalTemplates);
            switch (selectTemplateResult.Result)
            {
                case DialogResult.OK:
                    // A template that cannot be found by the returned ID yields null instead of an
                    // exception.
                    var connection = FindTemplate(selectTemplateResult.TemplateId)?.Copy();
                    if (connection == null)
                        return null;
                    SetTemplateSourceID(connection, !keepId);
                    connection.Template.UseCredentialsFromTemplate = selectTemplateResult.UseCredentialsFromTemplate;
                    return connection;
                case DialogResult.Cancel:
                    return null;
            }

            return ConnectionManager.CreateConnectionInstance(ConnectionType.RemoteDesktop);
        }

        public static System.Guid[] SelectHostEntryTemplates(System.Guid[] selectedTemplates)
        {
            return null;
        }

        public static Connection SelectTemplateSessionTool()
        {
            return null;
        }

        public static Guid[] SelectTemplatesID()
        {
            // Opens the picker in multi-select mode; any result other than OK returns null.
            var selectTemplateResult = UIService.ShowSelectTemplate(null, false, true, false);
            return selectTemplateResult.Result == DialogResult.OK ? selectTemplateResult.TemplateIds : null;
        }

        /// <summary>
        /// Records each ID as the source before optionally resetting it, for the connection and its
        /// direct children only. The connection must be non-null.
        /// </summary>
        public static void SetTemplateSourceID(Connection connection, bool resetID)
        {
            connection.TemplateSourceID = connection.ID.ToString();
            if (resetID)
                Connection.ResetID(connection);

            foreach (Connection children in connection.Children)
            {
                children.TemplateSourceID = children.ID.ToString();
                if (resetID)
                    Connection.ResetID(children);
            }
        }

        /// <summary>
        /// Shows one error for the first failed rule and returns false; empty text fails before any
        /// length check. Result values not listed here return true, and ExactLength reports
        /// MinimumLength as the required count.
        /// </summary>
        public static bool VerifyMandatoryProperty(MandatoryPropertyEntity mandatoryProperty, string text)
        {

            if (string.IsNullOrEmpty(text))
            {
                UIService.ShowErrorMessage(string.Format(Properties.MsgResources.TheXIsMandatory, LocalizationManager.GetEnumText(mandatoryProperty.Property).ToLower()));
                return false;
            }
            switch (mandatoryProperty.VerifyLength(text.Length))
            {
                case MandatoryPropertyLengthResult.MinimumLength:
                    UIService.ShowErrorMessage(string.Format(Properties.MsgResources.TheXMustHaveAtLeastYCharacters, LocalizationManager.GetEnumText(mandatoryProperty.Property).ToLower(),
                        mandatoryProperty.MinimumLength));
                    return false;
                case MandatoryPropertyLengthResult.MaximumLength:
                    UIService.ShowErrorMessage(string.Format(Properties.MsgResources.TheXMustHaveNoMoreThanYCharacters, LocalizationManager.GetEnumText(mandatoryProperty.Property).ToLower(),
                        mandatoryProperty.MaximumLength));
                    return false;
                case MandatoryPropertyLengthResult.BetweenMinimumAndMaximumLength:
                    UIService.ShowErrorMessage(string.Format(Properties.MsgResources.TheXMustHaveBetweenYAndZCharacters, LocalizationManager.GetEnumText(mandatoryProperty.Property).ToLower(),
                        mandatoryProperty.MinimumLength, mandatoryProperty.MaximumLength));
                    return false;
                case MandatoryPropertyLengthResult.ExactLength:
                    UIService.ShowErrorMessage(string.Format(Properties.MsgResources.TheXMustHaveYCharacters, LocalizationManager.GetEnumText(mandatoryProperty.Property).ToLower(),
                        mandatoryProperty.MinimumLength));
                    return false;
            }

            return true;

        }

        /// <summary>
        /// Fills in the group only when the template has none, so a template's own group always
        /// wins and an empty currentGroup changes nothing.
        /// </summary>
        private static Connection ApplyCurrentGroup(Connection template, string currentGroup)
        {
            if (template == null || string.IsNullOrEmpty(currentGroup))
                return template;

            if (string.IsNullOrEmpty(template.Group))
                template.Group = currentGroup;

            return template;
        }

        /// <summary>
        /// A saved default template file wins over any built-in type. If the file exists but holds
        /// no entries, null is returned even when allowNull is false. Without a file, allowNull
        /// returns null; otherwise the type ID is matched against the families in a fixed order
        /// (connection, credential, data entry, contact, document, group, sync, session tool) and
        /// the first match builds a fresh entry of that family, with RemoteDesktop as the fallback.
        /// </summary>
        private static Connection DoCreateDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, bool allowNull, string currentGroup)
        {
            var fileName = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId);
            if (File.Exists(fileName))
            {
                var connections = SerializationManager.LoadObjectFromFile(fileName, typeof(Connection[])) as Connection[];
                if (connections == null)
                    return null;

                if (connections.Length == 0)
                    return null;

                return ApplyCurrentGroup(connections[0], currentGroup);
            }

            if (allowNull)
                return null;

            // Only the connection family is matched with sub-template IDs appended; the other
            // families compare the type ID exactly.
            var connectionTypeDescriptor = FindConnectionTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (connectionTypeDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(connectionTypeDescriptor.ConnectionType, false);
                connection.ConnectionSubType = connectionTypeDescriptor.SubType;
                connectionTypeDescriptor.ApplySubTemplate(connection, subTemplateId);
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var credentialDescriptor = FindCredentialResolverConnectionTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (credentialDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                connection.Credentials.CredentialType = credentialDescriptor.ConnectionType;
                connection.Credentials.ConnectionSubType = credentialDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var dataEntryDescriptor = FindDataEntryTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (dataEntryDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.DataEntry, false);
                // Data entries carry their type as an item in a list of connection types rather
                // than in a single field.
                connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(dataEntryDescriptor.ConnectionType, dataEntryDescriptor.SubType));
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var contactDescriptor = FindContactTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (contactDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Contact, false);
                connection.MetaInformation.ContactType = contactDescriptor.ConnectionType;
                connection.MetaInformation.ConnectionSubType = contactDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var documentDescriptor = FindDocumentTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (documentDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Document, false);
                connection.Document.DocumentType = documentDescriptor.ConnectionType;
                connection.Document.ConnectionSubType = documentDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var groupDescriptor = FindGroupTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (groupDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Group, false);
                connection.GroupDetails.GroupType = groupDescriptor.ConnectionType;
                connection.GroupDetails.ConnectionSubType = groupDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var syncDescriptor = FindSyncTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (syncDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Sync, false);
                connection.Sync.SyncType = syncDescriptor.ConnectionType;
                connection.Sync.ConnectionSubType = syncDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            var sessionToolDescriptor = FindSessionToolTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            if (sessionToolDescriptor != null)
            {
                var connection = ConnectionManager.CreateConnectionInstance(ConnectionType.SessionTool, false);
                connection.Tools.ConnectionType = sessionToolDescriptor.ConnectionType;
                connection.Tools.ConnectionSubType = sessionToolDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            return ApplyCurrentGroup(ConnectionManager.CreateConnectionInstance(ConnectionType.RemoteDesktop, false), currentGroup);
        }

        /// <summary>
        /// A descriptor matches its own TypeID or its TypeID with a sub-template ID appended
        /// directly, so "Abc" with sub-template "X" matches "AbcX".
        /// </summary>
        private static ConnectionTypeDescriptor FindConnectionTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            foreach (ConnectionTypeDescriptor descriptor in ConnectionTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                    return descriptor;

                foreach (ConnectionSubTemplateDescriptor subTemplateDescriptor in descriptor.SubTemplateDescriptors)
                {
                    var subTemplateID = subTemplateDescriptor.SubTemplateID;
                    var typeID = descriptor.TypeID + subTemplateID;
                    if (defaultTemplateTypeId == typeID)
                        return descriptor;
                }
            }

            return null;
        }

        private static ContactTypeDescriptor FindContactTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return ContactTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static CredentialResolverConnectionTypeDescriptor FindCredentialResolverConnectionTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return CredentialTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static DataEntryConnectionTypeDescriptor FindDataEntryTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return DataEntryConnectionTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static DocumentTypeDescriptor FindDocumentTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return DocumentTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static GroupConnectionTypeDescriptor FindGroupTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return GroupConnectionTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static SessionToolConnectionTypeDescriptor FindSessionToolTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return SessionToolTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        private static SyncTypeDescriptor FindSyncTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            return SyncTypeManager.Descriptors.FirstOrDefault(d => d.TypeID == defaultTemplateTypeId);
        }

        /// <summary>
        /// A type ID already ending with the sub-template ID is used as is; otherwise the two are
        /// joined by an underscore. For "Abc" and "X" this gives "Abc_X.rdt", for "AbcX" and "X" it
        /// gives "AbcX.rdt", and with no sub-template it is "Abc.rdt".
        /// </summary>
        private static string GetDefaultTypeTemplateFileName(string defaultTemplateTypeId, string subTemplateId)
        {
            if (!string.IsNullOrEmpty(subTemplateId))
            {
                if (defaultTemplateTypeId.EndsWith(subTemplateId))
                    return Path.Combine(FileManager.DefaultTypeTemplateDirectory, defaultTemplateTypeId + ".rdt");

                subTemplateId = "_" + subTemplateId;
            }

            return Path.Combine(FileManager.DefaultTypeTemplateDirectory, defaultTemplateTypeId + subTemplateId + ".rdt");
        }

        /// <summary>
        /// Both personal files live in the local application directory under fixed names, and
        /// RekeyMyPersonnalFiles rewrites them in place.
        /// </summary>
        private static string GetMyPersonalCredentialsFileName() => Path.Combine(FileManager.LocalApplicationDirectory, "Credentials.rdt");

        private static string GetMyPersonalPrivateKeyFileName() => Path.Combine(FileManager.LocalApplicationDirectory, "PrivateKey.rdt");

        private static void SaveDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, Connection connection)
        {
            var connections = new[] { connection };
            // Default templates are saved under the file they are read from and without a custom
            // password.
            ImportExportManager.ExportToRDMFile(GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId), connections, true, true, false, null);
        }

        /// <summary>
        /// Same format and password rule as SaveMyPersonalCredentialTypeTemplate, written to the
        /// private-key file that CreateMyPersonalPrivateKey reads.
        /// </summary>
        private static void SaveMyPersonalPrivateKeyTypeTemplate(Connection connection)
        {
            var connections = new[] { connection };
            SecureString customPassword = null;
            if (UnsafeAdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                customPassword = Cryptography.Utils.EncodeToBase64String(UnsafeAdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            ImportExportManager.ExportToRDMFile(GetMyPersonalPrivateKeyFileName(), connections, true, true, false, customPassword);
        }
    }
}
