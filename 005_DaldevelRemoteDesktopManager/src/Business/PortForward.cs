using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A port forwarded through a terminal session: source and destination with their ports.
    /// </summary>
    public class PortForward
    {
        public PortForward()
        {
        }

        public PortForward(string source, int sourcePort, string destination, int destinationPort, PortForwardMode mode, string description)
        {
            Source = source;
            SourcePort = sourcePort;
            Destination = destination;
            DestinationPort = destinationPort;
            Mode = mode;
            Description = description;
        }

        public string Description { get; set; }

        public string Destination { get; set; }

        public int DestinationPort { get; set; }

        public PortForwardMode Mode { get; set; }

        public string Source { get; set; }

        public int SourcePort { get; set; }
    }
}
