namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessLocalizationService
    {
        string GetYesNo(bool value);
    }
}
