/*
 * Classifies and describes connections through a default repository Guid, getters for host, URL
 * and browser-extension metadata, and seven Is...Type checks. Each check takes a Connection and a
 * checkForTemplate flag.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionDefinitionService : IService
    {
        Guid DefaultRepositoryID { get; }
        BrowserExtensionMetaData GetBrowserExtensionMetaData(Connection connection);
        string GetHost(Connection connection);
        string GetUrl(Connection connection);
        bool IsContactType(Connection connection, bool checkForTemplate);
        bool IsCredentialType(Connection connection, bool checkForTemplate);
        bool IsDataEntryType(Connection connection, bool checkForTemplate);
        bool IsDocumentType(Connection connection, bool checkForTemplate);
        /// <summary>
        /// Only IsGroupType defaults checkForTemplate, to false, so IsGroupType(c) compiles while
        /// the other six checks must pass the flag.
        /// </summary>
        bool IsGroupType(Connection connection, bool checkForTemplate = false);
        bool IsSessionScriptToolType(Connection connection, bool checkForTemplate);
        bool IsSessionType(Connection connection, bool checkForTemplate);
    }
}
