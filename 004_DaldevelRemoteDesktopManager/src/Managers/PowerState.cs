/*
 * Power actions with explicit numeric values that are not contiguous; the boot-target variants
 * form a separate block starting at 1000.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum PowerState
    {
        PowerOn = 2,
        PowerCycle = 5,
        PowerOff = 8 , 
        Reset = 10,
        PowerToBios = 1000,
        ResetToBios = 1001,
        PowerToFloppy = 1002,
        ResetToFloppy = 1003,
        PowerToCdRom = 1004,
        ResetToCdRom = 1005,
        PowerToPxe = 1006,
        ResetToPxe = 1007
    }
}
