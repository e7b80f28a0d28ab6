namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How an entry is to be opened.
    /// </summary>
    public class OpenConnectionParameter
    {
        public OpenConnectionParameter(OpenConnectionMode mode)
        {
            Mode = mode;
        }

        /// <summary>
        /// Whether the application is brought to the front once the session is open.
        /// </summary>
        public bool FocusApplication { get; set; } = true;

        /// <summary>
        /// Set when the entry is opened before the data source is loaded (a VPN opened to reach
        /// it), so nothing that needs the data source is done.
        /// </summary>
        public bool IsBeforeDataSourceLoad { get; set; }

        /// <summary>
        /// The entry to jump through, when the session is opened from a jump host.
        /// </summary>
        public Connection Jump { get; set; }

        public OpenConnectionMode Mode { get; set; }

        /// <summary>
        /// Whether opening many entries at once asks for confirmation first.
        /// </summary>
        public bool WarnOnMultipleOpen { get; set; } = true;

        public OpenConnectionParameter Clone()
        {
            return (OpenConnectionParameter)MemberwiseClone();
        }
    }
}
