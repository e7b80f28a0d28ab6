using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// Whether an entry may be edited, and why not.
    /// </summary>
    public class CanEditResult
    {
        public CanEditResult(IEnumerable<Connection> deniedConnections, bool allConnectionNotVisible)
        {
            DeniedConnections = deniedConnections?.ToArray() ?? new Connection[0];
            AllConnectionNotVisible = allConnectionNotVisible;
        }

        /// <summary>
        /// False when some of the entries cannot even be seen by the user.
        /// </summary>
        public bool AllConnectionNotVisible { get; private set; }

        /// <summary>
        /// The entries the user sees but may not edit.
        /// </summary>
        public Connection[] DeniedConnections { get; private set; }

        public bool Result => DeniedConnections.Length == 0 && AllConnectionNotVisible;
    }
}
