/*
 * Shared input for batch actions: the connections to process and the one currently being handled.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class BatchActionParameter
	{
		/// <summary>
		/// Starts as an empty list, but the setter can replace it with any list, including null.
		/// </summary>
		private List<Connection> connections = new List<Connection>();
		public List<Connection> Connections { get { return connections; } set { connections = value; } }
		public Connection CurrentConnection { get; set; }

	}
}
