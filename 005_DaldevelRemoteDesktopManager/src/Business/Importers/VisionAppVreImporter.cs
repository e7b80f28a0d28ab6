/*
 * Turns a saved session list from a remote desktop manager into this program's Connection objects.
 * Import checks that the file exists, gets its text through GetContent (decrypting .vrb files with
 * a password-derived AES key via ReadVrb and CreateVrbDecryptor), rejects an older format, and
 * deserializes the rest into a vRDConfig. Each entry is then mapped by ConvertToConnection, which
 * picks one of the Load*Values helpers from the entry's protocol code, and its folder path is
 * rebuilt by FindGroup from the config's index table and folders. Each failure shows a message
 * where one is given and yields an empty array rather than an exception.
 */
using Daldevel.RemoteDesktopManager.Business.Importers.VisionApp;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class VisionAppVreImporter
    {

        /// <summary>
        /// Returns one Connection per non-null entry in config.Connections, in file order, each
        /// with its Group set. Each early exit returns an empty array, not null, so callers can
        /// iterate the result directly.
        /// </summary>
        public static Connection[] Import(string fileName, string password)
        {
            if (!System.IO.File.Exists(fileName))
            {
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToFindTheVsionAppRemoteDesktopSessionList, false);
                return new Connection[0];
            }

            // A null result has already been reported inside GetContent where needed (wrong
            // password), so no second message is shown here.
            string content = GetContent(fileName, password);
            if (content == null)
                return new Connection[0];

            // The marker is searched in the decoded text; when found past index 0 the file is
            // treated as the older layout, which this importer does not read.
            if (content.IndexOf("vRDConfigurationFile") > 0)
            {
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToFindConnectionFromOldFormat, false);
                return new Connection[0];
            }

            // Deserialization runs only after GetContent has normalised the XML declaration; a
            // missing Connections element is treated the same as a failed load.
            vRDConfig config = Managers.SerializationManager.LoadObjectFromString<vRDConfig>(content, true);

            if (config == null || config.Connections == null)
            {
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToLoadTheVisionAppRemoteDesktopSessionFromXML, false);
                return new Connection[0];
            }

            List<Connection> connections = new List<Connection>();

            foreach (vRDConfigConnectionsConnection node in config.Connections)
            {
                Connection connection = VisionAppVreImporter.ConvertToConnection(node);
                if (connection != null)
                {
                    // The group is resolved from the entry's Id, not from the converted
                    // Connection, so it needs the whole config and cannot be done inside
                    // ConvertToConnection.
                    connection.Group = VisionAppVreImporter.FindGroup(node.Id, config);
                    connections.Add(connection);
                }
            }

            return connections.ToArray();
        }

        /// <summary>
        /// Decrypts a .vrb file and returns its text decoded as UTF-16 little-endian. Exceptions
        /// from reading or decrypting are not handled here; GetContent catches them and reports
        /// them as a wrong password.
        /// </summary>
        public static String ReadVrb(string fileName, string password)
        {
            byte[] fileBytes = FileUtils.ReadAllBytes(fileName);

            SymmetricAlgorithm decryptor = CreateVrbDecryptor(password);

            if (decryptor == null)
                return null;

            using (MemoryStream ms = new MemoryStream())
            {
                // The whole file is loaded into memory and rewound so the CryptoStream reads the
                // ciphertext from its first byte.
                ms.Write(fileBytes, 0, fileBytes.Length);
                ms.Position = 0;

                using (CryptoStream cs = new CryptoStream(ms, decryptor.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    // The output buffer is sized to the ciphertext length, since block decryption
                    // with padding never yields more plaintext bytes than ciphertext bytes.
                    byte[] plainBytes = new byte[fileBytes.Length];
                    int decryptedCount = cs.Read(plainBytes, 0, plainBytes.Length);

                    UnicodeEncoding encoding = new UnicodeEncoding();
                    // Only the bytes the single Read call reported are decoded, so any unused tail
                    // of the buffer is not turned into characters.
                    return encoding.GetString(plainBytes, 0, decryptedCount);
                }
            }
        }

        /// <summary>
        /// Builds a Connection that starts as RDPConfigured, copies the fields shared by all
        /// protocols, then lets the protocol code select a helper that overwrites the type and
        /// fills protocol-specific settings. Returns null only for a null entry.
        /// </summary>
        private static Connection ConvertToConnection(vRDConfigConnectionsConnection visionAppConnection)
        {
            if (visionAppConnection == null)
                return null;

            Connection connection = Kernel.ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);

            connection.Name = visionAppConnection.ConnectionName;
            connection.Description = visionAppConnection.Description;
            connection.MetaInformation.MAC = visionAppConnection.MACAddress;
            connection.MetaInformation.ServerRemoteManagementUrl = visionAppConnection.MgmtBoardUrl;

            // An unrecognised or missing protocol code matches no case, so the connection stays
            // RDPConfigured with only the shared fields filled.
            switch (visionAppConnection.DefaultProtocol)
            {
                case "0":
                    LoadRDPValues(visionAppConnection, connection);
                    break;
                case "1":
                    LoadICAValues(visionAppConnection, connection);
                    break;
                case "2":
                    LoadVNCValues(visionAppConnection, connection);
                    break;
                case "3":
                    LoadSSHValues(visionAppConnection, connection);
                    break;
                case "4":
                    LoadTelnetValues(visionAppConnection, connection);
                    break;
                case "5":
                    LoadHttpValues(visionAppConnection, connection);
                    break;
                case "6":
                    LoadExtAppValues(connection);
                    break;
            }


            return connection;
        }



        /// <summary>
        /// Derives the AES key and IV from the password alone; there is no salt, so the same
        /// password always yields the same key and IV. A null password throws on PadRight, which
        /// GetContent reports as an invalid password.
        /// </summary>
        private static SymmetricAlgorithm CreateVrbDecryptor(string password)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();


            // compute an SHA hash for our key

            byte[] plainBytes = encoding.GetBytes(password.PadRight(256, ' '));
            SHA1Managed sha = new SHA1Managed();
            byte[] keyBytes = sha.ComputeHash(plainBytes);

            // derive the key and IV from the hash

            byte[] IV = new byte[16];
            // SHA-1 yields 20 bytes; the IV takes the first 16 of them, matching the 128-bit block
            // size.
            Array.Copy(keyBytes, 0, IV, 0, 16);

            byte[] initKey = new byte[32];
            // The 32-byte key is the 20 hash bytes followed by the first 12 hash bytes again (20 +
            // 12 = 32), filling the 256-bit key size.
            Array.Copy(keyBytes, 0, initKey, 0, 20);
            Array.Copy(keyBytes, 0, initKey, 20, 12);

            // create our AES decryptor
            RijndaelManaged aes = new RijndaelManaged()
            {
                KeySize = 256,
                IV = IV,
                Key = initKey,
            };

            return aes;
        }

        /// <summary>
        /// Linear scan of config.Folders returning the first folder whose Id matches, or null when
        /// none does; FindGroup stops walking at a null.
        /// </summary>
        private static vRDConfigFoldersFolder FindFolderByID(vRDConfig config, int id)
        {
            foreach (vRDConfigFoldersFolder folder in config.Folders)
            {
                if (folder.Id == id)
                    return folder;
            }

            return null;
        }

        /// <summary>
        /// Builds a backslash-separated folder path by walking from the item up through its
        /// ancestors and prepending each folder name. Example: item 7 has parent 3 ("Servers"),
        /// folder 3 has parent 1 ("Prod"), folder 1 has parent 0; the loop builds "Servers\" then
        /// "Prod\Servers\" and returns "Prod\Servers".
        /// </summary>
        private static string FindGroup(int id, vRDConfig config)
        {
            string group = string.Empty;

            int parentID = GetParentId(id, config);

            // Only positive ids are followed: the -1 from GetParentId (item not in the index) and
            // 0 both end the walk, giving an empty group for top-level items.
            while (parentID > 0)
            {
                vRDConfigFoldersFolder folderItem = VisionAppVreImporter.FindFolderByID(config, parentID);
                if (folderItem == null)
                    break;

                // Prepending keeps the outermost folder first; the trailing separator left by the
                // first step is removed by the TrimEnd below.
                group = folderItem.Name + "\\" + group;
                parentID = GetParentId(folderItem.Id, config);
            }

            return group.TrimEnd('\\');
        }

        /// <summary>
        /// Returns the session list as text ready for XML deserialization, or null when there is no
        /// file name or a .vrb file cannot be decrypted. The extension test ignores case, so ".vrb"
        /// and ".VRB" both take the decrypting path.
        /// </summary>
        private static string GetContent(string fileName, string password)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            string content = null;
            bool isVrb = StringUtils.NullToEmpty(Path.GetExtension(fileName)).ToUpper() == ".VRB";
            if (isVrb)
            {
                try
                {
                    // Any exception from ReadVrb, whatever its cause, is reported as a wrong
                    // password and ends the import with null.
                    content = VisionAppVreImporter.ReadVrb(fileName, password);
                }
                catch
                {
                    Kernel.UIService.ShowErrorMessage(Properties.MsgResources.InvalidVisionAppPassword, false);
                    return null;
                }
            }
            else
            {
                // Plain files are first read as UTF-8; the Replace strips a single "?" that may
                // precede the XML declaration in the decoded text.
                content = FileUtils.ReadAllText(fileName, Encoding.UTF8);
                content = content.Replace("?<?xml", "<?xml");
            }

            if (content == null)
                return null;

            // The declaration is rewritten on every path that reaches here, including decrypted
            // text, before the start-of-text check below.
            content = content.Replace("encoding=\"utf-16\"", "encoding=\"UTF-8\"");

            // Text of a plain file that still lacks an XML declaration is assumed to be UTF-16 on
            // disk and is read again in that encoding. That second read is returned unchanged and
            // is not checked again. Decrypted text is never the file's own text, so it is kept.
            if (!isVrb && !content.StartsWith("<?xml"))
                return FileUtils.ReadAllText(fileName, Encoding.Unicode);

            return content;
        }

        /// <summary>
        /// Looks up the item's parent in config.IndexTable by linear scan, returning -1 when the id
        /// is absent so FindGroup's loop ends.
        /// </summary>
        private static int GetParentId(int id, vRDConfig config)
        {
            foreach (vRDConfigIndexTableItem item in config.IndexTable)
            {
                if (item.Id == id)
                    return item.ParentItemId;
            }

            return -1;
        }

        /// <summary>
        /// Matches "true" in any casing; every other value counts as false, which is how the
        /// boolean flags below default when a field holds something else.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return StringUtils.AreCaseInsensitiveEquals(value, "true");
        }

        /// <summary>
        /// External application entries carry no further settings here; only the connection type is
        /// changed.
        /// </summary>
        private static void LoadExtAppValues(Connection connection)
        {
            connection.ConnectionType = ConnectionType.ExternalApplication;
        }

        /// <summary>
        /// Web entries reuse the management board URL, which ConvertToConnection has also already
        /// stored in the meta information.
        /// </summary>
        private static void LoadHttpValues(vRDConfigConnectionsConnection node, Connection connection)
        {
            connection.ConnectionType = ConnectionType.WebBrowser;
            connection.WebBrowserUrl = node.MgmtBoardUrl;
        }

        /// <summary>
        /// Maps a Citrix entry; encryption and colour codes go through lookup helpers that fall
        /// back to their lowest settings for unknown codes.
        /// </summary>
        private static void LoadICAValues(vRDConfigConnectionsConnection node, Connection connection)
        {
            connection.ConnectionType = ConnectionType.Citrix;
            connection.Citrix.Host = node.ServerName;
            connection.Citrix.EncryptionStrength = VisionAppVreImporter.ToEncryptionStrength(node.ICAEncryption);
            connection.Citrix.DesiredColor = VisionAppVreImporter.ToDesiredColor(node.ICAColorDepth);

            // ConnectionPlace "0" means full screen and "1" sizes from the Tab resolution fields;
            // any other value opens the session embedded and either auto-fits or sizes from the
            // Separate resolution fields.
            switch (node.ConnectionPlace)
            {
                case "0":
                    connection.Citrix.ScreenSize = CitrixScreenSize.FullScreen;
                    break;
                case "1":
                    connection.Citrix.ScreenSize = VisionAppVreImporter.ToCitrixScreenSize(true, node);
                    break;
                default:
                    connection.OpenEmbedded = true;
                    if (IsTrue(node.AutoSize))
                    {
                        connection.Citrix.ScreenSize = CitrixScreenSize.Default;
                        // In the auto-size branch the sizing mode is set on the connection's RDP
                        // settings, not on its Citrix settings.
                        connection.RDP.ScreenSizingMode = RDPScreenSizingMode.AutoFit;
                    }
                    else
                    {
                        connection.Citrix.ScreenSize = VisionAppVreImporter.ToCitrixScreenSize(false, node);
                    }

                    break;
            }
        }

        /// <summary>
        /// Maps a remote desktop entry onto the RDP settings of the connection, reading every flag
        /// through IsTrue.
        /// </summary>
        private static void LoadRDPValues(vRDConfigConnectionsConnection node, Connection connection)
        {
            connection.ConnectionType = ConnectionType.RDPConfigured;
            connection.Url = node.ServerName;

            // The port is appended only when it is set, differs from 3389 and is not already on
            // the host; e.g. ServerName "srv" with Port "3390" gives "srv:3390", while Port "3389"
            // leaves "srv".
            if (!string.IsNullOrEmpty(node.Port) && node.Port != "3389" && !connection.Url.EndsWith(":" + node.Port))
            {
                connection.Url += ":" + node.Port;
            }

            connection.Console = IsTrue(node.Console);
            connection.AuthentificationLevel = VisionAppVreImporter.ToAuthentificationLevel(node.AuthenticationLevel);
            connection.KeyboardHook = VisionAppVreImporter.ToKeyboardHook(node.KeyboardMode);
            connection.SoundHook = VisionAppVreImporter.ToSoundHook(node.RemoteAudio);
            connection.UsesSmartDevices = IsTrue(node.SmartCard);
            connection.UsesHardDrives = IsTrue(node.LocalDrives);
            connection.UsesPrinters = IsTrue(node.Printer);
            connection.UsesClipboard = IsTrue(node.ClipBoard);
            connection.UsesSerialPorts = IsTrue(node.Serial);
            // These four source flags enable features while the targets disable them, so each is
            // inverted: DesktopBackground "True" gives DisableWallpaper false, and a missing or
            // other value gives true.
            connection.DisableWallpaper = !IsTrue(node.DesktopBackground);
            connection.DisableThemes = !IsTrue(node.Themes);
            connection.DisableBitmapCache = !IsTrue(node.BitmapCaching);
            connection.DisableFullWindowDrag = !IsTrue(node.WindowDrag);
            connection.ScreenColor = VisionAppVreImporter.ToScreenColor(node.RDPColorDepth);
            connection.AlternateShell = node.StartProgram;
            connection.ShellWorkingDirectory = node.WorkDir;
            connection.RDP.GatewayHostname = node.TSGServerName;

            // Same placement rules as the Citrix mapping: "0" full screen, "1" Tab resolution,
            // anything else embedded with auto-fit or the Separate resolution.
            switch (node.ConnectionPlace)
            {
                case "0":
                    connection.ScreenSize = ScreenSize.FullScreen;
                    break;
                case "1":
                    connection.ScreenSize = VisionAppVreImporter.ToScreenSize(true, node);
                    break;
                default:
                    connection.OpenEmbedded = true;
                    if (IsTrue(node.AutoSize))
                    {
                        connection.ScreenSize = ScreenSize.Default;
                        connection.RDP.ScreenSizingMode = RDPScreenSizingMode.AutoFit;
                    }
                    else
                    {
                        connection.ScreenSize = VisionAppVreImporter.ToScreenSize(false, node);
                    }
                    break;
            }
        }

        /// <summary>
        /// SSH and Telnet both become PuTTY connections that differ only in protocol type and in
        /// which port and session fields they read.
        /// </summary>
        private static void LoadSSHValues(vRDConfigConnectionsConnection node, Connection connection)
        {
            connection.ConnectionType = ConnectionType.PuttyConfigured;
            connection.Putty.ProtocolType = PuttyProtocolType.SSH;
            // An empty, non-numeric or out-of-range port becomes 0 through ToInt rather than
            // failing the import.
            connection.Putty.SessionPort = VisionAppVreImporter.ToInt(node.SSHPort);
            connection.Putty.SessionName = node.SSHPuTTYSession;
            connection.Putty.Host = node.ServerName;
        }

        private static void LoadTelnetValues(vRDConfigConnectionsConnection node, Connection connection)
        {
            connection.ConnectionType = ConnectionType.PuttyConfigured;
            connection.Putty.ProtocolType = PuttyProtocolType.Telnet;
            connection.Putty.SessionPort = VisionAppVreImporter.ToInt(node.TelnetPort);
            connection.Putty.SessionName = node.TelnetPuTTYSession;
            connection.Putty.Host = node.ServerName;
        }

        /// <summary>
        /// Maps a VNC entry; the port is appended to the host as host:port unless it is 5900 or
        /// already present, e.g. "vnc1" with "5901" gives "vnc1:5901".
        /// </summary>
        private static void LoadVNCValues(vRDConfigConnectionsConnection node, Connection connection)
        {
            connection.ConnectionType = ConnectionType.VNC;
            connection.VNC.Host = node.ServerName;

            if (node.VNCPort != "5900" && !connection.VNC.Host.EndsWith(":" + node.VNCPort))
            {
                connection.VNC.Host += ":" + node.VNCPort;
            }

            // Scaling is on for every auto-size mode except "2", including when the field is
            // missing.
            connection.VNC.Scaled = node.VNCAutoSizeMode != "2";
            connection.VNC.ViewOnly = IsTrue(node.VNCViewOnly);
        }

        /// <summary>
        /// Unknown or missing codes map to NotUsed, the same result as "0".
        /// </summary>
        private static AuthentificationLevel ToAuthentificationLevel(string level)
        {
            switch (level)
            {
                case "0":
                    return AuthentificationLevel.NotUsed;
                case "1":
                    return AuthentificationLevel.ConnectIfAuthUserFails;
                case "2":
                    return AuthentificationLevel.ConnectionWillNotConnectDieOnFail;
                default:
                    return AuthentificationLevel.NotUsed;
            }
        }

        /// <summary>
        /// Chooses the Tab or Separate resolution fields, then returns the preset whose width and
        /// height both equal them as strings. Text that differs in any way, such as "1024 " or
        /// "01024", or a pair with no preset returns Default.
        /// </summary>
        private static CitrixScreenSize ToCitrixScreenSize(bool embedded, vRDConfigConnectionsConnection node )
        {
            string y, x;

            if (embedded)
            {
                x = node.TabResolutionX;
                y = node.TabResolutionY;
            }
            else
            {
                x = node.SeparateResolutionX;
                y = node.SeparateResolutionY;
            }

            if (x == "640" && y == "480")
            {
                return CitrixScreenSize.RES_640x480;
            }

            if (x == "800" && y == "600")
            {
                return CitrixScreenSize.RES_800x600;
            }

            if (x == "1024" && y == "768")
            {
                return CitrixScreenSize.RES_1024x768;
            }

            if (x == "1152" && y == "864")
            {
                return CitrixScreenSize.RES_1152x864;
            }

            if (x == "1280" && y == "800")
            {
                return CitrixScreenSize.RES_1280x800;
            }

            if (x == "1280" && y == "1024")
            {
                return CitrixScreenSize.RES_1280x1024;
            }

            if (x == "1400" && y == "1050")
            {
                return CitrixScreenSize.RES_1400x1050;
            }

            if (x == "1440" && y == "900")
            {
                return CitrixScreenSize.RES_1440x900;
            }

            if (x == "1600" && y == "1024")
            {
                return CitrixScreenSize.RES_1600x1024;
            }

            if (x == "1600" && y == "1200")
            {
                return CitrixScreenSize.RES_1600x1200;
            }

            if (x == "1600" && y == "1280")
            {
                return CitrixScreenSize.RES_1600x1280;
            }

            if (x == "1680" && y == "1050")
            {
                return CitrixScreenSize.RES_1680x1050;
            }

            if (x == "1900" && y == "1200")
            {
                return CitrixScreenSize.RES_1900x1200;
            }

            if (x == "1920" && y == "1200")
            {
                return CitrixScreenSize.RES_1920x1200;
            }

            if (x == "2048" && y == "1536")
            {
                return CitrixScreenSize.RES_2048x1536;
            }

            if (x == "2560" && y == "2048")
            {
                return CitrixScreenSize.RES_2560x2048;
            }

            if (x == "3200" && y == "2400")
            {
                return CitrixScreenSize.RES_3200x2400;
            }

            if (x == "3840" && y == "2400")
            {
                return CitrixScreenSize.RES_3840x2400;
            }

            return CitrixScreenSize.Default;
        }

        /// <summary>
        /// Codes map "2" to 8 bpp, "1" to 16 bpp and "3" to 24 bpp; any other code falls back to 8
        /// bpp.
        /// </summary>
        private static CitrixColorDepth ToDesiredColor(string colors)
        {
            switch (colors)
            {
                case "2":
                    return CitrixColorDepth.Bpp8;
                case "1":
                    return CitrixColorDepth.Bpp16;
                case "3":
                    return CitrixColorDepth.Bpp24;
                default:
                    return CitrixColorDepth.Bpp8;
            }
        }

        /// <summary>
        /// Codes "0" to "4" map in order from Basic up to 128-bit; any other value gives Basic.
        /// </summary>
        private static CitrixEncryptionStrength ToEncryptionStrength(string encryptionStrength)
        {
            switch (encryptionStrength)
            {
                case "0":
                    return CitrixEncryptionStrength.Basic;
                case "1":
                    return CitrixEncryptionStrength.Logon;
                case "2":
                    return CitrixEncryptionStrength.protocol_SecureRcp40Bit;
                case "3":
                    return CitrixEncryptionStrength.protocol_SecureRcp56Bit;
                case "4":
                    return CitrixEncryptionStrength.protocol_SecureRcp128Bit;
                default:
                    return CitrixEncryptionStrength.Basic;
            }
        }

        /// <summary>
        /// Any parse failure, whether null, non-numeric or outside the int range, is swallowed and
        /// yields 0.
        /// </summary>
        private static int ToInt(string value )
        {
            try
            {
                return int.Parse(value);
            }
            catch
            {
                ;
            }

            return 0;
        }

        /// <summary>
        /// Unknown or missing codes map to Local, the same result as "0".
        /// </summary>
        private static KeyboardHook ToKeyboardHook(string hook)
        {
            switch (hook)
            {
                case "0":
                    return KeyboardHook.Local;
                case "1":
                    return KeyboardHook.OnRemote;
                case "2":
                    return KeyboardHook.InFullScreenMode;
                default:
                    return KeyboardHook.Local;
            }
        }

        /// <summary>
        /// Bit depths map to the matching preset, with "8" giving Default; an unknown or missing
        /// depth gives 24 bits rather than Default.
        /// </summary>
        private static ScreenColor ToScreenColor(string colors)
        {
            switch (colors)
            {
                case "8":
                    return ScreenColor.Default;
                case "15":
                    return ScreenColor.Screen15Bits;
                case "16":
                    return ScreenColor.Screen16Bits;
                case "24":
                    return ScreenColor.Screen24Bits;
                case "32":
                    return ScreenColor.Screen32Bits;
                default:
                    return ScreenColor.Screen24Bits;
            }
        }

        /// <summary>
        /// Same lookup as ToCitrixScreenSize but producing the RDP ScreenSize presets; both tables
        /// list the same resolutions and must be kept in step when one changes.
        /// </summary>
        private static ScreenSize ToScreenSize(bool embedded, vRDConfigConnectionsConnection node)
        {
            string y, x;

            if (embedded)
            {
                x = node.TabResolutionX;
                y = node.TabResolutionY;
            }
            else
            {
                x = node.SeparateResolutionX;
                y = node.SeparateResolutionY;
            }

            if (x == "640" && y == "480")
            {
                return ScreenSize.RES_640x480;
            }

            if (x == "800" && y == "600")
            {
                return ScreenSize.RES_800x600;
            }

            if (x == "1024" && y == "768")
            {
                return ScreenSize.RES_1024x768;
            }

            if (x == "1152" && y == "864")
            {
                return ScreenSize.RES_1152x864;
            }

            if (x == "1280" && y == "800")
            {
                return ScreenSize.RES_1280x800;
            }

            if (x == "1280" && y == "1024")
            {
                return ScreenSize.RES_1280x1024;
            }

            if (x == "1400" && y == "1050")
            {
                return ScreenSize.RES_1400x1050;
            }

            if (x == "1440" && y == "900")
            {
                return ScreenSize.RES_1440x900;
            }

            if (x == "1600" && y == "1024")
            {
                return ScreenSize.RES_1600x1024;
            }

            if (x == "1600" && y == "1200")
            {
                return ScreenSize.RES_1600x1200;
            }

            if (x == "1600" && y == "1280")
            {
                return ScreenSize.RES_1600x1280;
            }

            if (x == "1680" && y == "1050")
            {
                return ScreenSize.RES_1680x1050;
            }

            if (x == "1900" && y == "1200")
            {
                return ScreenSize.RES_1900x1200;
            }

            if (x == "1920" && y == "1200")
            {
                return ScreenSize.RES_1920x1200;
            }

            if (x == "2048" && y == "1536")
            {
                return ScreenSize.RES_2048x1536;
            }

            if (x == "2560" && y == "2048")
            {
                return ScreenSize.RES_2560x2048;
            }

            if (x == "3200" && y == "2400")
            {
                return ScreenSize.RES_3200x2400;
            }

            if (x == "3840" && y == "2400")
            {
                return ScreenSize.RES_3840x2400;
            }

            return ScreenSize.Default;
        }

        /// <summary>
        /// Unknown or missing codes map to RemoteComputer, the same result as "0".
        /// </summary>
        private static SoundHook ToSoundHook(string sound)
        {
            switch (sound)
            {
                case "0":
                    return SoundHook.RemoteComputer;
                case "1":
                    return SoundHook.Not;
                case "2":
                    return SoundHook.LocalComputer;
                default:
                    return SoundHook.RemoteComputer;
            }
        }
     }
}
