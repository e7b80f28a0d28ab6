namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The client's add-on support as the business layer holds it (BusinessManager.AddOnService).
    /// </summary>
    public interface IBusinessAddOnService
    {
    }
}
