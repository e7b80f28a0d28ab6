// Stands in for the PassPortal API client (the N-able Passportal password service). It is compiled
// into the program because it answers with the program's own PassPortal result types. The service
// is not here: every call answers as an unreachable server would (Response false, the connection
// failure as Message); no account, folder or password is invented. Only the calls the program makes.
using System.Net;

namespace Daldevel.RemoteDesktopManager.Business
{
	public static class PassPortalHelper
	{
		private static string Unreachable(string url)
		{
			return new WebException("Unable to connect to the remote server " + url, WebExceptionStatus.ConnectFailure).Message;
		}

		public static PassPortalAuthenticationResult GetAuthenticationToken(string url, string key, string secret)
		{
			return new PassPortalAuthenticationResult { Response = false, Message = Unreachable(url) };
		}

		public static PassPortalPasswordsResult GetAllPasswords(string url, string token)
		{
			return new PassPortalPasswordsResult { Response = false, Message = Unreachable(url), Passwords = new PassPortalPassword[0] };
		}

		public static PassPortalClientsResult GetClients(string url, string token, string userId)
		{
			return new PassPortalClientsResult { Response = false, Message = Unreachable(url), Clients = new PassPortalClient[0] };
		}

		public static PassPortalFoldersResult GetFolders(string url, string token)
		{
			return new PassPortalFoldersResult(false, Unreachable(url), new PassPortalFolder[0]);
		}

		public static PassPortalPasswordResult GetPassword(string url, string token, string passwordId)
		{
			return new PassPortalPasswordResult(false, Unreachable(url), null);
		}

		public static PassPortalRequestUserResult RequestUser(string url, string username, string password, string passphrase)
		{
			return new PassPortalRequestUserResult { Response = false, Message = Unreachable(url) };
		}
	}
}
