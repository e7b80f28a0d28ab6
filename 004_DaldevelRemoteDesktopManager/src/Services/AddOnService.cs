using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Add-on service. It forwards every call to the static AddOnManager.
    /// </summary>
    public class AddOnService : IAddOnService
    {
        public string ServiceName => "AddOnService";

        public string AddOnName(string addOnID)
        {
            return AddOnManager.AddOnName(addOnID);
        }

        public string Decrypt(string encryptedValue, string addOnID)
        {
            return AddOnManager.Decrypt(encryptedValue, addOnID);
        }

        public string Encrypt(string value, string addOnID)
        {
            return AddOnManager.Encrypt(value, addOnID);
        }

        public bool IsMissingAddOn(Connection connection)
        {
            return AddOnManager.IsMissingAddOn(connection);
        }
    }
}
