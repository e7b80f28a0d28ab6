/*
 * Fetches the current Hub user for the vault in Parent.ID and sets IsAdministrator on the result,
 * so callers of GetUser always see administrator rights in private mode.
 */
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPrivateSecuritySubDataSource : HubSecuritySubDataSource
    {
        public override UserEntity GetUser()
        {
            try
            {
                var user = DaldevelHubDataSourceManager.GetCurrentUser(Parent.ID);
                // When we're using the HubPrivateDataSource, we don't have access to tenant admin endpoints so we shortcut.
                user.UserSecurity.IsAdministrator = true;
                return user;
            }
            catch (ApiException e)
            {
                HandleApiException(e);
                // Callers get null on an API error, so any code that reads UserAccount from the
                // result must check for null.
                return null;
            }
        }

        private void HandleApiException(ApiException e)
        {
            var handler = Parent as IHubApiExceptionHandler;
            handler?.HandleApiException(e);
        }
    }
}
