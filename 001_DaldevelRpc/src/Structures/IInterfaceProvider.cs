/*
 * Contract for anything exposing an Interface; InterfaceCollection stores providers through it.
 */
using Daldevel.Rpc.Structures;

namespace Daldevel.Rpc.Structures
{
    interface IInterfaceProvider
    {
        Interface GetInterface();
    }
}
