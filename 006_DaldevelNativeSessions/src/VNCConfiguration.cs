/*
 * Holds the settings for one VNC session as plain settable properties with no validation or
 * defaults of their own, so unset numbers are zero and unset references are null.
 */
using System.Security;
using System.Text;

namespace Daldevel.NativeSessions
{
	public class VNCConfiguration
	{
		public uint AuthenticationType { get; set; }
		public bool DisableClipboard { get; set; }
		public Encoding Encoding { get; set; }
		public string Host { get; set; }
		public bool IsAppleRemoteDesktop { get; set; }
		public SecureString Password { get; set; }
		public int Port { get; set; }
		public uint Quality { get; set; }
		public SessionSelectRequestType SessionSelectRequestType { get; set; }
		public string Username { get; set; }
		public bool ViewOnly { get; set; }
		public bool EmulateMiddleMouseButton { get; set; }
		public bool InvertedMouseButtons { get; set; }
		/// <summary>
		/// The four key replacement values are raw unsigned numbers; nothing here maps or checks
		/// them.
		/// </summary>
		public uint AltKeyReplacement { get; set; }
		public uint CtrlKeyReplacement { get; set; }
		public uint ShiftKeyReplacement { get; set; }
		public uint WindowsKeyReplacement { get; set; }
		public string ProxyHostName { get; set; }
		public bool TrackMouseMovement{ get; set; }
		public Daldevel.RemoteDesktopManager.VNCSelectDisplayMode DisplayMode { get; set; }
		public int SelectDisplayIndex { get; set; }
	}
}
