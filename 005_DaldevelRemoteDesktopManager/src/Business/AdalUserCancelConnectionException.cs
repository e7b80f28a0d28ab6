/*
 * Marks a connection that was cancelled in the ADAL sign-in flow.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class AdalUserCancelConnectionException : UserCancelConnectionException
    {
	}
}
