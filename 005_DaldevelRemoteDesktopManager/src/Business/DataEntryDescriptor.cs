/*
 * Describes the data entry connection type. The constructor turns off open, external, embedded,
 * fullscreen and ping support, and turns on overrides and credentials. The overrides then read and
 * write the host fields stored on connection.DataEntry. Each clipboard method asks
 * DataEntryConnectionTypeService for the enabled clipboard actions again on every call, so an
 * index only refers to the same action while that list stays the same. Reading or writing the
 * password is refused when the entry is restricted to administrators and the current user is not
 * one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryDescriptor : ConnectionTypeDescriptor
    {

        public DataEntryDescriptor() : base(BusinessResources.ConnectionType_DataEntry, ConnectionType.DataEntry, SvgNames.Account)
        {
            SupportOpen = false;
            SupportExternal = false;
            SupportEmbedded = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = ConnectionCategory.Document;
            SupportConnectionOverrides = true;
            SupportCredentials = true;
        }

        public override string DefaultOS
        {
            get
            {
                return "None";
            }
        }

        /// <summary>
        /// An index past the end of the enabled actions is ignored. For example, with three actions
        /// the last valid index is 2, so index 3 fails the check and nothing runs.
        /// </summary>
        public override void ExecuteCustomClipboard(Connection connection, int index)
        {
            ConnectionCustomAction[] customActions = DataEntryConnectionTypeService.GetEnabledClipboardCustomAction(connection);
            if (index > customActions.Length - 1)
            {
                return;
            }
            customActions[index].Execute(connection);
        }

        public override string GetCustomClipboardSvgName(Connection connection, int index)
        {

            ConnectionCustomAction[] customActions = DataEntryConnectionTypeService.GetEnabledClipboardCustomAction(connection); 
            if (index > customActions.Length - 1)
            {
                return null;
            }
            return customActions[index].SvgName;
        }

        /// <summary>
        /// The action text is prefixed with the copy button caption and a space. A null or empty
        /// text returns null, and so does an out-of-range index.
        /// </summary>
        public override string GetCustomClipboardText(Connection connection, int index)
        {
            ConnectionCustomAction[] customActions = DataEntryConnectionTypeService.GetEnabledClipboardCustomAction(connection);

            if (index > customActions.Length - 1)
            {
                return null;
            }

            string retVal = customActions[index].Text;

            if (string.IsNullOrEmpty(retVal))
            {
                return null;
            }

            return UIResources.butCopy + " " + retVal;
        }

        /// <summary>
        /// Only an absolute URL is accepted. If UrlMain is relative or empty, TryCreate leaves uri
        /// null and the method returns null instead of throwing.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            Uri.TryCreate(connection.DataEntry.UrlMain, UriKind.Absolute, out var uri);
            return uri?.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.DataEntry.Domain;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, null is returned either for a null connection
        /// or for an administrator-only password when the caller is not an administrator.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null || connection.DataEntry.PasswordForAdministrator && !SecurityManager.IsAdministrator)
            {
                return null;
            }
            return connection.DataEntry.Password;
        }

        public override string GetHostUrl(Connection connection)
        {
            return connection.DataEntry.Url;
        }

        public override string GetHostUrlMain(Connection connection)
        {
            return connection.DataEntry.UrlMain;
        }
        
        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // For entries whose common type is Email, the email address is reported as the user
            // name.
            if (connection.DataEntry.CommonConnectionType() == DataEntryConnectionType.Email)
            {
                return connection.DataEntry.Email;
            }

            return connection.DataEntry.UserName;
        }
        /// <summary>
        /// Lists the sub-type ids the service cannot resolve, but only those that are GUIDs, so
        /// unresolved non-GUID ids are left out. A null connection or a null info list gives an
        /// empty array.
        /// </summary>
        public override string[] GetMissingAddOnID(Connection connection)
        {
            List<string> retVal = new List<string>();

            if (connection?.DataEntry.ConnectionTypeInfos != null)
            {
                foreach (DataEntryConnectionTypeInfo info in connection.DataEntry.ConnectionTypeInfos)
                {
                    if ((DataEntryConnectionTypeService.Find(info.DataEntryConnectionType, info.SubConnectionType) == null) && Daldevel.Utils.StringUtils.IsGuid(info.SubConnectionType))
                    {
                        retVal.Add(info.SubConnectionType);
                    }                    
                }
            }

            return retVal.ToArray();
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataEntry.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            // This uses the same administrator rule as the getter. Returning false tells the
            // caller that the password was not stored.
            if (connection == null || connection.DataEntry.PasswordForAdministrator && !SecurityManager.IsAdministrator)
            {
                return false;
            }

            connection.DataEntry.Password = password;
            return true;
        }

        public override void SetHostUrl(Connection connection, string url)
        {
            connection.DataEntry.Url = url;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }


            connection.DataEntry.UserName = userName;
        }
    }

}
