/*
 * Base for settings that open the connection a Client runs over.
 */
using Daldevel.Rpc.Transport;

namespace Daldevel.Rpc.Rpc {

    public abstract class ClientSettings {

        internal abstract BaseConnection Connect();
    }
}
