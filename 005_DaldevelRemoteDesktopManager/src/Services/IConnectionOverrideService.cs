/*
 * Manages per-connection overrides in two sets, local and user, each with an enabled flag and an
 * array. Each array can be replaced wholesale through SetLocalConnectionOverrides or
 * SetUserConnectionOverrides. The user set also has a read-write string form in
 * ConnectionUserOverridesSaverString. The remaining members add, edit, get, apply and test
 * overrides for one connection, with an OverrideMode or ConnectionSettingOverrideMode naming the
 * set.
 */
using Daldevel.RemoteDesktopManager.Business;
using Client;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IConnectionOverrideService : IService
    {
        bool ConnectionLocalOverrideEnabled { get; }
        BaseConnectionOverride[] ConnectionLocalOverrides { get; }
        bool ConnectionUserOverrideEnabled { get; }
        BaseConnectionOverride[] ConnectionUserOverrides { get; }
        string ConnectionUserOverridesSaverString { get; set; }
        void AddConnectionOverride(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode overrideMode);
        /// <summary>
        /// applyCredentials defaults to true, so a caller must pass false explicitly to apply an
        /// override without its credentials.
        /// </summary>
        void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true);
        void EditConnectionOverride(Connection currentConnection, OverrideMode overrideMode);
        BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode);
        ConnectionSettingOverrideMode GetOverrideMode(Connection connection);
        /// <summary>
        /// Both Has checks default the mode to OverrideMode.Both, so a one-argument call covers
        /// both sets.
        /// </summary>
        bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Both);
        bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Both);
        void SetLocalConnectionOverrides(BaseConnectionOverride[] localOverrides);
        void SetUserConnectionOverrides(BaseConnectionOverride[] userOverrides);
    }
}
