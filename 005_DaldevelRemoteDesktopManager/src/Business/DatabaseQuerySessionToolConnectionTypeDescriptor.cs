/*
 * Registers the database-query session-tool type with its display name, type value and icon.
 * CreateRunner yields null, so this type provides no runner of its own.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class DatabaseQuerySessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public DatabaseQuerySessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_DatabaseQuery, SessionToolConnectionType.DatabaseQuery, SvgNames.DatabaseQuery)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
