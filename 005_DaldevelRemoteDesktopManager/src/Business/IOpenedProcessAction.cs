namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An action an entry type offers on the process of an opened external session.
    /// </summary>
    public interface IOpenedProcessAction
    {
    }
}
