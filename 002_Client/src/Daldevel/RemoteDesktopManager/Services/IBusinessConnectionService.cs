using System;
using Daldevel.RemoteDesktopManager.Business;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessConnectionService
    {
        Connection FindConnection(Guid? id);
        CredentialInfo GetCredentialResolved(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination);
        string GetHostPassword(Connection connection, bool resolving = true);
    }
}
