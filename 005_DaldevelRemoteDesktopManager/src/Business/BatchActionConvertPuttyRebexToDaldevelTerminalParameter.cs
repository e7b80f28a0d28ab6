/*
 * Parameters for a batch conversion to Daldevel Terminal, adding the target connection type.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
	public class BatchActionConvertPuttyRebexToDaldevelTerminalParameter : BatchActionParameter
    {
		public BatchActionDaldevelTerminalConnectionType ConnectionType { get; set; }
	}
}
