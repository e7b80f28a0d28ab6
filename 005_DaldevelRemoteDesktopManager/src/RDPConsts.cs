/*
 * Holds a log filter string for all com.freerdp loggers at Debug level.
 */
namespace Daldevel.RemoteDesktopManager
{
    public static class RDPConsts
    {
        public const string RDP_LOG_FILTER = "com.freerdp.*:Debug";
    }
}
