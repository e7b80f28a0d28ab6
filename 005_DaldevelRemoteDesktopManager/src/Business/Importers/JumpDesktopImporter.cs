/*
 * Imports remote-desktop entries from a zipped export whose entries are JSON objects, turning each
 * computer object into an RDP or VNC Connection placed in the main form's current group. Each
 * object is deserialized into one of the nested configuration classes. Computer objects drive the
 * loop, and the RD gateway or SSH server a computer references by UniqueId is found among the same
 * files with FindJSONStringByKeyValue and created as its own Connection on first use. Those helper
 * connections are remembered through ImportSource, so later computers sharing a gateway or SSH
 * server reuse the same one. The computer's reference is rewritten to that Connection's ID before
 * the VPN settings are filled, and when a computer references both kinds, the user chooses one.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public class JumpDesktopImporter
    {
        /// <summary>
        /// Fields shared by every exported object; UniqueId is the value that computers store in
        /// RDGatewayUniqueId and SshServerUniqueId.
        /// </summary>
        private class JumpDesktopBaseConfiguration
        {
            public string DisplayName { get; set; }

            public string UniqueId { get; set; }
        }

        /// <summary>
        /// Filled by JObject.ToObject from JSON keys matching the property names; any missing key
        /// leaves the default of 0, false or null. Only objects with TypeCode 1 are read into this
        /// type.
        /// </summary>
        private class JumpDesktopComputerConfiguration : JumpDesktopBaseConfiguration
        {
            public int AudioPlaybackCode { get; set; }

            public bool ClipboardRedirection { get; set; }

            public int ColorDepthCode { get; set; }

            public int ConnectionTypeCode { get; set; }

            public bool DisableServerEdit { get; set; }

            public string Domain { get; set; }

            /// <summary>
            /// Only each mapping's LocalPath is copied into the RDP settings.
            /// </summary>
            public JumpDesktopDriveMapping[] DriveMappings { get; set; }

            public int GestureProfileCode { get; set; }

            public bool HideMouseCircle { get; set; }

            public bool HideMousePointer { get; set; }

            public bool IgnoreCertificateErrors { get; set; }

            public bool KeyboardAutomaticLocaleDetection { get; set; }

            /// <summary>
            /// Compared as a number against each keyboard layout code parsed as hexadecimal.
            /// </summary>
            public int KeyboardLocaleId { get; set; }

            /// <summary>
            /// Only the first address is copied.
            /// </summary>
            public string[] MacAddresses { get; set; }

            public bool MatchScreenResolution { get; set; }

            public int MonitorCount { get; set; }

            public bool MouseCursorUpdates { get; set; }

            public int OSTypeCode { get; set; }

            /// <summary>
            /// 0 creates an RDP connection and 1 a VNC one; for any other code the computer itself
            /// is not imported.
            /// </summary>
            public int ProtocolTypeCode { get; set; }

            /// <summary>
            /// Holds the exported gateway id on input; Import overwrites it with the created
            /// gateway Connection's ID, or with null if no matching object exists.
            /// </summary>
            public string RDGatewayUniqueId { get; set; }

            public string RdpAlternateShellPath { get; set; }

            public string RdpAlternateShellWorkingDir { get; set; }

            public bool RdpConsoleSession { get; set; }

            public bool RdpDisableBitmapCaching { get; set; }

            public bool RdpDisableNLA { get; set; }

            public bool RdpDisableServerRedirection { get; set; }

            public bool RdpDriveRedirection { get; set; }

            /// <summary>
            /// Bits 0, 1, 2, 3 and 7 are read in the RDP branch of Import.
            /// </summary>
            public int RdpPerformanceFlags { get; set; }

            public bool RdpPrinterRedirection { get; set; }

            public bool RdpUseUnicodeKeyboard { get; set; }

            public int ResolutionHeight { get; set; }

            public int ResolutionWidth { get; set; }

            public string SshServerUniqueId { get; set; }

            public string SslCertificateFingerPrint { get; set; }

            public bool StartInFullscreen { get; set; }

            public bool SwapMouseButtons { get; set; }

            public string[] Tags { get; set; }

            public string TcpHostName { get; set; }

            public int TcpPort { get; set; }

            public bool UseAllMonitors { get; set; }

            public string Username { get; set; }
        }

        private class JumpDesktopDriveMapping : JumpDesktopBaseConfiguration
        {
            public bool Enabled { get; set; }

            public bool IsReadOnly { get; set; }

            public string LocalPath { get; set; }
        }

        /// <summary>
        /// Turned into a Gateway connection whose gateway host is TcpHostName and TcpPort joined by
        /// a colon.
        /// </summary>
        private class JumpDesktopRDGatewayConfiguration : JumpDesktopBaseConfiguration
        {
            public string Domain { get; set; }

            public string TcpHostName { get; set; }

            public int TcpPort { get; set; }

            public int TypeCode { get; set; }

            public string Username { get; set; }
        }

        /// <summary>
        /// Turned into a PuTTY SSH shell connection; AuthenticationTypeCode 1 means a private key
        /// file at PrivateSshKeyPath, and any other value means no key.
        /// </summary>
        private class JumpDesktopSSHServerConfiguration : JumpDesktopBaseConfiguration
        {
            public int AuthenticationTypeCode { get; set; }

            public string PrivateSshKeyPath { get; set; }

            public string PublicKey { get; set; }

            public string TcpHostName { get; set; }

            public int TcpPort { get; set; }

            public int TypeCode { get; set; }

            public string Username { get; set; }
        }

        public static Connection[] Import(string fileName)
        {
            // An empty name returns null before the archive is read.
            if (String.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // Holds gateway and SSH helper connections as well as computers, so its ImportSource
            // values double as the lookup for helpers already created.
            List<Connection> connection = new List<Connection>();

            // Empty archive entries are dropped before parsing; if nothing remains, or the archive
            // could not be read, the method returns null rather than an empty array.
            string[] jsonFiles = ZipHelper.GetZipFilesContent(fileName)?.Where(content => !string.IsNullOrEmpty(content)).ToArray();
            if (jsonFiles.IsNullOrEmpty())
            {
                return null;
            }

            // Read once, so every connection from this import, helpers included, goes into the
            // group that was current when the import began.
            var currentGroup = Kernel.UIService.FrmMain.CurrentGroup;
            foreach (string jsonString in jsonFiles)
            {
                JObject obj = null;
                try
                {
                    // Entries that are not valid JSON objects are skipped without stopping the
                    // import.
                    obj = JObject.Parse(jsonString);
                }
                catch (Exception)
                {
                    continue;
                }

                // Only objects with TypeCode 1 are imported directly; gateway and SSH objects are
                // reached through the ids that computers reference. An object without a TypeCode
                // is skipped.
                if (obj != null && (int?)obj.GetValue("TypeCode") == 1) //Computer Configuration
                {
                    JumpDesktopComputerConfiguration computer = obj.ToObject<JumpDesktopComputerConfiguration>();
                    // Computers without a display name are dropped before anything is created for
                    // them.
                    if (String.IsNullOrEmpty(computer.DisplayName))
                    {
                        continue;
                    }

                    bool hasGateway = false;
                    bool useGateway = false;
                    // With both references present the user picks one: Yes selects the gateway, No
                    // the SSH server, and Cancel skips the computer. hasGateway then marks that a
                    // choice was made, and useGateway records it.
                    if (computer.RDGatewayUniqueId != null && computer.SshServerUniqueId != null)
                    {
                        hasGateway = true;
                        switch (Kernel.UIService.ShowYesNoCancelMessage(null, String.Format(MsgResources.AnSSHServerAndAnRDGatewayHaveBeenFoundFor, computer.DisplayName), UIResources.lblGateway, UIResources.lblSSH, UIResources.butCancel, string.Empty))
                        {
                            case DialogResult.Cancel:
                                continue;
                            case DialogResult.Yes:
                                {
                                    useGateway = true;
                                }
                                break;
                            case DialogResult.No:
                                useGateway = false;
                                break;
                        }
                    }

                    // Runs for a sole gateway reference or when the user chose the gateway. A
                    // helper is reused when a Connection with the same ImportSource exists;
                    // otherwise the gateway object is searched for across all files.
                    if ((computer.RDGatewayUniqueId != null && !hasGateway) || (hasGateway && useGateway)) //Gateway
                    {
                        Connection[] tmpConnection = connection.Where(x => x.ImportSource == computer.RDGatewayUniqueId).ToArray();
                        if (tmpConnection.IsNullOrEmpty())
                        {
                            string gatewayString = FindJSONStringByKeyValue(jsonFiles, "UniqueId", computer.RDGatewayUniqueId);
                            if (gatewayString == null)
                            {
                                // Clearing the id makes the VPN step further down skip the gateway
                                // for this computer.
                                computer.RDGatewayUniqueId = null;
                            }
                            else
                            {
                                JumpDesktopRDGatewayConfiguration gateway = JObject.Parse(gatewayString).ToObject<JumpDesktopRDGatewayConfiguration>();
                                Connection conn = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.Gateway, true);
                                conn.Group = currentGroup;
                                conn.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.UseExplicitProfile;
                                conn.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.UseProfileOrUseLocalBypass;
                                conn.Name = gateway.DisplayName;
                                // e.g. TcpHostName "rdg" with TcpPort 443 gives "rdg:443"; a
                                // missing port gives ":0".
                                conn.RDP.GatewayHostname = gateway.TcpHostName + ":" + gateway.TcpPort;
                                // Recorded so the next computer with the same gateway id finds
                                // this connection instead of creating another.
                                conn.ImportSource = gateway.UniqueId;
                                connection.Add(conn);
                                // From here on the computer refers to the local Connection ID,
                                // which is what gets stored as ExistingGatewayID below.
                                computer.RDGatewayUniqueId = conn.ID.ToString();
                            }
                        }
                        else
                        {
                            computer.RDGatewayUniqueId = tmpConnection[0].ID.ToString();
                        }
                    }

                    // Mirrors the gateway step for a sole SSH reference or when the user chose
                    // SSH, including the reuse by ImportSource and the rewrite of the id.
                    if ((computer.SshServerUniqueId != null && !hasGateway) || (hasGateway && !useGateway)) //SSH
                    {
                        Connection[] tmpConnection = connection.Where(x => x.ImportSource == computer.SshServerUniqueId).ToArray();
                        if (tmpConnection.IsNullOrEmpty())
                        {
                            string sshString = FindJSONStringByKeyValue(jsonFiles, "UniqueId", computer.SshServerUniqueId);
                            if (sshString == null)
                            {
                                computer.SshServerUniqueId = null;
                            }
                            else
                            {
                                JumpDesktopSSHServerConfiguration ssh = JObject.Parse(sshString).ToObject<JumpDesktopSSHServerConfiguration>();
                                Connection conn = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.SSHShell, true);
                                conn.Group = currentGroup;
                                conn.SubMode = (int)PuttySubMode.Shell;
                                conn.Name = ssh.DisplayName;
                                conn.Host = ssh.TcpHostName;
                                conn.Putty.Port = ssh.TcpPort;
                                conn.Putty.LoginName = ssh.Username;
                                // Code 1 selects a key file; every other code leaves PuTTY without
                                // a private key.
                                if (ssh.AuthenticationTypeCode == 1)
                                {
                                    conn.Putty.PrivateKeyType = PrivateKeyType.File;
                                    conn.Putty.PrivateKeyFileName = ssh.PrivateSshKeyPath;
                                }
                                else
                                {
                                    conn.Putty.PrivateKeyType = PrivateKeyType.None;
                                }
                                connection.Add(conn);
                                computer.SshServerUniqueId = conn.ID.ToString();
                            }
                        }
                        else
                        {
                            computer.SshServerUniqueId = tmpConnection[0].ID.ToString();
                        }
                    }

                    Connection connect = null;
                    // Only protocol codes 0 and 1 yield a connection; for any other code connect
                    // stays null and the computer is skipped, while helpers created above stay in
                    // the result.
                    switch (computer.ProtocolTypeCode)
                    {
                        case 0: //Connection type is RDP
                            {
                                connect = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, true);
                            }
                            break;
                        case 1://Connection type is VNC
                            {
                                connect = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.VNC, true);
                            }
                            break;
                    }

                    if (connect != null)
                    {
                        connect.Group = currentGroup;
                        if (connect.ConnectionType == ConnectionType.RDPConfigured)
                        {
                            // Audio codes 0, 1 and 2 map to client, server and off; other codes
                            // keep the instance's default.
                            switch (computer.AudioPlaybackCode)
                            {
                                case 0:
                                    {
                                        connect.SoundHook = SoundHook.Client;
                                    }
                                    break;
                                case 1:
                                    {
                                        connect.SoundHook = SoundHook.Server;
                                    }
                                    break;
                                case 2:
                                    {
                                        connect.SoundHook = SoundHook.Off;
                                    }
                                    break;
                            }
                            connect.UsesClipboard = computer.ClipboardRedirection;
                            // Only codes 0, 2, 3 and 6 are mapped for RDP; other codes keep the
                            // default depth.
                            switch (computer.ColorDepthCode)
                            {
                                case 0:
                                    {
                                        connect.ScreenColor = ScreenColor.NoColor;
                                    }
                                    break;
                                case 2:
                                    {
                                        connect.ScreenColor = ScreenColor._8bits;
                                    }
                                    break;
                                case 3:
                                    {
                                        connect.ScreenColor = ScreenColor._15bits;
                                    }
                                    break;
                                case 6:
                                    {
                                        connect.ScreenColor = ScreenColor._24bits;
                                    }
                                    break;
                            }
                            connect.RDP.Domain = computer.Domain;
                            connect.RDP.UserName = computer.Username;
                            if (!computer.DriveMappings.IsNullOrEmpty())
                            {
                                connect.RDP.RedirectedDrivesMac = computer.DriveMappings.Select(x => x.LocalPath).ToArray();
                            }
                            if (computer.IgnoreCertificateErrors)
                            {
                                connect.AuthentificationLevel = AuthentificationLevel.ConnectAndDontWarnMe;
                            }
                            if (computer.KeyboardAutomaticLocaleDetection)
                            {
                                // This cleared layout is replaced by the lookup below whenever a
                                // matching row exists.
                                connect.RDP.KeyboardLayoutStr = string.Empty;
                            }
                            // LayoutCode strings are parsed as hexadecimal and compared with
                            // KeyboardLocaleId; e.g. "00000409" parses to 1033, so a locale id of
                            // 1033 selects that row and its code string is stored. With no match
                            // the layout keeps its previous value.
                            var row = Kernel.RDPService.GetKeyboardLayoutDataTable().Rows.Where(y => Convert.ToInt32((string)y["LayoutCode"], 16) == computer.KeyboardLocaleId).FirstOrDefault();
                            if (row != null)
                            {
                                connect.RDP.KeyboardLayoutStr = (string)row["LayoutCode"];
                            }
                            // Screen size is chosen here, but StartInFullscreen further down can
                            // replace it with ToggleScreenSize.
                            if (!computer.MatchScreenResolution)
                            {
                                connect.ScreenSize = ScreenSize.Custom;
                            }
                            else
                            {
                                connect.ScreenSize = ScreenSize.Automatic;
                            }
                            connect.AlternateShell = computer.RdpAlternateShellPath;
                            connect.ShellWorkingDirectory = computer.RdpAlternateShellWorkingDir;
                            connect.Console = computer.RdpConsoleSession;
                            connect.DisableBitmapCache = computer.RdpDisableBitmapCaching;
                            connect.RDP.NetworkLevelAuthentication = !computer.RdpDisableNLA;
                            // Turns off several redirections at once; UsesPrinters is assigned
                            // again from RdpPrinterRedirection afterwards, so for printers that
                            // later value is what remains.
                            if (computer.RdpDisableServerRedirection)
                            {
                                connect.UsesPrinters = false;
                                connect.UsesClipboard = false;
                                connect.UsesSerialPorts = false;
                                connect.UsesSmartDevices = false;
                            }
                            connect.RDP.RedirectDrivesMac = computer.RdpDriveRedirection;
                            // Each test isolates one bit of the flags. Flags 11 (binary 1011) set
                            // bits 0, 1 and 3, disabling wallpaper, full-window drag and themes
                            // but not menu animations, and bit 7 turns font smoothing on. Bit 0 is
                            // compared with 1, which equals 1 << 0.
                            if ((computer.RdpPerformanceFlags & (1 << 0)) == 1)
                            {
                                connect.DisableWallpaper = true;
                            }
                            if ((computer.RdpPerformanceFlags & (1 << 1)) == (1 << 1))
                            {
                                connect.DisableFullWindowDrag = true;
                            }
                            if ((computer.RdpPerformanceFlags & (1 << 2)) == (1 << 2))
                            {
                                connect.DisableMenuAnims = true;
                            }
                            if ((computer.RdpPerformanceFlags & (1 << 3)) == (1 << 3))
                            {
                                connect.DisableThemes = true;
                            }
                            if ((computer.RdpPerformanceFlags & (1 << 7)) == (1 << 7))
                            {
                                connect.FontSmoothing = true;
                            }
                            connect.UsesPrinters = computer.RdpPrinterRedirection;
                            // The custom size is copied even when the screen size is Automatic.
                            connect.RDP.CustomHeight = computer.ResolutionHeight;
                            connect.RDP.CustomWidth = computer.ResolutionWidth;
                            // Applied last among the screen settings, so it overrides the Custom
                            // or Automatic choice above.
                            if (computer.StartInFullscreen)
                            {
                                connect.ScreenSize = ScreenSize.ToggleScreenSize;
                            }
                            connect.RDP.MultiMonitors = computer.UseAllMonitors;
                        }
                        else
                        {
                            // VNC color codes: 0 is no color, 4 and 5 are 24 bits, and anything
                            // else falls to 8 bits.
                            connect.VNC.DisableClipboard = !computer.ClipboardRedirection;
                            switch (computer.ColorDepthCode)
                            {
                                case 0:
                                    {
                                        connect.VNC.ScreenColorDepth = VNCColorDepth.NoColor;
                                    }
                                    break;
                                case 4:
                                case 5:
                                    {
                                        connect.VNC.ScreenColorDepth = VNCColorDepth._24bits;
                                    }
                                    break;
                                default:
                                    {
                                        connect.VNC.ScreenColorDepth = VNCColorDepth._8bits;
                                    }
                                    break;
                            }
                            connect.VNC.MsDomain = computer.Domain;
                            connect.VNC.Scaled = computer.MatchScreenResolution;
                            connect.VNC.Host = computer.TcpHostName;
                            connect.VNC.MsUser = computer.Username;
                        }
                        connect.Name = computer.DisplayName;
                        // Host and port are joined with a colon, e.g. "srv" and 3389 give
                        // "srv:3389"; a missing port gives port 0.
                        connect.Url = computer.TcpHostName + ":" + computer.TcpPort;
                        if (!computer.MacAddresses.IsNullOrEmpty())
                        {
                            connect.MetaInformation.MAC = computer.MacAddresses[0];
                        }
                        // The extra null check covers a chosen gateway whose object was not found.
                        // Both ids being non-null always sets hasGateway, so at most one of these
                        // two VPN blocks runs per computer.
                        if ((computer.RDGatewayUniqueId != null && !hasGateway) || (hasGateway && useGateway && computer.RDGatewayUniqueId != null)) //Gateway
                        {
                            connect.VPN.Mode = VPNMode.Custom;
                            connect.VPN.Application = VPNApplication.RDP_Gateway;
                            connect.VPN.ExistingGatewayID = computer.RDGatewayUniqueId;
                        }
                        if ((computer.SshServerUniqueId != null && !hasGateway) || (hasGateway && !useGateway && computer.SshServerUniqueId != null)) //SSH
                        {
                            connect.VPN.Mode = VPNMode.Custom;
                            connect.VPN.Application = VPNApplication.PuTTY;
                            connect.VPN.ExistingSessionID = computer.SshServerUniqueId;
                        }
                        // Tags are joined with ", ", e.g. ["prod","web"] becomes "prod, web".
                        if (!computer.Tags.IsNullOrEmpty())
                        {
                            string keywords = string.Empty;
                            foreach (string tag in computer.Tags)
                            {
                                if (!string.IsNullOrEmpty(keywords))
                                {
                                    keywords += ", ";
                                }
                                keywords += tag;
                            }
                            connect.MetaInformation.Keywords = keywords;
                        }
                        connection.Add(connect);
                    }
                }
            }

            // Returns an empty array, not null, when the archive held readable entries but no
            // importable computer.
            return connection.ToArray();
        }

        /// <summary>
        /// Returns the raw text of the first JSON object whose top-level key, read as a string,
        /// equals value, or null if none does; unparsable entries are skipped. Each call parses the
        /// files again, so a lookup costs one parse per file.
        /// </summary>
        private static string FindJSONStringByKeyValue(string[] jsonStrings, string key, string value)
        {
            foreach (string jsonString in jsonStrings)
            {
                JObject obj = null;
                try
                {
                    obj = JObject.Parse(jsonString);
                }
                catch (Exception)
                {
                    continue;
                }

                if (obj != null && (string)obj.GetValue(key) == value)
                {
                    return jsonString;
                }
            }

            return null;
        }
    }
}
