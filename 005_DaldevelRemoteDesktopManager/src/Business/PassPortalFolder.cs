namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A password folder of a PassPortal client; ParentId is empty at the client's top level.
	/// </summary>
	public class PassPortalFolder
	{
		public string ClientId { get; set; }

		public string Id { get; set; }

		public string Name { get; set; }

		public string ParentId { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
