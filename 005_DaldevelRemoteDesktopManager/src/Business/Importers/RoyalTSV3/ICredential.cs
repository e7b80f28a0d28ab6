/*
 * Holds an imported credential's id, name, password and user name as settable strings.
 */
namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV3
{
    public interface ICredential
    {
        string CredentialId { get; set; }     
        string CredentialName { get; set; }
        string CredentialPassword { get; set; }
        string CredentialUsername { get; set; }
    }
}
