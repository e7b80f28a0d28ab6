/*
 * Opens the settings window that edits a connection, choosing the window class from the
 * connection's type. The parameters overload unpacks a ConnectionEditorParameters object into the
 * full overload. Each branch pairs its window with a type descriptor looked up from that
 * connection's own type and subtype fields. Any type not listed falls through to the generic
 * ConnectionSettingsWindow.
 */
using Client.Windows;
using Client.Windows.ConnectionSettings;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class ConnectionEditorManager
    {
        public static BaseConnectionSettingsWindow GetEditor(ConnectionEditorParameters parameters)
        {
            return GetEditor(parameters.Connection, parameters.ConnectionEditMode, parameters.IsNew, parameters.ShowGeneralTab, parameters.CanChangeType);
        }

        /// <summary>
        /// The optional flags default to showing the General tab and fixing the type. Only the
        /// DataEntry window and the default window receive connectionEditMode; the others ignore
        /// it.
        /// </summary>
        public static BaseConnectionSettingsWindow GetEditor(Connection connection, ConnectionEditMode connectionEditMode, bool isNew, bool showGeneralTab = true, bool canChangeType = false)
        {
            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    // Credential entries take their lookup keys from connection.Credentials, not
                    // from the connection's own subtype.
                    return new ConnectionCredentialsSettingsWindow(connection, CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType), isNew, showGeneralTab, canChangeType);

                case ConnectionType.DataEntry:
                    return new ConnectionDataEntrySettingsWindow(connection, DataEntryConnectionTypeManager.Find(connection.DataEntry.CommonConnectionType(), connection.DataEntry.CommonConnectionSubType()), connectionEditMode, isNew, showGeneralTab, canChangeType);

                case ConnectionType.Group:
                    return new ConnectionGroupSettingsWindow(connection, GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.ConnectionSubType), isNew, showGeneralTab, canChangeType);

                case ConnectionType.Document:
                    return new ConnectionDocumentSettingsWindow(connection, Kernel.DocumentTypeService.Find(connection.Document.DocumentType, connection.Document.ConnectionSubType), isNew, showGeneralTab, canChangeType);

                case ConnectionType.MetaInformation:
                    // MetaInformation entries take their descriptor from the whole connection
                    // through GetDescriptor, not from a type and subtype pair.
                    return new ConnectionRootSettingsWindow(connection, ConnectionTypeManager.GetDescriptor(connection), isNew, showGeneralTab, canChangeType);

                default:
                    return new ConnectionSettingsWindow(connection, ConnectionTypeManager.Find(connection.ConnectionType, connection.ConnectionSubType), connectionEditMode, isNew, showGeneralTab, canChangeType);
            }
        }
    }
}
