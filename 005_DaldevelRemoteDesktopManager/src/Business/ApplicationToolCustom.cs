/*
 * A concrete tool whose Execute does nothing; it carries only the base properties.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ApplicationToolCustom : BaseApplicationTool
    {
        public override void Execute()
        {
        }
    }
}
