/*
 * Pairs an Interface description with the object that implements it. It exposes the description
 * through IInterfaceProvider so the pair can be stored in an InterfaceCollection.
 */
using Daldevel.Rpc.Structures;
namespace Daldevel.Rpc.Misc
{
    internal class TargetedInterface : IInterfaceProvider
    {
        public object Target { get; }
        Interface Interface { get; }

        public TargetedInterface(Interface @interface, object target)
        {
            Interface = @interface;
            Target = target;
        }

        public Interface GetInterface()
        {
            return Interface;
        }
    }
}
