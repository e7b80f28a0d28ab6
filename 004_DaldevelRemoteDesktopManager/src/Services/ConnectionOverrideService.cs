using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Entry override service (local and user overrides). It forwards every call to the static
    /// ConnectionOverrideManager, so both share the same overrides.
    /// </summary>
    public class ConnectionOverrideService : IConnectionOverrideService
    {
        public bool ConnectionLocalOverrideEnabled => ConnectionOverrideManager.ConnectionLocalOverrideEnabled;

        public BaseConnectionOverride[] ConnectionLocalOverrides => ConnectionOverrideManager.ConnectionLocalOverrides;

        public bool ConnectionUserOverrideEnabled => ConnectionOverrideManager.ConnectionUserOverrideEnabled;

        public BaseConnectionOverride[] ConnectionUserOverrides => ConnectionOverrideManager.ConnectionUserOverrides;

        public string ConnectionUserOverridesSaverString
        {
            get => ConnectionOverrideManager.ConnectionUserOverridesSaverString;
            set => ConnectionOverrideManager.ConnectionUserOverridesSaverString = value;
        }

        public string ServiceName => "ConnectionOverrideService";

        public void AddConnectionOverride(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode overrideMode)
        {
            ConnectionOverrideManager.AddConnectionOverride(connection, connectionOverride, overrideMode);
        }

        public void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true)
        {
            ConnectionOverrideManager.ApplyOverride(connection, mode, applyCredentials);
        }

        public void EditConnectionOverride(Connection currentConnection, OverrideMode overrideMode)
        {
            ConnectionOverrideManager.EditConnectionOverride(currentConnection, overrideMode);
        }

        public BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode)
        {
            return ConnectionOverrideManager.GetConnectionOverride(connection, mode);
        }

        public ConnectionSettingOverrideMode GetOverrideMode(Connection connection)
        {
            return ConnectionOverrideManager.GetOverrideMode(connection);
        }

        public bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Both)
        {
            return ConnectionOverrideManager.HasCredentialsOverride(connection, mode);
        }

        public bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Both)
        {
            return ConnectionOverrideManager.HasOverride(connection, mode);
        }

        public void SetLocalConnectionOverrides(BaseConnectionOverride[] localOverrides)
        {
            ConnectionOverrideManager.SetLocalConnectionOverrides(localOverrides);
        }

        public void SetUserConnectionOverrides(BaseConnectionOverride[] userOverrides)
        {
            ConnectionOverrideManager.SetUserConnectionOverrides(userOverrides);
        }
    }
}
