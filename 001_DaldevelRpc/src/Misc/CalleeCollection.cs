/*
 * Keeps each registered interface paired with the object that serves its procedures, so incoming
 * calls can find their target.
 */
using Daldevel.Rpc.Structures;

namespace Daldevel.Rpc.Misc {
    internal class CalleeCollection : InterfaceCollection<TargetedInterface> {

        public void Set(Interface @interface, object callee) {
            Set(new TargetedInterface(@interface, callee));
        }
    }
}
