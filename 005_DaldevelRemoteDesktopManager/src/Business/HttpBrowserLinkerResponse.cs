/*
 * Holds the reply to a browser-linker request as plain settable properties, along with the request
 * type it answers.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	using System.Collections.Generic;

	/// <summary>
	/// Browser Linker response
	/// </summary>
	public class HttpBrowserLinkerResponse
	{
		public HttpBrowserLinkerResponse(string request)
		{
			this.RequestType = request;
			// Entries and Capabilities start as empty objects, so callers can add to them without
			// a null check. Count is a separate value and is not derived from Entries.
			this.Entries = new List<HttpBrowserLinkerResponseEntry>();
			this.Capabilities = new HttpBrowserLinkerCapabilities();
		}

		public string AppName { get; set; }
		public HttpBrowserLinkerCapabilities Capabilities { get; set; }
		public int Count { get; set; }
		public List<HttpBrowserLinkerResponseEntry> Entries { get; set; }
		public string Error { get; set; }
		public string Id { get; set; }
		public string Message { get; set; }
		public string Nonce { get; set; }
		public string PublicKey { get; set; }
		public string RequestType { get; set; }
		public bool Success { get; set; }
		public string Verifier { get; set; }
		public string Version { get; set; }
	}
}
