/*
 * Holds one CyberArk account's fields: its ids, device type, domain, folder, safe, name and user
 * name.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class CyberArkAccount
	{
		public string AccountID { get; set; }
		public string DeviceType { get; set; }
		public string Domain { get; set; }
		public string Folder { get; set; }
		public string Name { get; set; }
		public string PolicyID { get; set; }
		public string Safe { get; set; }
		public string Username { get; set; }
	}
}
