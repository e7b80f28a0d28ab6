namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A device enrolled in Duo for a user: its id, the name shown to choose it, and what it can do.
    /// </summary>
    public class DuoDevice
    {
        public DuoCapability[] Capabilities { get; set; }

        public string Device { get; set; }

        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName ?? Device;
        }
    }
}
