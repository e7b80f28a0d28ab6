// Stands in for the PassPortal API client (the N-able Passportal password service). It is compiled
// into the program because it answers with the program's own PassPortal result types. The service
// is not here: its accounts live in the local "passportal" data (see Stubs.LocalData): [{ "Url",
// "Username", "Password", "Clients": [{ "Id", "Name" }], "Folders": [{ "ClientId", "Id", "Name",
// "ParentId" }], "Passwords": [{ "Id", "Username", "Description", "ClientId", "ClientName",
// "CredentialName", "FolderID", "Password" }] }]. A wrong user name or password is refused; the key
// and token it hands out name the account. Only the calls the program makes.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.RemoteDesktopManager.Business
{
	public static class PassPortalHelper
	{
		private const string Refused = "Invalid username or password.";

		private static JObject FindAccount(string url, string username, string password = null)
		{
			return LocalData.Read("passportal").OfType<JObject>().FirstOrDefault(a =>
				string.Equals(((string)a["Url"])?.TrimEnd('/'), url?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase) &&
				string.Equals((string)a["Username"], username, StringComparison.OrdinalIgnoreCase) &&
				(password == null || (string)a["Password"] == password));
		}

		private static T[] Items<T>(JObject account, string name)
		{
			return (account?[name] as JArray ?? new JArray()).ToObject<T[]>();
		}

		public static PassPortalAuthenticationResult GetAuthenticationToken(string url, string key, string secret)
		{
			var account = key == null ? null : FindAccount(url, key, secret);
			return account == null
				? new PassPortalAuthenticationResult { Response = false, Message = Refused }
				: new PassPortalAuthenticationResult { Response = true, Token = key, UserId = key };
		}

		public static PassPortalPasswordsResult GetAllPasswords(string url, string token)
		{
			var account = FindAccount(url, token);
			return new PassPortalPasswordsResult { Response = account != null, Message = account == null ? Refused : null, Passwords = Items<PassPortalPassword>(account, "Passwords") };
		}

		public static PassPortalClientsResult GetClients(string url, string token, string userId)
		{
			var account = FindAccount(url, token);
			return new PassPortalClientsResult { Response = account != null, Message = account == null ? Refused : null, Clients = Items<PassPortalClient>(account, "Clients") };
		}

		public static PassPortalFoldersResult GetFolders(string url, string token)
		{
			var account = FindAccount(url, token);
			return new PassPortalFoldersResult(account != null, account == null ? Refused : null, Items<PassPortalFolder>(account, "Folders"));
		}

		public static PassPortalPasswordResult GetPassword(string url, string token, string passwordId)
		{
			var item = (FindAccount(url, token)?["Passwords"] as JArray)?.OfType<JObject>().FirstOrDefault(p => (string)p["Id"] == passwordId);
			return item == null ? new PassPortalPasswordResult(false, "Password " + passwordId + " was not found.", null) : new PassPortalPasswordResult(true, null, (string)item["Password"]);
		}

		public static PassPortalRequestUserResult RequestUser(string url, string username, string password, string passphrase)
		{
			return FindAccount(url, username, password ?? string.Empty) == null
				? new PassPortalRequestUserResult { Response = false, Message = Refused }
				: new PassPortalRequestUserResult { Response = true, Key = username, Secret = password };
		}
	}
}
