/*
 * Forwards account-name, password and stored-token lookups to the static PMProManager with no
 * added logic. Each method returns exactly what the manager returns for the connection or token it
 * is given.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class PMProService : IPMProService
    {
        public string ServiceName
        {
            get
            {
                return "PMProService";
            }
        }

        public string GetAccountName(CredentialsConnection connection)
        {
            return PMProManager.GetAccountName(connection);
        }

        public string GetPassword(CredentialsConnection connection)
        {
            return PMProManager.GetPassword(connection);
        }

        public string ResolveLocalToken(string storedToken)
        {
            return PMProManager.ResolveLocalToken(storedToken);
        }
    }
}
