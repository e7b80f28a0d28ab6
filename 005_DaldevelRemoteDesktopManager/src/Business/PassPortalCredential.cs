namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A credential type as Passportal lists it; read as the service sends it.
	/// </summary>
	public class PassPortalCredential
	{
	}
}
