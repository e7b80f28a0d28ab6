using Daldevel.Rpc.Proxy;
using System;
using System.Reflection;

namespace Daldevel.NativeSessions
{
    /// <summary>
    /// The sandboxed RDP program's side of <see cref="IRDPServerProxy"/>: each call goes over the RPC
    /// link to the <see cref="RDPServerProxy"/> of the session that started it.
    /// </summary>
    public class RDPServerProxyImplementation : IRDPServerProxy
    {
        private readonly IProxyCallbackHandler handler;

        public RDPServerProxyImplementation(IProxyCallbackHandler handler)
        {
            this.handler = handler;
        }

        private object Call(string name, MethodBase method, params object[] parameters)
        {
            return handler.HandleProxyCallback("IRDPServerProxy", name, parameters, method);
        }

        public bool OnAuthentication(ref string username, ref string password, ref string domain)
        {
            object[] parameters = new object[] { username, password, domain };
            var result = (bool)Call("OnAuthentication", MethodBase.GetCurrentMethod(), parameters);
            username = (string)parameters[0];
            password = (string)parameters[1];
            domain = (string)parameters[2];
            return result;
        }

        public void OnDisconnectionCompleted() => Call("OnDisconnectionCompleted", MethodBase.GetCurrentMethod());

        public void OnRegionUpdated(int x, int y, int width, int height) => Call("OnRegionUpdated", MethodBase.GetCurrentMethod(), x, y, width, height);

        public void OnDesktopSizeChanged(int width, int height) => Call("OnDesktopSizeChanged", MethodBase.GetCurrentMethod(), width, height);

        public void OnErrorCodeReceived(int code) => Call("OnErrorCodeReceived", MethodBase.GetCurrentMethod(), code);

        public void OnServerClipboard(string text) => Call("OnServerClipboard", MethodBase.GetCurrentMethod(), text);

        public void OnNewCursor(uint id, long data, int x, int y, int w, int h, int hotX, int hotY) => Call("OnNewCursor", MethodBase.GetCurrentMethod(), id, data, x, y, w, h, hotX, hotY);

        public Int64 OnFreeCursor(uint id) => (Int64)Call("OnFreeCursor", MethodBase.GetCurrentMethod(), id);

        public void OnSetCursor(uint id) => Call("OnSetCursor", MethodBase.GetCurrentMethod(), id);

        public void OnDefaultCursor() => Call("OnDefaultCursor", MethodBase.GetCurrentMethod());
    }
}
