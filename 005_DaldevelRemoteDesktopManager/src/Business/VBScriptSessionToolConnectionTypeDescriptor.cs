/*
 * Registers the VBScript session-tool type, which the Category property counts as Session.
 * CreateRunner yields null, so no runner comes from this type.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
namespace Daldevel.RemoteDesktopManager.Business;
public class VBScriptSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public VBScriptSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_VBScript, SessionToolConnectionType.VBScript, SvgNames.VBScript)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
