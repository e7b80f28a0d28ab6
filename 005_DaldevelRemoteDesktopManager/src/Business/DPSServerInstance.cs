/*
 * Adds no members of its own to DPSServerInstanceBase.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    [CoreLibClass]
    public class DPSServerInstance : DPSServerInstanceBase
    {
    }
}
