/*
 * Registers the template session-tool type with its display name, type value and icon, and creates
 * a TemplateSessionToolRunner each time a runner is requested.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
namespace Daldevel.RemoteDesktopManager.Business;
public class TemplateSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public TemplateSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_Template, SessionToolConnectionType.Template, SvgNames.Template)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return new TemplateSessionToolRunner();
    }
}
