/*
 * Gives names to specific integer disconnect and error codes; values are sparse, so an unlisted
 * integer casts to an unnamed value.
 */
namespace Daldevel.NativeSessions.Enums
{
	public enum RDPErrorCodes
	{
		RpcInitiatedDisconnect = 1,
		RpcInitiatedLogoff = 2,
		IdleTimeout = 3,
		DisconnectedByOtherConnection = 5,
		RpcInitiatedDisconnectByUser = 11,
		LogoffByUser = 12,
		ConnectionFailed = 131078,
		ClientTerminated = 464367618,
		TLSConnectionFailed = 131080,
		GraphicsSubsystemFailed = 4399
	}
}
