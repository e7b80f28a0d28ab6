/*
 * Turns a session list file in the vRDConfigurationFile XML format into RDP connections. Import
 * reads the text through GetContent and deserializes it. It then walks the nested folders
 * recursively through ProcessFolder and handles the top-level connection list through
 * ProcessFolderConnection. Both routes end in ConvertToConnection, which maps the string fields
 * through IsTrue and the To* helpers and builds a group path from the chain of parent folders. One
 * result list is shared across the whole walk, so folder connections come first, followed by
 * top-level connections.
 */
using Daldevel.RemoteDesktopManager.Business.Importers.VisionApp;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    /// <summary>
    /// Holds no state of its own: the only shared state is the result list passed down through the
    /// calls.
    /// </summary>
    public static class VisionAppVrdImporter
    {
        #region Methods

        /// <summary>
        /// Never returns null. A missing file shows an error and yields an empty array, so callers
        /// can always iterate the result.
        /// </summary>
        public static Connection[] Import(string fileName)
        {
            if (!File.Exists(fileName))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToFindTheVisionAppRemoteDesktopSessionList, false);
                return new Connection[0];
            }

            // The file is parsed from a string rather than loaded directly, so that the encoding
            // adjustments made in GetContent take effect.
            var doc = SerializationManager.LoadObjectFromString<vRDConfigurationFile>(GetContent(fileName), false);
            // A document with neither items nor connections gives an empty array, with no message
            // shown.
            if (doc == null || (doc.Items == null && doc.Connections == null))
            {
                return new Connection[0];
            }

            var result = new List<Connection>();

            if (doc.Items != null)
            {
                foreach (var items in doc.Items)
                {
                    // Each top-level folder is passed as its own first parent, so its name becomes
                    // the first segment of its connections' group. For example, connections
                    // directly in folder "Prod" get group "Prod".
                    ProcessFolder(new[] {items}, items, result);
                }
            }

            if (doc.Connections != null)
            {
                foreach (var folderConnection in doc.Connections)
                {
                    // Top-level connections belong to no folder, so their group ends up as an
                    // empty string.
                    ProcessFolderConnection(folderConnection, result);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns null only for a null entry. Every other entry yields a populated connection.
        /// </summary>
        private static Connection ConvertToConnection(FolderConnection folderConnection, IEnumerable<Folder> parents)
        {
            if (folderConnection == null)
            {
                return null;
            }

            // The instance starts from the configured RDP type, and each assignment below
            // overrides whatever default it came with.
            var connection = ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, false);
            connection.Name = folderConnection.Name;
            connection.Description = folderConnection.Description;
            connection.Group = GetGroupName(parents);
            // The server name is copied as is; the port is added later, after the screen and
            // device settings.
            connection.HostWithPort = folderConnection.ServerName;
            connection.SoundHook = ToSoundHook(folderConnection.Audio);
            connection.KeyboardHook = ToKeyboardHook(folderConnection.KeyboardMode);
            connection.ScreenColor = ToScreenColor(folderConnection.ColorDepth);
            connection.Console = IsTrue(folderConnection.Console);
            if (IsTrue(folderConnection.LocalDrives))
            {
                // Drive redirection is recorded as a single "true" entry, not a list of drives.
                // When the flag is off, the redirected drives keep whatever the new instance held.
                connection.RDP.RedirectedDrives = new [] { "true" };
            }
            connection.UsesSmartDevices = IsTrue(folderConnection.SmartCard);
            connection.UsesPrinters = IsTrue(folderConnection.Printer);
            connection.UsesSerialPorts = IsTrue(folderConnection.Serial);
            // This flag is inverted: a separate window means not embedded. BitmapCaching below is
            // inverted the same way, so caching on means DisableBitmapCache is false.
            connection.OpenEmbedded = !IsTrue(folderConnection.SeparateWindow);
            connection.UsesClipboard = IsTrue(folderConnection.Clipboard);
            connection.ScreenSize = ToScreenSize(folderConnection);
            connection.DisableBitmapCache = !IsTrue(folderConnection.BitmapCaching);
            // The port is appended only when it is set and differs from the default RDP port 3389,
            // so "srv" with port 3390 becomes "srv:3390". This runs after HostWithPort is set and changes
            // Url, so the order matters.
            if (!string.IsNullOrEmpty(folderConnection.Port) && folderConnection.Port != "3389")
                connection.Url += ":" + folderConnection.Port;

            return connection;
        }

        /// <summary>
        /// The file is first read as UTF-8, and any utf-16 declaration is rewritten so it agrees
        /// with that decoding. If the text does not start with "&lt;?xml", the file is read again
        /// as UTF-16 and returned without that rewrite.
        /// </summary>
        private static string GetContent(string fileName)
        {
            var content = FileUtils.ReadAllText(fileName, Encoding.UTF8).Replace("encoding=\"utf-16\"", "encoding=\"UTF-8\"");
            return content.StartsWith("<?xml") ? content : FileUtils.ReadAllText(fileName, Encoding.Unicode);
        }

        /// <summary>
        /// Joins the folder names from outermost to innermost with backslashes. For example,
        /// parents "Prod" and "Web" give "Prod\Web", and no parents give an empty string. TrimEnd
        /// drops every trailing backslash, including any at the end of the last folder's own name.
        /// </summary>
        private static string GetGroupName(IEnumerable<Folder> parents)
        {
            string result = string.Empty;
            foreach (var parent in parents)
            {
                result += parent.Name + "\\";
            }
            return result.TrimEnd('\\');
        }

        private static bool IsTrue(string value)
        {
            return value.AreCaseInsensitiveEquals("true");
        }

        /// <summary>
        /// Works depth first. A folder's own connections are added before its subfolders are
        /// visited, and null folders and null connections are skipped.
        /// </summary>
        private static void ProcessFolder(IEnumerable<Folder> parents, Folder folder, List<Connection> result)
        {
            if (folder == null)
            {
                return;
            }

            if (folder.Connection != null)
            {
                foreach (var folderConnection in folder.Connection)
                {
                    if (folderConnection != null)
                    {
                        var connection = ConvertToConnection(folderConnection, parents);
                        if (connection != null)
                        {
                            result.Add(connection);
                        }
                    }
                }
            }

            if (folder.Folder1 != null)
            {
                foreach (var subFolder in folder.Folder1)
                {
                    if (subFolder != null)
                    {
                        // Each child gets a fresh copy of the parent chain with itself appended,
                        // so sibling branches never share or alter one list. For example, Prod >
                        // Web gives the chain [Prod, Web].
                        var childParents = new List<Folder>();
                        childParents.AddRange(parents);
                        childParents.Add(subFolder);
                        ProcessFolder(childParents.ToArray(), subFolder, result);
                    }
                }
            }
        }

        private static void ProcessFolderConnection(FolderConnection folderConnection, List<Connection> result)
        {
            // An empty parent array makes the group an empty string.
            var connection = ConvertToConnection(folderConnection, new Folder[0]);
            if (connection == null)
            {
                return;
            }

            result.Add(connection);
        }

        private static KeyboardHook ToKeyboardHook(string hook)
        {
            // Unknown or missing values fall back to OnTheServer, the same as "0".
            switch (hook)
            {
                case "0":
                    return KeyboardHook.OnTheServer;
                case "1":
                    return KeyboardHook.OnTheClient;
                case "2":
                    return KeyboardHook.OnTheServerReversed;
                default:
                    return KeyboardHook.OnTheServer;
            }
        }

        private static ScreenColor ToScreenColor(string colors)
        {
            // Values are colour depths in bits. For example, "16" maps to HIColors16. Any other
            // value falls back to True, the same as "24".
            switch (colors)
            {
                case "8":
                    return ScreenColor.Colors256;
                case "15":
                    return ScreenColor.HIColors;
                case "16":
                    return ScreenColor.HIColors16;
                case "24":
                    return ScreenColor.True;
                case "32":
                    return ScreenColor.TrueHiColor;
                default:
                    return ScreenColor.True;
            }
        }

        private static ScreenSize ToScreenSize(FolderConnection node)
        {
            // Both values are matched as exact strings in pairs. "1024" with "768" gives
            // Res1024x768, while a pair not listed here, or one with extra whitespace, falls
            // through to Smart.
            var resolutionX = node.ResolutionX;
            var resolutionY = node.ResolutionY;

            if (resolutionX == "640" && resolutionY == "480")
                return ScreenSize.Res640x480;
            if (resolutionX == "800" && resolutionY == "600")
                return ScreenSize.Res800x600;
            if (resolutionX == "1024" && resolutionY == "768")
                return ScreenSize.Res1024x768;
            if (resolutionX == "1152" && resolutionY == "864")
                return ScreenSize.Res1152x864;
            if (resolutionX == "1280" && resolutionY == "800")
                return ScreenSize.Res1280x800;
            if (resolutionX == "1280" && resolutionY == "1024")
                return ScreenSize.Res1280x1024;
            if (resolutionX == "1400" && resolutionY == "1050")
                return ScreenSize.Res1400x1050;
            if (resolutionX == "1440" && resolutionY == "900")
                return ScreenSize.Res1440x900;
            if (resolutionX == "1600" && resolutionY == "1024")
                return ScreenSize.Res1600x1024;
            if (resolutionX == "1600" && resolutionY == "1200")
                return ScreenSize.Res1600x1200;
            if (resolutionX == "1600" && resolutionY == "1280")
                return ScreenSize.Res1600x1280;
            if (resolutionX == "1680" && resolutionY == "1050")
                return ScreenSize.Res1680x1050;
            if (resolutionX == "1900" && resolutionY == "1200")
                return ScreenSize.Res1900x1200;
            if (resolutionX == "1920" && resolutionY == "1200")
                return ScreenSize.Res1920x1200;
            if (resolutionX == "2048" && resolutionY == "1536")
                return ScreenSize.Res2048x1536;
            if (resolutionX == "2560" && resolutionY == "2048")
                return ScreenSize.Res2560x2048;
            if (resolutionX == "3200" && resolutionY == "2400")
                return ScreenSize.Res3200x2400;
            if (resolutionX == "3840" && resolutionY == "2400")
                return ScreenSize.Res3840x2400;

            return ScreenSize.Smart;
        }

        private static SoundHook ToSoundHook(string sound)
        {
            // Unknown or missing values fall back to DoNotPlay, the same as "0".
            switch (sound)
            {
                case "0":
                    return SoundHook.DoNotPlay;
                case "1":
                    return SoundHook.LeaveAtRemoteComputer;
                case "2":
                    return SoundHook.PlayOnClientComputer;
                default:
                    return SoundHook.DoNotPlay;
            }
        }

        #endregion
    }
}
