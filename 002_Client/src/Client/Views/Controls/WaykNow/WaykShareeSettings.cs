/*
 * A settings bag read by WaykSharee for the target, credentials, auth method, Den use and display
 * options. Defaults are port 4489, quality mode 2, auth type 2, language "en" and a timeout of 20.
 * WaykSharee's Initialize picks its language from the current culture instead of Language.
 */
using System;

namespace Client.Views.Controls.WaykNow
{
	public class WaykShareeSettings
	{
		public string Hostname { get; set; }
		public int Port { get; set; } = 4489;
		public string Username { get; set; }
		public string Password { get; set; }
		public uint QualityMode { get; set; } = 2;
		public int AuthType { get; set; } = 2;
		public string Language { get; set; } = "en";
		public Uri Denuri { get; set; }
		public Guid? DenAuthContextId { get; set; }
		public bool UseWaykDen { get; set; }
		public int AuthTimeout { get; set; } = 20;
		public string RegistrationSerial { get; set; }
		public bool IsEnterpriseVersion { get; set; }
		public string FriendlyName { get; set; }
		public string FriendlyText { get; set; }
		public string Answer { get; set; }
		public string UniqueID { get; set; }
		public bool DisableWallpaper { get; set; }
		public bool DisableFullWindowDrag { get; set; }
		public bool DisableMenuAnimation { get; set; }
		public uint LoginSessionType { get; set; }
	}
}
