namespace Daldevel.RemoteDesktopManager.Data.Plugin
{
    /// <summary>
    /// An open source library the application uses, and its licence, as listed in the about box.
    /// </summary>
    public class OpenSourceLicense
    {
        public string LicenseFileName { get; set; }

        public string LicenseName { get; set; }

        public string Name { get; set; }

        public string SourceLink { get; set; }

        public string Version { get; set; }

        public string Website { get; set; }
    }
}
