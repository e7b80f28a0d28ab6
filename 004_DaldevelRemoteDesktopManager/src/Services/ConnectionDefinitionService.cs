using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Entry kind service. It forwards every call to the static ConnectionDefinitionManager.
    /// </summary>
    public class ConnectionDefinitionService : IConnectionDefinitionService
    {
        public Guid DefaultRepositoryID => ConnectionDefinitionManager.DefaultRepositoryID;

        public string ServiceName => "ConnectionDefinitionService";

        public BrowserExtensionMetaData GetBrowserExtensionMetaData(Connection connection)
        {
            return ConnectionDefinitionManager.GetBrowserExtensionMetaData(connection);
        }

        public string GetHost(Connection connection)
        {
            return ConnectionDefinitionManager.GetHost(connection);
        }

        public string GetUrl(Connection connection)
        {
            return ConnectionDefinitionManager.GetUrl(connection);
        }

        public bool IsContactType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsContactType(connection, checkForTemplate);
        }

        public bool IsCredentialType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsCredentialType(connection, checkForTemplate);
        }

        public bool IsDataEntryType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsDataEntryType(connection, checkForTemplate);
        }

        public bool IsDocumentType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsDocumentType(connection, checkForTemplate);
        }

        public bool IsGroupType(Connection connection, bool checkForTemplate = false)
        {
            return ConnectionDefinitionManager.IsGroupType(connection, checkForTemplate);
        }

        public bool IsSessionScriptToolType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsSessionScriptToolType(connection, checkForTemplate);
        }

        public bool IsSessionType(Connection connection, bool checkForTemplate)
        {
            return ConnectionDefinitionManager.IsSessionType(connection, checkForTemplate);
        }
    }
}
