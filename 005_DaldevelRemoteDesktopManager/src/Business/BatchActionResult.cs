/*
 * Outcome of a batch action for one connection: its id, a status and a message.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class BatchActionResult
	{
		public Guid ConnectionId { get; set; }
		public BatchActionResultStatus Status { get; set; }
		public string Message { get; set; }
	}
}
