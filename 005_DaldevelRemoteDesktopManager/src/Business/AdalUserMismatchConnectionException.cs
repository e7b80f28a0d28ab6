/*
 * An ADAL cancellation that also carries the requested and the returned user names.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class AdalUserMismatchConnectionException : AdalUserCancelConnectionException
    {
		public string RequestedUser { get; private set; }
		public string ReturnedUser { get; private set; }
	}
}
