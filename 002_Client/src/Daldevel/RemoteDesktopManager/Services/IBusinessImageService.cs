using Daldevel.RemoteDesktopManager.Business;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessImageService
    {
        Image GetLargeImage(Connection connection);
        Image GetRepositoryPrivateVaultImage(int size);
    }
}
