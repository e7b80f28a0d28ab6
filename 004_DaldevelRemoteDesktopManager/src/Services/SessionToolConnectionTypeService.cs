/*
 * Session tool type service that forwards every lookup to SessionToolTypeManager: finding a
 * descriptor by type and subtype, building a type ID, and getting default visibility, quick script
 * messages and quick script support for a connection.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class SessionToolConnectionTypeService : ISessionToolTypeService
    {
        public Business.SessionToolConnectionTypeDescriptor Find(SessionToolConnectionType sessionToolType, string toolSubType)
        {
            return SessionToolTypeManager.Find(sessionToolType, toolSubType);
        }

        public string ServiceName => "SessionToolConnectionTypeService";

        /// <summary>
        /// Both Descriptors members are explicit interface implementations, reachable only through
        /// an interface reference, and both return the same manager array, typed as
        /// IConnectionTypeDescriptor[] for the non-generic interface.
        /// </summary>
        Business.SessionToolConnectionTypeDescriptor[] IBaseConnectionTypeService<SessionToolConnectionType, Business.SessionToolConnectionTypeDescriptor>.Descriptors => SessionToolTypeManager.Descriptors;

        IConnectionTypeDescriptor[] IBaseConnectionTypeService.Descriptors => SessionToolTypeManager.Descriptors;

        public MacroScriptToolVisibility GetDefaultVisibility(Business.Connection sessionToolConnection)
        {
            return SessionToolTypeManager.GetDefaultVisibility(sessionToolConnection);
        }

        public QuickScriptMessage GetQuickScriptMessage(Connection connection)
        {
            return SessionToolTypeManager.GetQuickScriptMessage(connection);
        }

        public string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType)
        {
            return SessionToolTypeManager.GetTypeID(connectionType, connectionSubType);
        }

        public bool IsQuickScriptSupported(Connection connection)
        {
            return SessionToolTypeManager.IsQuickScriptSupported(connection);
        }
    }
}
