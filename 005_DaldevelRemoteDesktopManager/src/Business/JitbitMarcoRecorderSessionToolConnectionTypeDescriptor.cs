/*
 * Registers the Jitbit session-tool type with its display name, type value and icon. Its NameID
 * becomes JitbitMarcoRecorder once the suffix is stripped, and CreateRunner yields null.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class JitbitMarcoRecorderSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public JitbitMarcoRecorderSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_Jitbit, SessionToolConnectionType.Jitbit, SvgNames.JitbitMacroRecorder)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
