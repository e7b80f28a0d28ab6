namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// The answer to a PassPortal user sign-in: the API key and secret that buy an authentication
	/// token.
	/// </summary>
	public class PassPortalRequestUserResult
	{
		public string Key { get; set; }

		public string Message { get; set; }

		/// <summary>
		/// Response is the success flag; Message carries the server's text alongside it.
		/// </summary>
		public bool Response { get; set; }

		public string Secret { get; set; }
	}
}
