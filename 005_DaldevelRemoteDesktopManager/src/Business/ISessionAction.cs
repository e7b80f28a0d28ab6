namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An action an entry type offers on an opened session.
    /// </summary>
    public interface ISessionAction
    {
    }
}
