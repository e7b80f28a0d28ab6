/*
 * Parameters for a batch conversion to PuTTY, adding the target connection type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class BatchActionConvertDaldevelTerminalToPuttyParameter : BatchActionParameter
	{
		public BatchActionPuttyRebexConnectionType ConnectionType { get; set; }
	}
}
