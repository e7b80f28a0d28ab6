using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The administrator's policy for the application. Windows reads it from the group policy
    /// registry keys; this platform has none, so no restriction applies.
    /// </summary>
    public static class PolicyManager
    {
        /// <summary>
        /// Whether data sources may keep the password for local use ("always ask password" can be
        /// turned off).
        /// </summary>
        public static bool AllowRDPLocalPasswordPolicy => true;

        public static PolicyInformation Policy { get; } = new PolicyInformation();
    }
}
