namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A port knock sequence to send to a host (before opening or after closing an entry).
    /// </summary>
    public class PortKnockInfo
    {
        public string Host { get; set; }

        /// <summary>
        /// Milliseconds between knocks.
        /// </summary>
        public int Interval { get; set; }

        public PortKnock[] Knocks { get; set; }

        public InternetProtocol Protocol { get; set; }

        public int VerboseLevel { get; set; }
    }
}
