/*
 * Holds the e-mail, company name and details of an error record, each starting as an empty string.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class SentErrorInfo
	{
		public SentErrorInfo()
		{
			Email = string.Empty;
			CompanyName = string.Empty;
			Details = string.Empty;
		}

		public string Email { get; set; }

		public string CompanyName { get; set; }

		public string Details { get; set; }
	}
}
