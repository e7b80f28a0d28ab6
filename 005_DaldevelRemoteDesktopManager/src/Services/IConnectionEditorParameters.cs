/*
 * Read-only parameter object exposing a single Connection.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services {
    public interface IConnectionEditorParameters {
        Connection Connection { get; }
    }
}
