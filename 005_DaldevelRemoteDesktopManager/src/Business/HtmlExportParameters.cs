/*
 * Groups the options for an HTML export, including appearance, mode, an optional password and
 * flags for what gets included. Only IncludeConnectionPassword starts true.
 */
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class HtmlExportParameters
	{
		public HtmlExportParameters()
		{
			IncludeConnectionPassword = true;
		}

		public bool AllowUnencryptedPassword { get; set; }

		public HtmlExportAppearance Appearance { get; set; }

		public bool IncludeConnectionPassword { get; set; }

		public HtmlExportMode Mode { get; set; }

		public SecureString Password { get; set; }

		public bool ShowState { get; set; }
	}
}
