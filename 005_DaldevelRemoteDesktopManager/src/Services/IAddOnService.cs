/*
 * Add-ons are addressed by a string ID: the ID maps to a name, a connection can be checked for a
 * missing add-on, and Encrypt and Decrypt each take the ID next to the string.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Client;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IAddOnService : IService
    {
        string AddOnName(string addOnID);
        string Decrypt(string encryptedValue, string addOnID);
        string Encrypt(string value, string addOnID);
        bool IsMissingAddOn(Connection connection);
    }
}
