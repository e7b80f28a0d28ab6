/*
 * Shared base of client and server. It turns proxy method calls into call messages and blocks
 * until their results arrive, and it answers call messages from the other side by invoking a
 * registered callee. Interfaces are cached in `interfaces` with the IDs agreed with the other
 * peer. Subclasses decide how an unknown interface is resolved and which connection is used.
 * Incoming calls wait on any pending callee registration before they look up the callee.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Daldevel.Rpc.Enums;
using Daldevel.Rpc.Serialization;
using Daldevel.Rpc.Proxy;
using Daldevel.Rpc.Structures;
using Daldevel.Rpc.Messages;
using Daldevel.Rpc.Transport;
using Daldevel.Rpc.Utils;
using Daldevel.Rpc.Misc;

namespace Daldevel.Rpc.Rpc {

    public abstract class Peer : IProxyCallbackHandler, ICalleeManager {

        public delegate void ConnectionEventHandler(Peer client);
        public delegate void ErrorEventHandler(Peer client, string message);

        public event ErrorEventHandler OnError;

        internal readonly InterfaceCollection interfaces = new InterfaceCollection();
        private readonly CalleeCollection callees = new CalleeCollection();
        /// <summary>
        /// The callee registration under way: the other peer may call the callee as soon as it has
        /// answered the registration, before the callee is set here.
        /// </summary>
        private Task calleeRegistration = Task.CompletedTask;

        private IArgumentSerializer ArgumentSerializer { get; }

        protected Peer(IArgumentSerializer argumentSerializer) {

            ArgumentSerializer = argumentSerializer;
        }

        public abstract void Close();

        internal abstract BaseConnection GetConnection();

        internal abstract Interface ResolveProxyInterface(Type type, bool implemented);

        /// <summary>
        /// Runs as async void from a message handler, so nothing awaits it. Every path ends by
        /// sending exactly one result message that carries the call's ID. Any exception while
        /// decoding, invoking or encoding goes to OnError and is answered with Error.Internal.
        /// </summary>
        internal async void HandleCallMessage(BaseConnection connection, CallMessage message) {

            await calleeRegistration;
            ResultMessage resultMessage = null;

            if (!callees.HasInterface(message.InterfaceID)) {
                resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, Error.InterfaceID);
            }
            
            if (!callees.HasProcedure(message.InterfaceID, message.ProcedureID)) {
                resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, Error.ProcedureID);
            }

            if (callees.TryGetProcedure(message.InterfaceID, message.ProcedureID, out TargetedInterface targetedInterface, out Procedure procedure)) {

                try {

                    // The array is sized to the full parameter list. Out slots stay null until the
                    // invocation fills them, and reflection writes by-ref results back into this
                    // array for SerializeCallOut.
                    var parameters = new object[procedure.MethodInfo.GetParameters().Length];
                    ArgumentSerializer.DeserializeCallIn(procedure.MethodInfo, message.Input, parameters);

                    // The method runs on a pool thread. A Task-returning method hands back its
                    // task here, and SerializeCallOut reads its Result.
                    var result = await Task.Run(() => procedure.MethodInfo.Invoke(targetedInterface.Target, parameters));
                    var output = ArgumentSerializer.SerializeCallOut(procedure.MethodInfo, result, parameters);

                    resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, output);
                }
                catch (Exception ex) {
                    HandleError(ex.Message);
                }
            }

            // Reached when no earlier step set an answer, for instance after an exception in the
            // try block.
            if (resultMessage == null) {
                resultMessage = new ResultMessage(message.CallID, message.InterfaceID, message.ProcedureID, Error.Internal);
            }

            connection.Send(resultMessage);
        }

        /// <summary>
        /// Looks the interface up by name first. On a miss it asks the subclass to resolve it, then
        /// builds a definition from the type and loads the response into it before caching it.
        /// </summary>
        private Interface GetProxyInterface(Type type, bool implemented) {

            if (interfaces.TryGetInterface(Interface.GetInterfaceName(type), out Interface @interface)) {
                return @interface;
            }

            var response = ResolveProxyInterface(type, implemented);

            // A null answer leaves nothing cached, so the next request tries again.
            if (response == null) {
                return null;
            }

            @interface = Interface.CreateDefinition(type);
            @interface.LoadFromResponse(response);
            interfaces.Set(@interface);

            return @interface;
        }

        protected void HandleError(string message) {

            OnError?.Invoke(this, message);
        }

        /// <summary>
        /// Entry point for every proxy method call. It maps the interface and procedure names to
        /// IDs, sends the call and blocks the calling thread until the result arrives. On any
        /// failure it raises OnError and returns the return type's GetDefault() instead of
        /// throwing.
        /// </summary>
        object IProxyCallbackHandler.HandleProxyCallback(string interfaceName, string procedureName, object[] parameters, MethodBase methodBase) {

            var method = methodBase as MethodInfo;
            var connection = GetConnection();

            if (connection == null) {

                HandleError($"Procedure {interfaceName}.{procedureName} could not be executed because the connection is either not opened yet or has been closed");
                return method.ReturnType.GetDefault();
            }

            if (interfaces.TryGetProcedureIDs(interfaceName, procedureName, method, out ushort interfaceID, out ushort procedureID)) {

                var message = new CallMessage(interfaceID, procedureID, ArgumentSerializer.SerializeCallIn(method, parameters));
                // The interceptor is registered before sending so that a quick result is not
                // missed.
                var interceptor = connection.InterceptResultMessage(message.CallID);

                connection.Send(message);

                if (interceptor?.Result != null) {

                    // Waits with a limit of 1000000. On timeout the call reports an error and
                    // returns the default value.
                    if (!interceptor.Wait(1000000)) {
                        HandleError($"Procedure {interfaceName}.{procedureName} did not return properly");
                        return method.ReturnType.GetDefault(); ;
                    }

                    if (interceptor.Result.Flags.HasFlag(HeaderFlags.Failure)) {

                        // The low byte of the flags carries the Error code sent by the remote
                        // peer.
                        HandleError($"Procedure {interfaceName}.{procedureName} received an error \"{(Error)((ushort)interceptor.Result.Flags & 0xff)}\" from remote peer");
                        return method.ReturnType.GetDefault(); ;
                    }

                    // Decodes the return value and writes by-ref results into the caller's
                    // parameters array.
                    return ArgumentSerializer.DeserializeCallOut(method, interceptor.Result.Output, parameters);
                }
                else {

                    HandleError($"Procedure {interfaceName}.{procedureName} was cancelled");
                    return method.ReturnType.GetDefault();
                }
            }

            HandleError($"Procedure {interfaceName}.{procedureName} could not be found");
            return method.ReturnType.GetDefault();
        }

        private void ResolveInterface<T>() {
            GetProxyInterface(typeof(T), false);
        }

        /// <summary>
        /// Resolves the interface before creating the proxy, so the first call already has IDs. T
        /// must have an instance constructor, public or not, that takes this peer as its single
        /// argument.
        /// </summary>
        public T InstanciateProxy<T>() {

            ResolveInterface<T>();
            return (T) Activator.CreateInstance(typeof(T), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A pending task is published before resolving, so HandleCallMessage waits until the
        /// callee is stored. The finally block completes it even when resolution throws, so waiting
        /// calls are never held. A newer registration replaces the pending task, and later calls
        /// wait only on the newest one.
        /// </summary>
        public void RegisterCallee(object callee) {

            var registration = new TaskCompletionSource<bool>();
            calleeRegistration = registration.Task;
            try {
                // Passing true flags the interface as Implemented, which the server records in the
                // client's RegisteredInterfaces.
                var @interface = GetProxyInterface(callee.GetType(), true);
                callees.Set(@interface, callee);
            }
            finally {
                registration.SetResult(true);
            }
        }
    }
}
