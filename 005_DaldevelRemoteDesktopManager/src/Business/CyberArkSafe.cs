/*
 * A CyberArk safe with a name and a description.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class CyberArkSafe
    {
		public string Description { get; set; }
		public string SafeName { get; set; }

		/// <summary>
		/// Returns SafeName wherever the object is turned into text.
		/// </summary>
		public override string ToString()
		{
			return SafeName;
		}
	}
}
