/*
 * Reports back from a connection editor whether anything was edited.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionEditorResult : IConnectionEditorResult
    {
        public bool Edited { get; set; }
    }
}
