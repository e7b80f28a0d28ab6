namespace Daldevel.RemoteDesktopManager.Business
{
	using Newtonsoft.Json;

	/// <summary>
	/// Browser Linker capabilities
	/// </summary>
	public class HttpBrowserLinkerCapabilities
	{
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
		public bool PrivateVaultSupported { get; set; }
	}

	/// <summary>
	/// Browser Linker request
	/// </summary>
	public class HttpBrowserLinkerRequest
	{
		public const string ASSOCIATE = "associate";
		public const string CHANGE_PUBLIC_KEYS = "change-public-keys";
		public const string GET_ALL_LOGINS = "get-all-logins";
		public const string GET_CREDENTIALS = "get-credentials";
		public const string GET_LOGINS = "get-logins";
		public const string GET_LOGINS_COUNT = "get-logins-count";
		public const string GET_WEBLOGINS = "get-weblogins";
		public const string SET_CREDENTIALS_LOG = "set-credentials-log";
		public const string SET_LOGIN = "set-login";
		public const string TEST_ASSOCIATE = "test-associate";

		public string ApplicationKey { get; set; }
		public string DestinationGroup { get; set; }
		public string Id { get; set; }
		public string ImageBytes { get; set; }
		public string Key { get; set; }
		public string Login { get; set; }
		public string LoginId { get; set; }
		public string Message { get; set; }
		public string Name { get; set; }
		public string Nonce { get; set; }
		public string Password { get; set; }
		public bool PrivateVault { get; set; }
		public byte[] PublicKey { get; set; }
		public string PublicKeyString { get; set; }
		public string Realm { get; set; }
		public string RequestType { get; set; }
		public string SubmitUrl { get; set; }
		public string Url { get; set; }
		public string Uuid { get; set; }
		public string Verifier { get; set; }
	}
}
