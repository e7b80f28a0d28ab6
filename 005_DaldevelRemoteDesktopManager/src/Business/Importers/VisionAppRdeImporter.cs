/*
 * Reads a saved remote-session export file and turns its entries into Connection objects. Import
 * deserializes an outer SettingsData wrapper, then the XmlDataStruct text held in its Data
 * property. It keeps only base items whose node type marks them as a connection or a credential,
 * and for each one Base64-decodes the XML property blobs that share its item id. Those decoded
 * strings go first to SetCredential, GetConnectionProtocol and GetConnectionHost, then are scanned
 * again to copy per-protocol settings onto the connection. GetParentItem rebuilds each item's
 * folder path for the Group field, and the failure cases the code checks for return an empty array
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Daldevel.RemoteDesktopManager.Business.Importers.VisionApp;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Types;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    /// <summary>
    /// Imports the remote desktop session list of VisionApp
    /// </summary>
    public static class VisionAppRdeImporter
    {
        /// <summary>
        /// The two root ids end the parent walk in GetParentItem, and ids are upper-cased before
        /// being compared with these constants, so every constant here must stay in upper case or
        /// nothing will ever match it.
        /// </summary>
        public const string CONNECTION_ROOT_ID = "A49EC8A7-829D-4F7B-93CC-45212E2C2A0C";
        public const string CREDENTIAL_ROOT_ID = "16C28A47-16AD-42B9-85BA-9DE886E1A1C9";
        public const string CONNECTION_FOLDER_ID = "09EDDA48-3DD6-42D6-861C-9D34ED72497D";
        /// <summary>
        /// CONNECTION_ID and CREDENTIAL_ID are the node types Import keeps; items of any other node
        /// type are never turned into connections.
        /// </summary>
        public const string CONNECTION_ID = "6571EF77-59AE-4D4F-ABA4-C76082BF2508";
        public const string CREDENTIAL_FOLDER_ID = "06952E90-F9E1-4243-BA07-632C56AB05DC";
        public const string CREDENTIAL_ID = "72F55479-7311-4DA2-8505-4242E4CB4F1B";

        /// <summary>
        /// Recursively build the directory tree by analysing parentId
        /// </summary>
        /// <param name="baseItems">List of all items to process</param>
        /// <param name="baseItem">Actual element processed</param>
        /// <param name="outputFolderPath">Output path to return</param>
        /// <returns></returns>
        public static string GetParentItem(XmlDataStructBaseItem[] baseItems, XmlDataStructBaseItem baseItem, string outputFolderPath)
        {
            // Stops the walk when the item has no parent, a Guid.Empty parent, or one of the two
            // root ids, so top-level items get an empty Group and root folder names never appear
            // in a path.
            if (String.IsNullOrEmpty(baseItem.ParentItemId) || baseItem.ParentItemId == Guid.Empty.ToString() || baseItem.ParentItemId.ToUpperInvariant() == CONNECTION_ROOT_ID || baseItem.ParentItemId.ToUpperInvariant() == CREDENTIAL_ROOT_ID)
            {
                return outputFolderPath;
            }

            // Linear search for the parent by exact, case-sensitive ItemId, so each level of
            // nesting costs one full pass over all items.
            foreach (var item in baseItems)
            {
                if (item.ItemId == baseItem.ParentItemId)
                {
                    // The first folder found becomes the whole path; without this branch the
                    // result would start with a stray backslash.
                    if (String.IsNullOrEmpty(outputFolderPath))
                    {
                        outputFolderPath = item.Text;
                    }
                    else
                    {
                        // The parent's name is prepended, so the path grows from leaf toward root:
                        // for an item in folder B inside folder A under the root, the first call
                        // yields B, the recursive call yields A\B, and the root check then returns
                        // A\B.
                        outputFolderPath = item.Text + "\\" + outputFolderPath;
                    }


                    // Recurses on the parent with the path built so far; the item being grouped
                    // never contributes its own Text.
                    return GetParentItem(baseItems, item, outputFolderPath);
                }
            }

            // Reached when the parent id names no item in the list; the folders found so far are
            // returned, or an empty string if none were found.
            return outputFolderPath;
        }
        
        /// <summary>
        /// Entry point to import a VisionApp RDE file
        /// </summary>
        /// <param name="fileName">Filename of the file to import</param>
        /// <returns>List of connections loaded from file</returns>
        public static Connection[] Import(string fileName)
        {
            // A missing file is the only case that shows a message to the user; every other early
            // exit below returns an empty array silently.
            if (!File.Exists(fileName))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheVisionAppRemoteDesktopSessionList, false);
                return new Connection[0];
            }


            // The file holds an outer SettingsData document whose Data property is itself
            // serialized XmlDataStruct text, so two deserializations are needed; a null result or
            // empty Data yields no connections.
            var settingsData = SerializationManager.LoadObjectFromString<SettingsData>(FileUtils.ReadAllText(fileName));
            if (settingsData == null || string.IsNullOrEmpty(settingsData.Data))
                return new Connection[0];


            // doubt people will enter &lt; or &gt; in their filters so doing a replace might be acceptable
            var xmlData = SerializationManager.LoadObjectFromString<XmlDataStruct>(settingsData.Data.Replace("&lt;", "<").Replace("&gt;", ">"));
            // Without the Properties list no settings can be attached to any item, so nothing is
            // imported.
            if (xmlData == null || xmlData.Properties == null)
                return new Connection[0];

            
            // ret collects credential and regular connections in the order their base items
            // appear: credentials are added inside SetCredential, all others at the end of each
            // loop pass.
            var ret = new List<Connection>();
            var baseItemsToImport = new List<XmlDataStructBaseItem>();
            // Folder and root items are filtered out here but stay in xmlData.BaseItems, because
            // GetParentItem still needs them to resolve paths.
            foreach (var baseItem in xmlData.BaseItems)
            {
                // NodeTypeId is upper-cased before comparison, so the stored type ids may be in
                // any case.
                if (baseItem.NodeTypeId.ToUpperInvariant() == CONNECTION_ID || baseItem.NodeTypeId.ToUpperInvariant() == CREDENTIAL_ID)
                {
                    baseItemsToImport.Add(baseItem);
                }
            }


            foreach (var baseItem in baseItemsToImport)
            {
                // Each item starts as a RemoteDesktop connection; SetCredential or the protocol
                // switch below replaces the type later.
                var connection = ConnectionService.CreateConnectionInstance(ConnectionType.RemoteDesktop, false);
                connection.Name = baseItem.Text;
                connection.Description = baseItem.Description;
                // The lookup uses the full BaseItems list rather than the filtered one, because
                // folders are not in baseItemsToImport.
                connection.Group = GetParentItem(xmlData.BaseItems, baseItem, String.Empty);
                // The item id becomes the connection id; new Guid throws FormatException if ItemId
                // is not GUID text, and nothing here catches it, so the whole import stops.
                connection.ID = new Guid(baseItem.ItemId);

                // Holds the decoded XML text of every property belonging to this item; the same
                // list is passed to the three helpers and then scanned again below.
                var properties = new List<string>();
                foreach (var prop in xmlData.Properties)
                {
                    // Properties are matched to the item by a case-insensitive id comparison, and
                    // null entries in the list are skipped.
                    if (prop == null || prop.ItemId.ToUpperInvariant() != baseItem.ItemId.ToUpperInvariant())
                        continue;

                    if (String.IsNullOrEmpty(prop.XmlData)) 
                        continue;


                    string propData = null;
                    // Each payload is Base64 text wrapping an XML document; FromBase64String
                    // throws FormatException on malformed text, and StreamReader decodes the bytes
                    // as UTF-8 unless a byte-order mark says otherwise.
                    using (var ms = new MemoryStream(Convert.FromBase64String(prop.XmlData)))
                    {
                        ms.Position = 0;
                        using (var sr = new StreamReader(ms))
                        {
                            propData = sr.ReadToEnd();
                        }
                    }

                    // Empty decoded payloads are dropped so the Contains checks below only see
                    // real content.
                    if (String.IsNullOrEmpty(propData))
                        continue;


                    properties.Add(propData);
                }


                // credential
                if (SetCredential(properties.ToArray(), connection, ret))
                    continue;


                // connection
                var protocol = GetConnectionProtocol(properties.ToArray());
                // Entries whose protocol is unrecognized or ExtApp are skipped entirely and never
                // added to ret.
                if(protocol == VisionAppRDEImporterProtocolType.Undefined || protocol == VisionAppRDEImporterProtocolType.ExtApp)
                    continue;


                // Host values are read once before the switch, so the switch can choose a host
                // before the per-property settings are applied.
                GetConnectionHost(properties.ToArray(), out string url, out string destination, out string ipaddress);

                // For every protocol except HTTP the host is Destination when it is non-empty and
                // IpAddress otherwise; HTTP uses only Url. Each case also sets ConnectionType,
                // which decides which sub-object (RDP, VNC, Putty, Citrix) holds the host.
                switch (protocol)
                {
                    case VisionAppRDEImporterProtocolType.RDP:
                        connection.ConnectionType = ConnectionType.RemoteDesktop;
                        connection.Host = !string.IsNullOrEmpty(destination) ? destination : ipaddress;
                        break;
                    case VisionAppRDEImporterProtocolType.VNC:
                        connection.ConnectionType = ConnectionType.VNC; 
                        connection.VNC.Host = !string.IsNullOrEmpty(destination) ? destination : ipaddress; 
                        break;
                    case VisionAppRDEImporterProtocolType.SSH:
                        connection.ConnectionType = ConnectionType.SSH;
                        connection.Putty.SessionHost = !string.IsNullOrEmpty(destination) ? destination : ipaddress;
                        break;
                    case VisionAppRDEImporterProtocolType.ICA:
                        connection.ConnectionType = ConnectionType.CitrixICAClient;
                        connection.Citrix.Host = !string.IsNullOrEmpty(destination) ? destination : ipaddress;
                        break;
                    case VisionAppRDEImporterProtocolType.Telnet:
                        connection.ConnectionType = ConnectionType.SSH;
                        connection.Putty.SessionHost = !string.IsNullOrEmpty(destination) ? destination : ipaddress;
                        break;
                    case VisionAppRDEImporterProtocolType.HTTP:
                        connection.ConnectionType = ConnectionType.WebBrowser;
                        connection.WebBrowserUrl = url;
                        break;
                }


                // Second pass over the decoded strings: a substring check for the XML root element
                // name picks the type to deserialize. General property kinds are tested first in
                // an else-if chain, so a string that holds one of them never reaches the
                // protocol-specific branches.
                foreach (var prop in properties)
                {
                    // general properties
                    if (prop.Contains("<ConnectionProperties"))
                    {
                        // Only the MAC address is taken from this block, and it is stored for
                        // every protocol.
                        var connectProp = SerializationManager.LoadObjectFromString<ConnectionProperties>(prop);

                        if (connectProp != null)
                        {
                            // url, destination & ipaddress are dealt seperately
                            connection.MetaInformation.MAC = connectProp.MacAddress;
                        }
                    }
                    else if (prop.Contains("<DisplayProperties"))
                    {
                        var dispProp = SerializationManager.LoadObjectFromString<DisplayProperties>(prop);

                        if (dispProp != null)
                        {
                            // Tabbed entries open embedded; otherwise the entry opens on its own
                            // and Monitor picks the display through ConvertIntToDisplayMonitor, so
                            // DisplayMonitor is set only for entries that are not tabbed.
                            if (dispProp.ShowInTab)
                            {
                                connection.OpenEmbedded = true;
                            }
                            else
                            {
                                connection.OpenEmbedded = false;
                                connection.DisplayMonitor = ConvertIntToDisplayMonitor(dispProp.Monitor);
                            }

                            // Only RDP uses the stored resolution, and doing so always switches
                            // ScreenSize to CustomResolution.
                            if (protocol == VisionAppRDEImporterProtocolType.RDP)
                            {
                                connection.ScreenSize = ScreenSize.CustomResolution;
                                connection.RDP.CustomWidth = dispProp.ResolutionX;
                                connection.RDP.CustomHeight = dispProp.ResolutionY;
                            }
                        }
                    }
                    else if (prop.Contains("<AssignedCredentialsProperties"))
                    {
                        var credProp = SerializationManager.LoadObjectFromString<AssignedCredentialsProperties>(prop);

                        if (credProp != null)
                        {
                            // CredentialConnectionID is set for every protocol, while the SSO flag
                            // is copied to NetworkLevelAuthentication only for RDP.
                            connection.CredentialConnectionID = credProp.CredentialsId;

                            if (protocol == VisionAppRDEImporterProtocolType.RDP)
                                connection.RDP.NetworkLevelAuthentication = credProp.SSO;
                        }
                    }
                    // RDP
                    else if (protocol == VisionAppRDEImporterProtocolType.RDP)
                    {
                        // Inside each protocol branch the checks are separate ifs, but a failed
                        // deserialization reaches continue, which skips the remaining checks for
                        // this string and moves on to the next property.
                        if (prop.Contains("<RDPConnectionProperties"))
                        {
                            var rdpConnProp = SerializationManager.LoadObjectFromString<RDPConnectionProperties>(prop);
                            if (rdpConnProp == null)
                                continue;

                            // The RDP port goes to the top-level HostPort field, not to the RDP
                            // sub-object.
                            connection.HostPort = rdpConnProp.Port;
                        }

                        if (prop.Contains("<RDPExperienceProperties"))
                        {
                            var expProp = SerializationManager.LoadObjectFromString<RDPExperienceProperties>(prop);
                            if (expProp == null)
                                continue;

                            // SmartSizing true stretches the remote desktop to fit the window and
                            // false keeps the actual size; each Disable flag below is the negation
                            // of the matching enable flag read from the file.
                            connection.RDP.ScreenSizingMode = expProp.SmartSizing ? RDPScreenSizingMode.Stretch : RDPScreenSizingMode.ActualSize;
                            connection.DesktopComposition = expProp.DesktopComposition;
                            connection.FontSmoothing = expProp.FontSmoothing;
                            connection.DisableBitmapCache = !expProp.BitmapCaching;
                            connection.DisableWallpaper = !expProp.DesktopBackground;
                            connection.DisableFullWindowDrag = !expProp.ShowContentsWhileDraging;
                            connection.DisableThemes = !expProp.VisualStyles;

                            // The colour depth text is compared in upper case; a null or unlisted
                            // value leaves ScreenColor at whatever CreateConnectionInstance set.
                            if (expProp.ColorDepth != null)
                            {
                                switch (expProp.ColorDepth.ToUpperInvariant())
                                {
                                    case "_8BIT":
                                        connection.ScreenColor = ScreenColor.Color_256;
                                        break;
                                    case "_15BIT":
                                        connection.ScreenColor = ScreenColor.Hi_32000;
                                        break;
                                    case "_16BIT":
                                        connection.ScreenColor = ScreenColor.Hi_64000;
                                        break;
                                    case "_24BIT":
                                        connection.ScreenColor = ScreenColor.True_16M;
                                        break;
                                    case "_32BIT":
                                        connection.ScreenColor = ScreenColor.Highest_4G;
                                        break;
                                }
                            }
                        }

                        if (prop.Contains("<RDPGatewayProperties"))
                        {
                            var gatewayProp = SerializationManager.LoadObjectFromString<RDPGatewayProperties>(prop);
                            if (gatewayProp == null)
                                continue;

                            // The gateway credential id and host name are copied as-is, even when
                            // LogonType or UsageType below hold unknown values.
                            connection.RDP.GatewayCredentialConnectionID = gatewayProp.CredentialsId;
                            connection.RDP.GatewayHostname = gatewayProp.Servername;

                            // LogonType values other than the three listed leave
                            // GatewayCredentialsSource unchanged.
                            if (gatewayProp.LogonType != null)
                            {
                                switch (gatewayProp.LogonType.ToUpperInvariant())
                                {
                                    case "USERNAMEPASSWORD":
                                        connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.UsernameAndPassword;
                                        break;
                                    case "SMARTCARD":
                                        connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.SmartCard;
                                        break;
                                    case "AUTO":
                                        connection.RDP.GatewayCredentialsSource = RDPGatewayCredentialsSource.Auto;
                                        break;
                                }
                            }

                            // USETHESE forces the gateway on with explicit settings and DONOTUSE
                            // forces it off, while AUTODETECT only switches the profile method to
                            // Automatic and leaves GatewayUsageMethod as it was.
                            if (gatewayProp.UsageType != null)
                            {
                                switch (gatewayProp.UsageType.ToUpperInvariant())
                                {
                                    case "USETHESE":
                                        connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Explicit;
                                        connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Always;
                                        break;
                                    case "AUTODETECT":
                                        connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Automatic;
                                        break;
                                    case "DONOTUSE":
                                        connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Explicit;
                                        connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Never;
                                        break;
                                }
                            }

                            // This runs after the UsageType switch and overrides it: UsageType
                            // USETHESE with BypassRDG true ends as Explicit plus Auto, not Always.
                            if (gatewayProp.BypassRDG)
                            {
                                connection.RDP.GatewayProfileUsageMethod = RDPGatewayProfileUsageMethod.Explicit;
                                connection.RDP.GatewayUsageMethod = RDPGatewayUsageMethod.Auto;
                            }
                        }

                        if (prop.Contains("<RDPLocalResourcesProperties"))
                        {
                            var resProp = SerializationManager.LoadObjectFromString<RDPLocalResourcesProperties>(prop);
                            if (resProp == null)
                                continue;

                            // Resource flags are copied one-to-one from the file into the
                            // connection's Uses flags.
                            connection.UsesClipboard = resProp.ClipBoard;
                            connection.UsesHardDrives = resProp.LocalDrives;
                            // Drives are enabled as a whole by LocalDrives, and RedirectedDrives
                            // is cleared so no per-drive list is left behind.
                            connection.RDP.RedirectedDrives = null;
                            connection.UsesPrinters = resProp.Printer;
                            connection.UsesSerialPorts = resProp.Serial;
                            connection.UsesDevices = resProp.PlugAndPlayDevices;
                            connection.UsesSmartDevices = resProp.SmartCard;

                            // The three known keyboard modes map to local, remote and
                            // full-screen-only hooking; any other value keeps the default
                            // KeyboardHook.
                            if (resProp.KeyboardMode != null)
                            {
                                switch (resProp.KeyboardMode.ToUpperInvariant())
                                {
                                    case "APPLYLOCALLY":
                                        connection.KeyboardHook = KeyboardHook.LocalMachine;
                                        break;
                                    case "APPLYREMOTE":
                                        connection.KeyboardHook = KeyboardHook.RemoteSession;
                                        break;
                                    case "ONLYINFULLSCREEN":
                                        connection.KeyboardHook = KeyboardHook.UseOnlyInFullScreen;
                                        break;
                                }
                            }

                            // Audio capture is switched on or off only for the two known values;
                            // anything else keeps the default.
                            if (resProp.RemoteAudioRecording != null)
                            {
                                switch (resProp.RemoteAudioRecording.ToUpperInvariant())
                                {
                                    case "RECORDFROMTHISCOMPUTER":
                                        connection.RDP.AudioCaptureRedirectionMode = true;
                                        break;
                                    case "DONOTRECORD":
                                        connection.RDP.AudioCaptureRedirectionMode = false;
                                        break;
                                }
                            }

                            // Playback maps REDIRECT to this computer, NONE to no sound and
                            // PLAYONSERVER to the remote computer; unknown values keep the default
                            // SoundHook.
                            if (resProp.RemoteAudioPlayback != null)
                            {
                                switch (resProp.RemoteAudioPlayback.ToUpperInvariant())
                                {
                                    case "REDIRECT":
                                        connection.SoundHook = SoundHook.Bring_to_this_computer;
                                        break;
                                    case "NONE":
                                        connection.SoundHook = SoundHook.Dont_play;
                                        break;
                                    case "PLAYONSERVER":
                                        connection.SoundHook = SoundHook.Leave_at_remote_computer;
                                        break;
                                }
                            }
                        }

                        if (prop.Contains("<RDPStartProgramProperties"))
                        {
                            var progProp = SerializationManager.LoadObjectFromString<RDPStartProgramProperties>(prop);
                            if (progProp == null)
                                continue;

                            // When StartProgram is false, the stored path and folder are ignored
                            // and the default shell is kept.
                            if (!progProp.StartProgram)
                                continue;

                            connection.AlternateShell = progProp.ExecutablePath;
                            connection.ShellWorkingDirectory = progProp.StartFolder;
                        }
                    }
                    else if (protocol == VisionAppRDEImporterProtocolType.VNC)
                    {
                        if (prop.Contains("<VNCConnectionProperties"))
                        {
                            var vncConnProp = SerializationManager.LoadObjectFromString<VNCConnectionProperties>(prop);
                            if (vncConnProp == null)
                                continue;

                            // The VNC port goes into the VNC sub-object, unlike RDP, which uses
                            // HostPort.
                            connection.VNC.Port = vncConnProp.Port;

                            if (vncConnProp.Encoding != null)
                            {
                                // Encoding names map one-to-one to VNCEncoding members (ADAPTIVE
                                // to Adaptative); a null or unknown name keeps the default
                                // encoding.
                                switch (vncConnProp.Encoding.ToUpperInvariant())
                                {
                                    case "RRE":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Rre;
                                        break;
                                    case "RAW":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Raw;
                                        break;
                                    case "CORRE":
                                        connection.VNC.PreferredEncoding = VNCEncoding.CoRre;
                                        break;
                                    case "HEXTILE":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Hextile;
                                        break;
                                    case "ZLIB":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Zlib;
                                        break;
                                    case "TIGHT":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Tight;
                                        break;
                                    case "ZLIBHEX":
                                        connection.VNC.PreferredEncoding = VNCEncoding.ZlibHex;
                                        break;
                                    case "ZRLE":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Zrle;
                                        break;
                                    case "ULTRA":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Ultra;
                                        break;
                                    case "ADAPTIVE":
                                        connection.VNC.PreferredEncoding = VNCEncoding.Adaptative;
                                        break;
                                }
                            }

                            // VNC and MSWIN are the only authentication modes mapped, MSWIN
                            // becoming MSLogon; other values leave AuthentificationType unchanged.
                            if (vncConnProp.AuthenticationMode != null)
                            {
                                switch (vncConnProp.AuthenticationMode.ToUpperInvariant())
                                {
                                    case "VNC":
                                        connection.VNC.AuthentificationType = VNCAuthentificationType.VNC;
                                        break;
                                    case "MSWIN":
                                        connection.VNC.AuthentificationType = VNCAuthentificationType.MSLogon;
                                        break;
                                }
                            }

                            // The proxy is stored as host:port text, for example ProxyIP gw with
                            // ProxyPort 8080 gives gw:8080; with an empty ProxyIP the proxy stays
                            // unset and ProxyPort is ignored.
                            if (!string.IsNullOrEmpty(vncConnProp.ProxyIP))
                                connection.VNC.ProxyHost = vncConnProp.ProxyIP + ":" + vncConnProp.ProxyPort;
                        }

                        if (prop.Contains("<VNCExperienceProperties"))
                        {
                            var expProp = SerializationManager.LoadObjectFromString<VNCExperienceProperties>(prop);
                            if (expProp == null)
                                continue;

                            if (expProp.ColorDepth != null)
                            {
                                // Full colour maps to True_16M and the 256, 64 and 8 colour names
                                // map to the matching VNCColorDepth; other values leave the depth
                                // unchanged.
                                switch (expProp.ColorDepth.ToUpperInvariant())
                                {
                                    case "COLORSFULL":
                                        connection.VNC.ScreenColorDepth = VNCColorDepth.True_16M;
                                        break;
                                    case "COLORS256":
                                        connection.VNC.ScreenColorDepth = VNCColorDepth.Color_256;
                                        break;
                                    case "COLORS64":
                                        connection.VNC.ScreenColorDepth = VNCColorDepth.Color_64;
                                        break;
                                    case "COLORS8":
                                        connection.VNC.ScreenColorDepth = VNCColorDepth.Color_8;
                                        break;

                                }
                            }

                            // ViewOnly and both compression values are copied as stored, with no
                            // range check here.
                            connection.VNC.ViewOnly = expProp.ViewOnly;
                            connection.VNC.JPEGCompressionLevel = expProp.CustomJpegQualityValue;
                            connection.VNC.CustomCompressionLevel = expProp.CustomCompressionValue;
                        }

                        if (prop.Contains("<VNCResourcesProperties"))
                        {
                            var resProp = SerializationManager.LoadObjectFromString<VNCResourcesProperties>(prop);
                            if (resProp == null)
                                continue;

                            // The file stores an enable flag while the connection stores a disable
                            // flag, so the value is inverted.
                            connection.VNC.DisableClipboard = !resProp.Clipboard;

                            if (resProp.CursorType != null)
                            {
                                // Cursor modes map to no cursor, remote handling or local
                                // tracking; unknown names keep the default MouseCursorMode.
                                switch (resProp.CursorType.ToUpperInvariant())
                                {
                                    case "DONTSHOW":
                                        connection.VNC.MouseCursorMode = VNCCursorMode.NoMouseCursor;
                                        break;
                                    case "REMOTEDEAL":
                                        connection.VNC.MouseCursorMode = VNCCursorMode.Remote;
                                        break;
                                    case "TRACKLOCALLY":
                                        connection.VNC.MouseCursorMode = VNCCursorMode.Local;
                                        break;
                                }
                            }

                            // Mouse button swapping and three-button emulation are copied
                            // directly.
                            connection.VNC.SwapMouseButtons = resProp.SwapMouseButtons;
                            connection.VNC.EmulateThreeButton = resProp.MouseButtonEmulation;
                        }
                    }
                    else if (protocol == VisionAppRDEImporterProtocolType.SSH)
                    {
                        if (prop.Contains("<SSHConnectionProperties"))
                        {
                            var sshConnProp = SerializationManager.LoadObjectFromString<SSHConnectionProperties>(prop);
                            if (sshConnProp == null)
                                continue;

                            // SSH entries keep their port and saved session name in the Putty
                            // sub-object, where the switch above already placed the host.
                            connection.Putty.Port = sshConnProp.Port;
                            connection.Putty.SessionName = sshConnProp.PuTTYSession;
                        }
                    }
                    else if (protocol == VisionAppRDEImporterProtocolType.ICA)
                    {
                        if (prop.Contains("<ICAConnectionProperties"))
                        {
                            var icaConnProp = SerializationManager.LoadObjectFromString<ICAConnectionProperties>(prop);
                            if (icaConnProp == null)
                                continue;

                            connection.Citrix.Port = icaConnProp.Port;
                            // Compression is copied directly; the colour depth and encryption
                            // names below map to the enum members of the same name, and unknown
                            // values keep the defaults.
                            connection.Citrix.EnableCompression = icaConnProp.Compression;

                            if (icaConnProp.ColorDepth != null)
                            {
                                switch (icaConnProp.ColorDepth.ToUpperInvariant())
                                {
                                    case "_16":
                                        connection.Citrix.DesiredColor = CitrixColorDepth._16;
                                        break;
                                    case "_256":
                                        connection.Citrix.DesiredColor = CitrixColorDepth._256;
                                        break;
                                    case "_16BIT":
                                        connection.Citrix.DesiredColor = CitrixColorDepth._16BIT;
                                        break;
                                    case "_24BIT":
                                        connection.Citrix.DesiredColor = CitrixColorDepth._24BIT;
                                        break;
                                }
                            }

                            if (icaConnProp.Encryption != null)
                            {
                                switch (icaConnProp.Encryption.ToUpperInvariant())
                                {
                                    case "BASIC":
                                        connection.Citrix.EncryptionStrength = CitrixEncryptionStrength.Basic;
                                        break;
                                    case "_128BITLOGON":
                                        connection.Citrix.EncryptionStrength = CitrixEncryptionStrength._128BITLOGON;
                                        break;
                                    case "_40BIT":
                                        connection.Citrix.EncryptionStrength = CitrixEncryptionStrength._40BIT;
                                        break;
                                    case "_56BIT":
                                        connection.Citrix.EncryptionStrength = CitrixEncryptionStrength._56BIT;
                                        break;
                                }
                            }
                        }
                    }
                    else if (protocol == VisionAppRDEImporterProtocolType.Telnet)
                    {
                        if (prop.Contains("<TelnetConnectionProperties"))
                        {
                            var telnetConnProp = SerializationManager.LoadObjectFromString<TelnetConnectionProperties>(prop);
                            if (telnetConnProp == null)
                                continue;

                            // Telnet entries store their saved session name and port in the Putty
                            // sub-object, the same way the SSH branch does.
                            connection.Putty.SessionName = telnetConnProp.PuTTYSession;
                            connection.Putty.Port = telnetConnProp.Port;
                        }
                    }
                    else if (protocol == VisionAppRDEImporterProtocolType.HTTP)
                    {
                        if (prop.Contains("<HttpConnectionProperties"))
                        {
                            var httpConnProp = SerializationManager.LoadObjectFromString<HttpConnectionProperties>(prop);
                            // Only the browser type is read from HTTP properties; a value other
                            // than IE or FIREFOX keeps the default WebBrowserApplication.
                            if (httpConnProp != null && httpConnProp.BrowserType != null)
                            {
                                switch (httpConnProp.BrowserType.ToUpperInvariant())
                                {
                                    case "IE":
                                        // The type of browser 0 default 1 IE 2 Firefox
                                        connection.WebBrowserApplication = WebBrowserApplication.InternetExplorer;
                                        break;
                                    case "FIREFOX":
                                        connection.WebBrowserApplication = WebBrowserApplication.Firefox;
                                        break;
                                }
                            }
                        }
                    }
                }

                // Reached only by entries that are not credentials and have a supported protocol;
                // credentials were already added inside SetCredential.
                ret.Add(connection);
            }

            // The returned array keeps the order of the base items, with skipped entries left out.
            return ret.ToArray();
        }

        /// <summary>
        /// Maps a zero-based monitor index: -1 means the matching monitor, 0 through 5 map to the
        /// first through sixth monitor (for example 2 gives ThirdPrimary), and any other value,
        /// including 6, 7 and 8, falls back to Default.
        /// </summary>
        private static DisplayMonitor ConvertIntToDisplayMonitor(int monitor)
        {
            switch (monitor)
            {
                case -1:
                    return DisplayMonitor.MatchingMonitor;
                case 0:
                    return DisplayMonitor.FirstPrimary;
                case 1:
                    return DisplayMonitor.SecondPrimary;
                case 2:
                    return DisplayMonitor.ThirdPrimary;
                case 3:
                    return DisplayMonitor.FourthPrimary;
                case 4:
                    return DisplayMonitor.FifthPrimary;
                case 5:
                    return DisplayMonitor.SixthPrimary;
                case 6:
                    return DisplayMonitor.Default;
                case 7:
                    return DisplayMonitor.Default;
                case 8:
                    return DisplayMonitor.Default;
                default:
                    return DisplayMonitor.Default;
            }
        }

        /// <summary>
        /// Keeps password decryption in one place; SetCredential passes the stored password text
        /// here and turns a null result into an empty string.
        /// </summary>
        private static string DecryptPassword(string encryptedPassword)
        {
            return VisionApp2015Security.Decrypt(encryptedPassword);
        }

        /// <returns>Url, Destination, IpAddress</returns>
        private static void GetConnectionHost(string[] decodedProperties, out string url, out string destination, out string ipaddress)
        {
            // All three outputs start empty, so callers get empty strings when no
            // ConnectionProperties block is present; if several blocks parse, each overwrites the
            // outputs and the last one wins.
            url = destination = ipaddress = String.Empty;

            foreach (var prop in decodedProperties)
            {
                if (prop.Contains("<ConnectionProperties"))
                {
                    var connectProp = SerializationManager.LoadObjectFromString<ConnectionProperties>(prop);
                    if (connectProp != null)
                    {
                        url = connectProp.Url;
                        destination = connectProp.Destination;
                        ipaddress = connectProp.IpAddress;
                    }
                }
            }
        }

        private static VisionAppRDEImporterProtocolType GetConnectionProtocol(string[] decodedProperties)
        {
            // Returns on the first ConnectionProperties block whose Protocol is a known name; an
            // unknown name or a failed parse continues the scan, and Undefined is returned when
            // nothing matches or the list is empty.
            foreach (var prop in decodedProperties)
            {
                if (prop.Contains("<ConnectionProperties"))
                {
                    var connectProp = SerializationManager.LoadObjectFromString<ConnectionProperties>(prop);

                    if (connectProp != null && connectProp.Protocol != null)
                    {
                        switch (connectProp.Protocol.ToUpperInvariant())
                        {
                            case "RDP":
                                return VisionAppRDEImporterProtocolType.RDP;
                            case "VNC":
                                return VisionAppRDEImporterProtocolType.VNC;
                            case "EXTAPP":
                                return VisionAppRDEImporterProtocolType.ExtApp;
                            case "SSH":
                                return VisionAppRDEImporterProtocolType.SSH;
                            case "ICA":
                                return VisionAppRDEImporterProtocolType.ICA;
                            case "TELNET":
                                return VisionAppRDEImporterProtocolType.Telnet;
                            case "HTTP":
                                return VisionAppRDEImporterProtocolType.HTTP;
                            default:
                                continue;
                        }
                    }
                }  
            }

            return VisionAppRDEImporterProtocolType.Undefined;
        }

        /// <summary>
        /// Turns the connection into a credential entry when a decoded property is a
        /// CredentialsSaveProperties block that deserializes, adds it to result itself and returns
        /// true so Import skips all protocol handling; returns false and leaves the connection
        /// untouched when result is null or no such block parses.
        /// </summary>
        private static bool SetCredential(string[] decodedProperties, Connection connection, List<Connection> result)
        {
            if (result == null)
                return false;


            // Only the first block that deserializes is used, because the method returns inside
            // the loop.
            foreach (var prop in decodedProperties.Where(c => c.Contains("<CredentialsSaveProperties")))
            {
                var credSavProp = SerializationManager.LoadObjectFromString<CredentialsSaveProperties>(prop);

                if (credSavProp != null)
                {
                    connection.ConnectionType = ConnectionType.Credential;
                    // A missing user name, domain or decrypted password becomes an empty string
                    // rather than null.
                    connection.Credentials.UserName = credSavProp.Username ?? string.Empty;
                    connection.Credentials.Domain = credSavProp.Domain ?? string.Empty;
                    connection.Credentials.Password = DecryptPassword(credSavProp.Password) ?? string.Empty;
                    connection.Credentials.PromptForPassword = credSavProp.AlwaysPromptForPassword;

                    // The entry is added here rather than in Import, which is why Import goes
                    // straight to the next item after a true result.
                    result.Add(connection);

                    return true;
                }
            }

            return false;
        }
    }
}
