/*
 * Plain data objects for replies from a PassPortal service: each result type pairs a Response flag
 * and a Message with its payload, such as a client, credential, folder or password array, or a
 * single password string. PassPortalPassword describes one stored entry without its secret value.
 * The parameterless constructors let each type be created empty and filled through its setters,
 * while the other constructors set every field at once.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class PassPortalAuthenticationResult
	{
		public int ClientId { get; set; }

		public string Message { get; set; }

		public bool Response { get; set; }

		public string Token { get; set; }

		public string UserId { get; set; }
	}

	public class PassPortalClientsResult
	{
		public PassPortalClient[] Clients { get; set; }

		public string Message { get; set; }

		public bool Response { get; set; }
	}

	public class PassPortalCredentialTypeResult
	{
		public PassPortalCredential[] Credentials { get; set; }

		public string Message { get; set; }

		public bool Response { get; set; }
	}

	public class PassPortalFoldersResult
	{
		public PassPortalFoldersResult(bool response, string message, PassPortalFolder[] folders)
		{
			this.Response = response;
			this.Message = message;
			this.Folders = folders;
		}

		public PassPortalFoldersResult()
		{
		}

		public PassPortalFolder[] Folders { get; set; }

		public string Message { get; set; }

		public bool Response { get; set; }
	}

	public class PassPortalPassword
	{
		public PassPortalPassword(string id, string username, string description, string clientId, string clientName, string credentialName, string folderId)
		{
			Id = id;
			ClientId = clientId;
			ClientName = clientName;
			Description = description;
			Username = username;
			CredentialName = credentialName;
			FolderID = folderId;
		}

		public PassPortalPassword()
		{
		}

		public string ClientId { get; set; }

		public string ClientName { get; set; }

		public string CredentialName { get; set; }

		public string Description { get; set; }

		public string FolderID { get; set; }

		public string Id { get; set; }

		public string Username { get; set; }

		/// <summary>
		/// True only when Id, ClientId, ClientName, Description and Username are all null or empty;
		/// CredentialName and FolderID are not checked, so an entry holding only a folder ID still
		/// counts as empty.
		/// </summary>
		public bool IsEmpty()
		{
			return string.IsNullOrEmpty(Id) && string.IsNullOrEmpty(ClientId) && string.IsNullOrEmpty(ClientName) && string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(Username);
		}

		/// <summary>
		/// Shows the description, which is null when the entry was made with the parameterless
		/// constructor and never filled.
		/// </summary>
		public override string ToString()
		{
			return Description;
		}
	}

	public class PassPortalPasswordResult
	{
		public PassPortalPasswordResult(bool response, string message, string password)
		{
			this.Response = response;
			this.Message = message;
			this.Password = password;
		}

		public PassPortalPasswordResult()
		{
		}

		public string Message { get; set; }

		public string Password { get; set; }

		public bool Response { get; set; }
	}

	public class PassPortalPasswordsResult
	{
		public string Message { get; set; }

		public PassPortalPassword[] Passwords { get; set; }

		public bool Response { get; set; }
	}
}
