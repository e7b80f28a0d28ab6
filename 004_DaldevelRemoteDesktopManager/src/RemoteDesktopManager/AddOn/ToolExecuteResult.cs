using System.Diagnostics;

namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// What running a session tool started.
    /// </summary>
    public class ToolExecuteResult
    {
        public ToolExecuteResult(Process process)
        {
            Process = process;
        }

        public Process Process { get; }
    }
}
