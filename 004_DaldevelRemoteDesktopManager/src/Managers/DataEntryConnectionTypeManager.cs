/*
 * Keeps a process-wide registry of data entry type descriptors and a list of entry templates. The
 * static constructor fills it once through Load, and RegisterAddOn can extend it later. Find,
 * IsSupported and GetEnabledClipboardCustomAction walk the descriptors in registration order, so
 * built-in types come before any add-on. Other methods build new data entry connections and map a
 * connection's default action and display mode to an open mode. The rest forward host queries to
 * ConnectionBusinessHelper or write a LogManager entry when a field is copied, viewed or used.
 */
using System;
using System.Collections.Generic; 
using System.Linq;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataEntryConnectionTypeManager
    {
        /// <summary>
        /// Registration order matters: Load adds the built-in descriptors first and RegisterAddOn
        /// appends after them. Find returns the first match, so a later descriptor with the same
        /// type and sub type is never found.
        /// </summary>
        private static readonly List<DataEntryConnectionTypeDescriptor> descriptors = new List<DataEntryConnectionTypeDescriptor>();
        private static readonly List<DataEntryTemplate> templates = new List<DataEntryTemplate>();

        /// <summary>
        /// Returns a fresh array on each read, so callers cannot add to or reorder the registry
        /// through it; additions go through RegisterAddOn.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] Descriptors => descriptors.ToArray();

        public static DataEntryTemplate[] Templates => templates.ToArray();

        /// <summary>
        /// The runtime runs this once, before the first use of any static member, so descriptors
        /// are already loaded even when the first call is RegisterAddOn.
        /// </summary>
        static DataEntryConnectionTypeManager()
        {
            Load();

            // Ordinal comparison is case-sensitive and does not depend on culture, so uppercase
            // names sort before lowercase ones; for example "Zeta" comes before "alpha".
            templates.Sort((templateA, templateB) => string.CompareOrdinal(templateA.Name, templateB.Name));
        }

        /// <summary>
        /// Builds a template and sets the HTML name or ID of the user name, password and submit
        /// fields on it; the submit field defaults to null.
        /// </summary>
        private static void AddTemplate(string name, string mapping, string url, DataEntryTemplateGroup groupType, Core.Graphics.IImage image, string htmlUserNameID, string htmlPasswordID, string htmlSubmitID = null)
        {
            DataEntryTemplate dataEntryTemplate = new DataEntryTemplate(name, mapping, url, groupType, image);
            dataEntryTemplate.HtmlUserNameOrID = htmlUserNameID;
            dataEntryTemplate.HtmlPasswordNameOrID = htmlPasswordID;
            dataEntryTemplate.HtmlSubmitNameOrID = htmlSubmitID;
            templates.Add(dataEntryTemplate);
        }

        /// <summary>
        /// Produces a Web data entry named after the template that opens the template's URL; a null
        /// template yields null rather than a connection.
        /// </summary>
        public static Connection CreateConnection(DataEntryTemplate dataEntryTemplate)
        {
            if (dataEntryTemplate == null)
            {
                return null;
            }

            Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.DataEntry, true);

            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, string.Empty));
            connection.Name = dataEntryTemplate.Name;
            // EmbedLink makes GetDefaultAction return Browser for this connection, whatever its
            // display mode.
            connection.DataEntry.DefaultAction = DataEntryAction.EmbedLink;
            // Only the first of the template's URLs is used, so the template must hold at least
            // one URL.
            connection.DataEntry.Url = dataEntryTemplate.Urls[0];
            return connection;
        }

        /// <summary>
        /// Builds an unnamed data entry with one type and an empty sub type, leaving every other
        /// field for the caller to fill in.
        /// </summary>
        public static Connection CreateConnection(DataEntryConnectionType connectionType)
        {
            Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.DataEntry, false);

            connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(connectionType, string.Empty));

            return connection;
        }

        /// <summary>
        /// Matches the type exactly and the sub type case-insensitively, for example "abc" against
        /// "ABC". It returns the first hit in registration order, or null when nothing matches.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType connectionType, string connectionSubType)
        {
            // A null sub type is searched as an empty one, so Find(type, null) and Find(type, "")
            // give the same result.
            if (connectionSubType == null)
            {
                connectionSubType = string.Empty;
            }

            foreach (DataEntryConnectionTypeDescriptor descriptor in descriptors)
            {
                // ToUpper uses the current culture, so the sub type match can depend on the user's
                // locale.
                if (descriptor.ConnectionType == connectionType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == connectionSubType.ToUpper())
                {
                    return descriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Explicit Embedded or External settings pass through unchanged, and every other value
        /// follows the user's data entry default: External when it is External, else Embedded.
        /// </summary>
        public static ConnectionDisplayMode GetDataEntryDisplayMode(ConnectionDisplayMode displayMode)
        {
            switch (displayMode)
            {
                case ConnectionDisplayMode.Embedded:
                    {
                        return ConnectionDisplayMode.Embedded;
                    }
                case ConnectionDisplayMode.External:
                    {
                        return ConnectionDisplayMode.External;
                    }
                default:
                    {
                        var dataEntryDefaultDisplayMode = OptionManager.Options.DefaultDataEntryDisplayMode;
                        return dataEntryDefaultDisplayMode == ConnectionDisplayMode.External ? ConnectionDisplayMode.External : ConnectionDisplayMode.Embedded;
                    }
            }
        }

        /// <summary>
        /// Maps the entry's default action to how it opens. A null connection, an unlisted action,
        /// or a Launch that has no URL to open yields None.
        /// </summary>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            if (connection == null)
            {
                return OpenConnectionMode.None;
            }

            switch (connection.DataEntry.DefaultAction)
            {
                case DataEntryAction.Launch:
                    {
                        // Launch needs both a Web type and a non-empty main URL; for example, a
                        // Launch entry with the Web type but a blank UrlMain gives None.
                        if (connection.DataEntry.HasType(DataEntryConnectionType.Web) && !string.IsNullOrEmpty(connection.DataEntry.UrlMain))
                        {
                            //is embedded
                            if (DataEntryConnectionTypeManager.GetDataEntryDisplayMode(connection.DisplayMode) == ConnectionDisplayMode.Embedded)
                            {
                                return OpenConnectionMode.Browser;
                            }

                            // Reached when the resolved display mode is External, including an
                            // unset mode whose user default is External. For example, Launch with
                            // a valid URL and External display gives Internal.
                            return OpenConnectionMode.Internal;
                        }
                        return OpenConnectionMode.None;
                    }
                case DataEntryAction.Edit:
                    {
                        // Unlike Launch, Edit checks neither the type nor the URL, so it gives
                        // Browser or Internal and never None.
                        if (GetDataEntryDisplayMode(connection.DisplayMode) == ConnectionDisplayMode.Embedded)
                        {
                            return OpenConnectionMode.Browser;
                        }

                        return OpenConnectionMode.Internal;
                    }
                case DataEntryAction.EmbedLink:
                    {
                        return OpenConnectionMode.Browser;
                    }
                case DataEntryAction.View:
                    {
                        return OpenConnectionMode.Internal;
                    }
                case DataEntryAction.Connect:
                    {
                        return OpenConnectionMode.TypingCredentialDomain;
                    }
                case DataEntryAction.ConnectAndDisconnect:
                    {
                        return OpenConnectionMode.TypingMacroAutomatic;
                    }
                case DataEntryAction.Exit:
                    {
                        return OpenConnectionMode.TypingCredentialDomainExitAfter;
                    }
                default:
                    {
                        return OpenConnectionMode.None;
                    }
            }
        }

        /// <summary>
        /// Collects the clipboard actions that report themselves enabled for this connection, going
        /// through every descriptor in registration order. No de-duplication is done, so an action
        /// held by two descriptors appears twice.
        /// </summary>
        public static ConnectionCustomAction[] GetEnabledClipboardCustomAction(Connection connection)
        {
            List<ConnectionCustomAction> actions = new List<ConnectionCustomAction>();

            foreach (DataEntryConnectionTypeDescriptor descriptor in descriptors)
            {
                foreach (ConnectionCustomAction action in descriptor.ClipboardCustomActions)
                {
                    if (action.IsEnabled(connection))
                    {
                        actions.Add(action);
                    }
                }
            }

            return actions.ToArray();
        }

        public static string GetHost(Connection connection)
        {
            return ConnectionBusinessHelper.GetDataEntryHost(connection);
        }

        public static string GetHostDomain(Connection connection)
        {
            return ConnectionBusinessHelper.GetDataEntryHostDomain(connection);
        }

        public static string GetHostPassword(Connection connection)
        {
            return ConnectionBusinessHelper.GetDataEntryHostPassword(connection);
        }

        /// <summary>
        /// Data entries carry no port, so this is 0 for any connection, which is why
        /// GetHostWithPort returns the bare host.
        /// </summary>
        public static int GetHostPort(Connection connection)
        {
            return 0;
        }

        public static string GetHostUserName(Connection connection)
        {
            return ConnectionBusinessHelper.GetDataEntryHostUserName(connection);
        }

        public static string GetHostWithPort(Connection connection)
        {
            return GetHost(connection);
        }

        /// <summary>
        /// Puts the enum name and the sub type after a fixed prefix. For example, Web with sub type
        /// "X" gives "DataEntryWebX", and a null sub type gives "DataEntryWeb" because
        /// string.Format writes null as empty.
        /// </summary>
        public static string GetTypeID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return string.Format("DataEntry{0}{1}", connectionType, connectionSubType);
        }

        /// <summary>
        /// Rules out null connections and connections of other kinds before asking the data entry
        /// which types it holds.
        /// </summary>
        public static bool HasType(Connection connection, DataEntryConnectionType dataEntryConnectionType)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.ConnectionType != ConnectionType.DataEntry)
            {
                return false;
            }

            return connection.DataEntry.HasType(dataEntryConnectionType);
        }

        /// <summary>
        /// An entry is supported only if each of its types is supported. One unsupported type makes
        /// the whole entry unsupported, and an entry with no types counts as supported.
        /// </summary>
        public static bool IsSupported(DataEntryConnection connection)
        {
            foreach (DataEntryConnectionTypeInfo typeInfo in connection.ConnectionTypes)
            {
                if (!IsSupported(typeInfo.DataEntryConnectionType, typeInfo.SubConnectionType))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A type with no registered descriptor is unsupported, and SupportManager is not consulted
        /// for it.
        /// </summary>
        public static bool IsSupported(DataEntryConnectionType type, string subType)
        {
            DataEntryConnectionTypeDescriptor descriptor = Find(type, subType);
            if (descriptor == null)
            {
                return false;
            }

            return SupportManager.IsSupported(descriptor);
        }

        /// <summary>
        /// Ignores a null add-on or one with an empty ID. No duplicate check is made, so
        /// registering the same add-on twice adds two descriptors, and Find only ever returns the
        /// first of them.
        /// </summary>
        public static void RegisterAddOn(IDataEntryAddOn dataEntryAddOn, bool isAddOn)
        {
            if (dataEntryAddOn == null || dataEntryAddOn.AddOnID == Guid.Empty)
            {
                return;
            }

            DataEntryAddOnConnectionTypeDescriptor descriptor = new DataEntryAddOnConnectionTypeDescriptor(dataEntryAddOn);
            descriptor.IsAddOn = isAddOn;
            descriptors.Add(descriptor);
        }

        /// <summary>
        /// Like each Touch method here, this returns without logging when connection is null. It
        /// logs under the password-viewed category, as the password copy and view methods do.
        /// </summary>
        public static void SuppliedLoginCredentials(Connection connection, OpenSessionComment prompt)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_SuppliedUsernamePasswordToWebLogin, prompt, ConnectionLogMessage.DataEntryPasswordViewed);
        }

        public static void TouchCopyConnectionString(Connection connection, OpenSessionComment prompt)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.ConnectionLogMessage_ConnectionStringViewed, prompt, ConnectionLogMessage.DataEntryConnectionStringViewed);
        }

        public static void TouchCopyCustomData(Connection connection, string customDataLabel)
        {
            if (connection == null)
            {
                return;
            }
            // The label fills the placeholder in the resource text, and no prompt is passed to the
            // log call.
            string message = string.Format(BusinessResources.LogMessage_CopiedXToClipboard, customDataLabel);

            LogManager.LogConnectionViewed(connection, message, null, ConnectionLogMessage.DataEntryViewed);
        }


        public static void TouchCopyDomain(Connection connection, OpenSessionComment prompt, string description)
        {
            if (connection == null)
            {
                return;
            }

            string message = BusinessResources.LogMessage_CopiedDomainToClipboard;
            if (!string.IsNullOrEmpty(description))
            {
                // A non-empty description is appended in brackets, so "Work" turns the message
                // into the copied-domain text followed by " [Work]"; null or empty leaves the
                // message as it is.
                message += string.Format(" [{0}]", description);
            }
            LogManager.LogConnectionViewed(connection, message, prompt, ConnectionLogMessage.DataEntryViewed);
        }

        public static void TouchCopyPassword(Connection connection, OpenSessionComment prompt, string description)
        {
            if (connection == null)
            {
                return;
            }

            string message = BusinessResources.LogMessage_CopiedPasswordToClipboard;
            if (!string.IsNullOrEmpty(description))
            {
                message += string.Format(" [{0}]", description);
            }
            // The password copy is logged under the password-viewed category, apart from domain
            // and user name copies, which log as plain viewed.
            LogManager.LogConnectionViewed(connection, message, prompt, ConnectionLogMessage.DataEntryPasswordViewed);
        }

        public static void TouchCopySerial(Connection connection, OpenSessionComment prompt)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_CopiedSerialToClipboard, prompt, ConnectionLogMessage.DataEntryViewed);
        }

        public static void TouchCopyUserName(Connection connection, OpenSessionComment prompt, string description)
        {
            if (connection == null)
            {
                return;
            }

            string message = BusinessResources.LogMessage_CopiedUsernameToClipboard;
            if (!string.IsNullOrEmpty(description))
            {
                message += string.Format(" [{0}]", description);
            }
            LogManager.LogConnectionViewed(connection, message, prompt, ConnectionLogMessage.DataEntryViewed);
        }

        /// <summary>
        /// Records on the credential entry, not on the connection, that the connection used it and
        /// for which destination.
        /// </summary>
        public static void TouchCredentialUsed(Connection credential, Connection connection, CredentialRepositoryDestination destination)
        {
            if (connection == null)
            {
                return;
            }

            // An entry that uses its own credentials is not logged as a use.
            if (credential.ID == connection.ID)
            {
                return;
            }

            // The destination enum is turned into localized text before it is placed in the
            // message.
            string friendlyDestination = LocalizationManager.GetEnumText(destination);
            LogManager.LogConnectionInformation(credential, string.Format(BusinessResources.LogMessage_UsedByConnectionXDestinationY, connection.Name, friendlyDestination), true);
        }

        public static void TouchExecuteTypingMacro(Connection connection, OpenSessionComment prompt)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.ConnectionLogMessage_TypingMacroExecuted, prompt, ConnectionLogMessage.DataEntryTypingExecuted);
        }

        public static void TouchLoginCredentials(Connection connection, OpenSessionComment prompt)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_UsedUsernamePasswordForLogin, prompt, ConnectionLogMessage.DataEntryViewed);
        }

        /// <summary>
        /// The PowerShell read methods pass no prompt. Password reads log under the password-viewed
        /// category, while domain and user name reads log as plain viewed.
        /// </summary>
        public static void TouchRDMGetDomain(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_DomainWasReadInPowerShell, null, ConnectionLogMessage.DataEntryViewed);
        }

        public static void TouchRDMGetPassword(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_PasswordWasReadInPowerShell, null, ConnectionLogMessage.DataEntryPasswordViewed);
        }

        public static void TouchRDMGetUserName(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_UsernameWasReadInPowerShell, null, ConnectionLogMessage.DataEntryViewed);
        }

        /// <summary>
        /// The prompt is optional, so callers without a session comment can leave it out.
        /// </summary>
        public static void TouchViewPassword(Connection connection, OpenSessionComment prompt = null)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.ConnectionLogMessage_PasswordViewed, prompt, ConnectionLogMessage.DataEntryPasswordViewed);
        }

        public static void TouchWebLoginCredentials(Connection connection, OpenSessionComment prompt)
        {
            if (connection == null)
            {
                return;
            }

            LogManager.LogConnectionViewed(connection, BusinessResources.LogMessage_UsedUsernamePasswordInWebLogin, prompt, ConnectionLogMessage.DataEntryViewed);
        }

        /// <summary>
        /// This order is the search order for Find and the output order of
        /// GetEnabledClipboardCustomAction, and add-ons registered later go after these.
        /// </summary>
        private static void Load()
        {
            descriptors.Add(new DataEntryAlarmConnectionTypeDescriptor());
            descriptors.Add(new DataEntryCreditCardConnectionTypeDescriptor());
            descriptors.Add(new DataEntryCredentialConnectionTypeDescriptor());
            descriptors.Add(new DataEntryOtherConnectionTypeDescriptor());
            descriptors.Add(new DataEntryBankConnectionTypeDescriptor());
            descriptors.Add(new DataEntryEmailAccountConnectionTypeDescriptor());
            descriptors.Add(new DataEntryPassportConnectionTypeDescriptor());
            descriptors.Add(new DataEntrySafeDepositConnectionTypeDescriptor());
            descriptors.Add(new DataEntrySecureNoteConnectionTypeDescriptor());
            descriptors.Add(new DataEntryWebConnectionTypeDescriptor());
            descriptors.Add(new DataEntrySoftwareConnectionTypeDescriptor());
            descriptors.Add(new DataEntryDriverLicenseConnectionTypeDescriptor());
            descriptors.Add(new DataEntrySocialSecurityNumberConnectionTypeDescriptor());
            descriptors.Add(new DataEntryMembershipConnectionTypeDescriptor());
            descriptors.Add(new DataEntryWifiConnectionTypeDescriptor());
            descriptors.Add(new DataEntryCryptoColdStorageConnectionTypeDescriptor());
            descriptors.Add(new DataEntryDoorCodeConnectionTypeDescriptor());
        }
    }
}
