/*
 * Site group type, derived from the plain group descriptor rather than the computer one, with the
 * site macro-tag mode and its own SITE prefix.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class GroupSiteConnectionTypeDescriptor : GroupConnectionTypeDescriptor
{
    public GroupSiteConnectionTypeDescriptor()
        : base(BusinessResources.GroupConnectionType_Site, GroupConnectionType.Site, SvgNames.Site)
    {
    }

    public override VariableMode VariableMode => VariableMode.SiteMacroTag;

    public override string VariablePrefix => "SITE";
}
