namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The link between the application and its browser extensions.
    /// </summary>
    public interface IHttpBrowserLinker
    {
    }
}
