/*
 * Service contract for session tool types. It builds on the generic and non-generic
 * IBaseConnectionTypeService plus IService, and adds per-Connection default visibility, quick
 * script support checks and messages, and a type id for a type and sub-type.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;

    public interface ISessionToolTypeService : IBaseConnectionTypeService<SessionToolConnectionType, SessionToolConnectionTypeDescriptor>, IBaseConnectionTypeService, IService
    {
        MacroScriptToolVisibility GetDefaultVisibility(Connection sessionToolConnection);

        QuickScriptMessage GetQuickScriptMessage(Connection connection);

        string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType);

        bool IsQuickScriptSupported(Connection connection);
    }
}
