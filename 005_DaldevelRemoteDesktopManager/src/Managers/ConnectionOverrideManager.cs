/*
 * Gives static access to the connection overrides held by ConnectionOverrideService. These are the
 * local and user override arrays, the user overrides' saver string, and calls to get, test for,
 * set and apply overrides. No state lives here: reads and writes go straight to the service, so
 * SetUserConnectionOverrides and the string setter both act on the service's data.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class ConnectionOverrideManager
    {
        internal static BaseConnectionOverride[] ConnectionLocalOverrides
        {
            get
            {
                return ConnectionOverrideService.ConnectionLocalOverrides;
            }
        }
        
        internal static BaseConnectionOverride[] ConnectionUserOverrides
        {
            get
            {
                return ConnectionOverrideService.ConnectionUserOverrides;
            }
        }

        /// <summary>
        /// Read-write; the setter assigns
        /// ConnectionOverrideService.ConnectionUserOverridesSaverString directly.
        /// </summary>
        internal static string ConnectionUserOverridesSaverString
        {
            get
            {
                return ConnectionOverrideService.ConnectionUserOverridesSaverString;
            }
            set
            {
                ConnectionOverrideService.ConnectionUserOverridesSaverString = value;
            }
        }

        /// <summary>
        /// applyCredentials defaults to true here, so omitting it always sends true.
        /// </summary>
        internal static void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true)
        {
            ConnectionOverrideService.ApplyOverride(connection, mode, applyCredentials);
        }

        internal static BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode)
        {
            return ConnectionOverrideService.GetConnectionOverride(connection, mode);
        }

        /// <summary>
        /// mode defaults to OverrideMode.User in both HasCredentialsOverride and HasOverride.
        /// GetConnectionOverride and ApplyOverride require mode to be passed explicitly.
        /// </summary>
        internal static bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.User)
        {
            return ConnectionOverrideService.HasCredentialsOverride(connection, mode);
        }

        internal static bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.User)
        {
            return ConnectionOverrideService.HasOverride(connection, mode);
        }

        internal static void SetLocalConnectionOverrides(BaseConnectionOverride[] localOverrides)
        {
            ConnectionOverrideService.SetLocalConnectionOverrides(localOverrides);
        }

        internal static void SetUserConnectionOverrides(BaseConnectionOverride[] userOverrides)
        {
            ConnectionOverrideService.SetUserConnectionOverrides(userOverrides);
        }
    }
}
