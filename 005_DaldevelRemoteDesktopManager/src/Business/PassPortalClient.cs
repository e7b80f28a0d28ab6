namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A client (customer) of the PassPortal organization; folders and passwords belong to one.
	/// </summary>
	public class PassPortalClient
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
