/*
 * Base for settings that create the listener a Server accepts its connection through.
 */
namespace Daldevel.Rpc.Rpc {

    public abstract class ServerSettings {

        internal abstract ConnectionListener CreateListener();
    }
}
