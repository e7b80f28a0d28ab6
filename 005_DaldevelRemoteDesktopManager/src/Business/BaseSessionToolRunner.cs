/*
 * Defines the contract for tools that act on a session: Execute receives the tool entry first and
 * the target session entry second.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class BaseSessionToolRunner
    {
        public abstract ToolExecuteResult Execute(Connection sessionToolConnection, Connection session);
    }
}
