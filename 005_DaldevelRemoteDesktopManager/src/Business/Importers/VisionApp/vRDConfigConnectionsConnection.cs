using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.VisionApp
{
    /// <summary>
    /// A connection of a visionapp Remote Desktop configuration; its values are kept as the file writes them.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class vRDConfigConnectionsConnection
    {
        public int Id { get; set; }

        public string AuthenticationLevel { get; set; }

        public string AutoSize { get; set; }

        public string BitmapCaching { get; set; }

        public string ClipBoard { get; set; }

        public string ConnectionName { get; set; }

        public string ConnectionPlace { get; set; }

        public string Console { get; set; }

        public string DefaultProtocol { get; set; }

        public string Description { get; set; }

        public string DesktopBackground { get; set; }

        public string ICAColorDepth { get; set; }

        public string ICAEncryption { get; set; }

        public string KeyboardMode { get; set; }

        public string LocalDrives { get; set; }

        public string MACAddress { get; set; }

        public string MgmtBoardUrl { get; set; }

        public string Port { get; set; }

        public string Printer { get; set; }

        public string RDPColorDepth { get; set; }

        public string RemoteAudio { get; set; }

        public string SeparateResolutionX { get; set; }

        public string SeparateResolutionY { get; set; }

        public string Serial { get; set; }

        public string ServerName { get; set; }

        public string SmartCard { get; set; }

        public string SSHPort { get; set; }

        public string SSHPuTTYSession { get; set; }

        public string StartProgram { get; set; }

        public string TabResolutionX { get; set; }

        public string TabResolutionY { get; set; }

        public string TelnetPort { get; set; }

        public string TelnetPuTTYSession { get; set; }

        public string Themes { get; set; }

        public string TSGServerName { get; set; }

        public string VNCAutoSizeMode { get; set; }

        public string VNCPort { get; set; }

        public string VNCViewOnly { get; set; }

        public string WindowDrag { get; set; }

        public string WorkDir { get; set; }
    }
}
