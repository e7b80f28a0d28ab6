/*
 * Converts a Remote Desktop Connection Manager session list into Connection objects. Import loads
 * the XML root and walks each file element, recursing through its groups while carrying an
 * ancestor list (the file first, then each nested group) down to every server. Servers from files
 * whose program version is 2.7 or later go to RDCMV27Importer; the rest are mapped here by
 * CreateConnection. Each settings section is resolved by inheritance: a server's own section wins
 * when its inherit value is "None", otherwise the nearest ancestor whose properties define that
 * section with inherit "None" is used. All connections are appended to one shared list, subgroups
 * before servers at each level.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Importers;
using Daldevel.RemoteDesktopManager.Business.Importers.RemoteDesktopConnectionManager;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using System.IO;
using System.Security.Cryptography;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    /// <summary>
    /// Stateless; every method works only on its arguments, and the shared result list is passed
    /// down explicitly.
    /// </summary>
    public static class RDCMImporter
    {
        /// <summary>
        /// Selects which settings array IsInherited inspects while GetProperties searches the
        /// ancestor chain.
        /// </summary>
        public enum PropertiesSection
        {
            LogonCredentials,
            ConnectionSettings,
            GatewaySettings,
            RemoteDesktop,
            LocalResources,
            SecuritySettings,
            DisplaySettings
        }
        /// <summary>
        /// Resolves one settings section for a server. Example: the server's entry has inherit
        /// "FromParent" and parents are [file, groupA, groupB]; groupB is checked first, and if its
        /// properties hold a connectionSettings entry with inherit "None", that entry is returned.
        /// </summary>
        public static connectionSettings GetConnectionSettings(groupServer groupServer, List<object> parents)
        {
            //If not empty and not inherited, return value defined in server.
            if (!ArrayUtils.IsNullOrEmpty(groupServer.connectionSettings) && IsNone(groupServer.connectionSettings[0].inherit))
            {
                // The server's own entry is authoritative only when it is explicitly marked as not
                // inheriting.
                return groupServer.connectionSettings[0];
            }

            // Searches ancestors from the closest outwards; a null result means no ancestor
            // qualified or the search hit an ancestor without properties.
            var props = GetProperties(parents, PropertiesSection.ConnectionSettings);
            // Falls back to the server's own entry even if it is marked as inheriting, or to a
            // fresh default instance when the server has none, so callers never receive null.
            if (props == null)
            {
                //Create empty properties if no properties are defined in the parent list.
                return GetFirstElementOrCreate(groupServer.connectionSettings);
            }

            // The found parent defines the section, so its first entry is used.
            return GetFirstElementOrCreate(props.connectionSettings);
        }

        /// <summary>
        /// Same resolution rules as GetConnectionSettings, applied to the displaySettings arrays.
        /// </summary>
        public static displaySettings GetDisplaySettings(groupServer groupServer, List<object> parents)
        {
            //If not empty and not inherited, return value defined in server.
            if (!ArrayUtils.IsNullOrEmpty(groupServer.displaySettings) && IsNone(groupServer.displaySettings[0].inherit))
            {
                return groupServer.displaySettings[0];
            }

            var props = GetProperties(parents, PropertiesSection.DisplaySettings);
            if (props == null)
            {
                //Create empty properties if no properties are defined in the parent list.
                return GetFirstElementOrCreate(groupServer.displaySettings);
            }

            return GetFirstElementOrCreate(props.displaySettings);
        }

        /// <summary>
        /// Same resolution rules, applied to the gatewaySettings arrays.
        /// </summary>
        public static gatewaySettings GetGatewaySettings(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.gatewaySettings) && IsNone(groupServer.gatewaySettings[0].inherit))
            {
                return groupServer.gatewaySettings[0];
            }

            var props = GetProperties(parents, PropertiesSection.GatewaySettings);
            if (props == null)
            {
                return GetFirstElementOrCreate(groupServer.gatewaySettings);
            }

            return GetFirstElementOrCreate(props.gatewaySettings);
        }

        /// <summary>
        /// Same resolution rules, applied to the localResources arrays.
        /// </summary>
        public static localResources GetLocalResources(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.localResources) && IsNone(groupServer.localResources[0].inherit))
            {
                return groupServer.localResources[0];
            }

            var props = GetProperties(parents, PropertiesSection.LocalResources);
            if (props == null)
            {
                return GetFirstElementOrCreate(groupServer.localResources);
            }

            return GetFirstElementOrCreate(props.localResources);
        }

        /// <summary>
        /// Same resolution rules, applied to the logonCredentials arrays.
        /// </summary>
        public static logonCredentials GetLogonCredentials(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.logonCredentials) && IsNone(groupServer.logonCredentials[0].inherit))
            {
                return groupServer.logonCredentials[0];
            }

            var props = GetProperties(parents, PropertiesSection.LogonCredentials);
            if (props == null)
            {
                return GetFirstElementOrCreate(groupServer.logonCredentials);
            }

            return GetFirstElementOrCreate(props.logonCredentials);
        }

        /// <summary>
        /// Same resolution rules, applied to the remoteDesktop arrays.
        /// </summary>
        public static remoteDesktop GetRemoteDesktop(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.remoteDesktop) && IsNone(groupServer.remoteDesktop[0].inherit))
            {
                return groupServer.remoteDesktop[0];
            }

            var props = GetProperties(parents, PropertiesSection.RemoteDesktop);
            if (props == null)
            {
                return GetFirstElementOrCreate(groupServer.remoteDesktop);
            }

            return GetFirstElementOrCreate(props.remoteDesktop);
        }

        /// <summary>
        /// Same resolution rules, applied to the securitySettings arrays.
        /// </summary>
        public static securitySettings GetSecuritySettings(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.securitySettings) && IsNone(groupServer.securitySettings[0].inherit))
            {
                return groupServer.securitySettings[0];
            }

            var props = GetProperties(parents, PropertiesSection.SecuritySettings);
            if (props == null)
            {
                return GetFirstElementOrCreate(groupServer.securitySettings);
            }

            return GetFirstElementOrCreate(props.securitySettings);
        }

        /// <summary>
        /// Each failure shows an error and returns an empty array rather than throwing, so callers
        /// can always iterate the result.
        /// </summary>
        public static Connection[] Import(string fileName)
        {
            if (!File.Exists(fileName))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheRemoteDescktopConnectionManagerSessionListX, fileName), false);
                return new Connection[] { };
            }

            // A null result is treated as a load failure of the XML document.
            var rdcmSessionList = SerializationManager.LoadObjectFromFile<RemoteDesktopConnectionManager.RDCMan>(fileName, true);
            if (rdcmSessionList == null)
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToLoadTheSessionFromTheXmlFileCrLfCrLfX, fileName), false);
                return new Connection[] { };
            }

            if (rdcmSessionList.file == null)
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToFindTheRootInTheXmlFileCrLfCrLfX, fileName), false);
                return new Connection[] { };
            }

            var result = new List<Connection>();
            // The root's programVersion is passed to every file, so the import path is chosen once
            // for the whole session list.
            foreach (RDCManFile file in rdcmSessionList.file)
            {
                ImportRDCManFile(file, result, rdcmSessionList.programVersion);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Version 2.7+ servers are converted entirely by RDCMV27Importer, which appends to the
        /// same result list.
        /// </summary>
        private static void CreateConnectionV27(groupServer groupServer, List<object> parentList, List<Connection> result)
        {
            RDCMV27Importer.CreateConnection(groupServer, parentList, result);

        }

        /// <summary>
        /// Maps one server onto a new RDP connection, resolving every section through the parent
        /// chain before reading it.
        /// </summary>
        private static void CreateConnection(groupServer groupServer, List<object> parentList, List<Connection> result, string version)
        {
            if (groupServer == null)
            {
                return;
            }

            // Version comparison is per numeric component, so "2.10" counts as newer than "2.7"; a
            // null or empty version takes the older mapping below.
            if (!string.IsNullOrEmpty(version) && new Version(version) >= new Version("2.7"))
            {
                CreateConnectionV27(groupServer, parentList, result);
                return;
            }

            // The name attribute becomes the host, displayName the visible name and comment the
            // description.
            var con = ConnectionService.CreateConnectionInstance(ConnectionType.RDPConfigured, true);

            con.HostWithPort = groupServer.name;
            con.Name = groupServer.displayName;
            con.Description = groupServer.comment;
            con.OpenEmbedded = true;
            // Group becomes the backslash-separated path of named ancestors.
            con.Group = GetGroup(parentList);

            //ConnectionSettings
            var connectionSettings = GetConnectionSettings(groupServer, parentList);
            con.Console = IsTrue(connectionSettings.connectToConsole);
            // Port 3389 and an empty port are skipped. Example: port "3390" and Url "srv" give
            // "srv:3390"; a Url already ending in ":3390" is left unchanged.
            if (!string.IsNullOrEmpty(connectionSettings.port) && connectionSettings.port != "3389") //Only add until the end of the url.
            {
                if(!con.Url.EndsWith(":" + connectionSettings.port))
                {
                    con.Url += ":" + connectionSettings.port;
                }
            }
            // Null start program and working directory become empty strings.
            con.AlternateShell = StringUtils.NullToEmpty(connectionSettings.startProgram);
            con.ShellWorkingDirectory = StringUtils.NullToEmpty(connectionSettings.workingDir);

            //Local Ressources
            var localRessources = GetLocalResources(groupServer, parentList);
            // Any value other than "0", including a missing one, turns audio capture on.
            con.RDP.AudioCaptureRedirectionMode = ToAudioCaptureRedirection(localRessources.audioCaptureRedirection);
            con.UsesClipboard = IsTrue(localRessources.redirectClipboard);
            con.KeyboardHook = ToKeyboardHook(localRessources.keyboardHook);
            con.UsesSerialPorts = IsTrue(localRessources.redirectPorts);
            con.UsesSmartDevices = IsTrue(localRessources.redirectSmartCards);
            con.UsesPrinters = IsTrue(localRessources.redirectPrinters);
            con.UsesHardDrives = IsTrue(localRessources.redirectDrives);
            con.RDP.AudioQualityMode = ToAudioQualityMode(localRessources.audioRedirectionQuality);
            con.SoundHook = ToSoundHook(localRessources.audioRedirection);

            //Logon Credentials
            var credentials = GetLogonCredentials(groupServer, parentList);
            // Only the user name and domain are copied from the credentials section.
            con.HostUserName = credentials.userName;
            con.HostDomain = credentials.domain;

            //RemoteDesktop
            var remoteDesktop = GetRemoteDesktop(groupServer, parentList);
            con.ScreenColor = ToScreenColor(remoteDesktop.colorDepth);
            // Full screen takes precedence over client-area sizing, which takes precedence over an
            // explicit size.
            if (IsTrue(remoteDesktop.fullScreen))
            {
                con.ScreenSize = ScreenSize.FullScreen;
            }
            else if (IsTrue(remoteDesktop.sameSizeAsClientArea))
            {
                // Matching the client area is mapped to stretching with aspect ratio at the
                // default size.
                con.RDP.ScreenSizingMode = RDPScreenSizingMode.StretchWithAspectRatio;
                con.ScreenSize = ScreenSize.Default;
            }
            else
            {
                // Sizes not listed in ToScreenSize fall back to ScreenSize.Default.
                con.ScreenSize = ToScreenSize(remoteDesktop.size);
            }

            //Security
            var security = GetSecuritySettings(groupServer, parentList);
            // "0", "1" and "2" map to distinct levels; anything else becomes None.
            con.AuthentificationLevel = ToAuthentificationLevel(security.authentication);

            result.Add(con);
        }

        /// <summary>
        /// Pairs a byte count with a pointer to unmanaged memory.
        /// </summary>
        public struct DataBlob
        {
            public Int32 Size;
            public IntPtr Data;
        }

        /// <summary>
        /// Groups a size, flags, a window handle and a message string.
        /// </summary>
        public struct CryptProtectPromptStruct
        {
            public Int32 Size;
            public Int32 Flags;
            public IntPtr Window;
            public string Message;
        }

        /// <summary>
        /// Null or empty arrays yield a new default instance; extra elements after the first are
        /// ignored.
        /// </summary>
        private static T GetFirstElementOrCreate<T>(T[] array) where T : new()
        {
            if (ArrayUtils.IsNullOrEmpty(array))
            {
                return new T();
            }

            return array[0];
        }

        /// <summary>
        /// Example: parents [file "Servers", group "Prod", group "Web"] give "Servers\Prod\Web".
        /// Unnamed ancestors are skipped; no parents returns null, while parents with no names
        /// return an empty string.
        /// </summary>
        private static string GetGroup(List<object> parents)
        {
            if (parents == null || parents.Count == 0)
            {
                return null;
            }

            string group = string.Empty;
            foreach (object parent in parents)
            {
                string name = ToName(parent);
                if (!string.IsNullOrEmpty(name))
                {
                    group += name + "\\";
                }
            }
            return group.TrimEnd('\\');
        }

        /// <summary>
        /// Returns the properties of the closest ancestor that defines the section without
        /// inheriting, or null.
        /// </summary>
        private static properties GetProperties(List<object> parents, PropertiesSection section)
        {
            //Only if there is a parent
            if (parents == null || parents.Count == 0)
            {
                return null;
            }
            //Do it in reverse order since we need the latest parent.
            for (int i = parents.Count - 1; i > -1; i--)
            {
                var parent = parents[i];

                //Check if the section are inherited.
                if (!IsInherited(parent, section))
                {
                    //Return the parent to be used
                    return ToProperties(parent);
                }
            }
            return null;
        }

        /// <summary>
        /// Imports one group subtree, extending the ancestor chain by this group for everything
        /// beneath it.
        /// </summary>
        private static void ImportGroup(group group, IEnumerable<object> parentList, List<Connection> result, string version)
        {
            if (group == null)
            {
                return;
            }

            // A new list per group keeps sibling subtrees from seeing each other's groups in their
            // chains.
            var parents = new List<object>();
            parents.AddRange(parentList);
            parents.Add(group);

            //Recursively import the subgroups
            if (group.group1 != null)
            {
                // Subgroups are imported before this group's own servers, which fixes the order of
                // the result.
                foreach (group subGroup in group.group1)
                {
                    ImportGroup(subGroup, parents, result, version);
                }
            }

            //Import the servers
            if (group.server != null)
            {
                foreach (groupServer groupServer in group.server)
                {
                    CreateConnection(groupServer, parents, result, version);
                }
            }
        }

        /// <summary>
        /// Entry point per file element; the file itself is the outermost ancestor, so its
        /// properties are the last ones consulted.
        /// </summary>
        private static void ImportRDCManFile(RDCManFile file, List<Connection> result, string version)
        {
            if (file == null)
            {
                return;
            }

            // Starts a fresh chain so files don't share ancestors.
            var parents = new List<object>();
            parents.Add(file);

            //Recursively import the subgroups
            if (file.group != null)
            {
                foreach (group subGroup in file.group)
                {
                    ImportGroup(subGroup, parents, result, version);
                }
            }

            //Import the servers
            if (file.server != null)
            {
                foreach (groupServer groupServer in file.server)
                {
                    CreateConnection(groupServer, parents, result, version);
                }
            }
        }

        /// <summary>
        /// A missing section counts as inherited so the search moves further out; a present section
        /// inherits unless its first entry says "None".
        /// </summary>
        private static bool IsInherited(object parent, PropertiesSection section)
        {
            properties props = ToProperties(parent);
            if (props == null)
            {
                // Objects that are neither a file nor a group with properties end the search in
                // GetProperties.
                return false;
            }
            switch (section)
            {
                case PropertiesSection.LogonCredentials:
                    if (ArrayUtils.IsNullOrEmpty(props.logonCredentials))
                    {
                        return true;
                    }
                    return !IsNone(props.logonCredentials[0].inherit);
                case PropertiesSection.ConnectionSettings:
                    if (ArrayUtils.IsNullOrEmpty(props.connectionSettings))
                    {
                        return true;
                    }
                    return !IsNone(props.connectionSettings[0].inherit);
                case PropertiesSection.GatewaySettings:
                    if (ArrayUtils.IsNullOrEmpty(props.gatewaySettings))
                    {
                        return true;
                    }
                    return !IsNone(props.gatewaySettings[0].inherit);
                case PropertiesSection.RemoteDesktop:
                    if (ArrayUtils.IsNullOrEmpty(props.remoteDesktop))
                    {
                        return true;
                    }
                    return !IsNone(props.remoteDesktop[0].inherit);
                case PropertiesSection.LocalResources:
                    if (ArrayUtils.IsNullOrEmpty(props.localResources))
                    {
                        return true;
                    }
                    return !IsNone(props.localResources[0].inherit);
                case PropertiesSection.SecuritySettings:
                    if (ArrayUtils.IsNullOrEmpty(props.securitySettings))
                    {
                        return true;
                    }
                    return !IsNone(props.securitySettings[0].inherit);
                case PropertiesSection.DisplaySettings:
                    if (ArrayUtils.IsNullOrEmpty(props.displaySettings))
                    {
                        return true;
                    }
                    return !IsNone(props.displaySettings[0].inherit);
                // Unlisted sections stop the search at the first ancestor checked.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Case-insensitive, so "none" and "NONE" also count as not inheriting.
        /// </summary>
        private static bool IsNone(string value)
        {
            return StringUtils.AreCaseInsensitiveEquals(value, "None");
        }

        /// <summary>
        /// Case-insensitive, so "true" also counts; any other text is false.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return StringUtils.AreCaseInsensitiveEquals(value, "True");
        }

        /// <summary>
        /// Only the exact string "0" disables capture.
        /// </summary>
        private static bool ToAudioCaptureRedirection(string audioCaptureRedirection)
        {
            if (audioCaptureRedirection == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// "1" and "2" both map to Medium; "0", missing or unknown values map to Dynamic.
        /// </summary>
        private static RDPAudioQualityMode ToAudioQualityMode(string audioRedirectionQuality)
        {
            switch (audioRedirectionQuality)
            {
                case "0":
                    return RDPAudioQualityMode.Dynamic;
                case "1":
                    return RDPAudioQualityMode.Medium; //High in RDCM
                case "2":
                    return RDPAudioQualityMode.Medium; //Low in RDCM
                default:
                    return RDPAudioQualityMode.Dynamic;
            }
        }

        /// <summary>
        /// Maps the authentication setting; unknown or missing values become None.
        /// </summary>
        private static AuthentificationLevel ToAuthentificationLevel(string level)
        {
            switch (level)
            {
                case "0":
                    return AuthentificationLevel.None;
                case "1":
                    return AuthentificationLevel.AbortConnectionIfFails;
                case "2":
                    return AuthentificationLevel.WarningIfFails;
                default:
                    return AuthentificationLevel.None;
            }

        }

        /// <summary>
        /// "0", "1" and "2" select where key combinations apply; anything else is treated as local.
        /// </summary>
        private static KeyboardHook ToKeyboardHook(string hook)
        {
            switch (hook)
            {
                case "0":
                    return KeyboardHook.OnLocalComputer;
                case "1":
                    return KeyboardHook.OnRemoteComputer;
                case "2":
                    return KeyboardHook.OnRemoteComputerFullScreenMode;
                default:
                    return KeyboardHook.OnLocalComputer;
            }
        }

        /// <summary>
        /// Names come only from the first properties entry of a file or group.
        /// </summary>
        private static string ToName(object parent)
        {
            properties props = ToProperties(parent);
            if (props != null)
            {
                return props.name;
            }
            return null;
        }

        /// <summary>
        /// Only RDCManFile and group are recognised; their first properties entry is returned,
        /// anything else yields null.
        /// </summary>
        private static properties ToProperties(object parent)
        {
            var file = parent as RDCManFile;
            if (file != null)
            {
                if (!ArrayUtils.IsNullOrEmpty(file.properties))
                {
                    return file.properties[0];
                }
            }

            var group = parent as group;
            if (group != null)
            {
                if (!ArrayUtils.IsNullOrEmpty(group.properties))
                {
                    return group.properties[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the color depth string exactly; unknown or missing values map to the same member
        /// as "24".
        /// </summary>
        private static ScreenColor ToScreenColor(string colors)
        {
            switch (colors)
            {
                case "16":
                    return ScreenColor.C16bit;
                case "15":
                    return ScreenColor.C15bit;
                case "8":
                    return ScreenColor._256;
                case "24":
                    return ScreenColor.C256bit;
                case "32":
                    return ScreenColor.QC24bit;
                default:
                    return ScreenColor.C256bit;
            }
        }

        /// <summary>
        /// Matches the exact "W x H" text including its spaces, so "1024x768" falls through to
        /// Default.
        /// </summary>
        private static ScreenSize ToScreenSize(string size)
        {
            switch (size)
            {
                case "640 x 480":
                    return ScreenSize.S_640x480;
                case "800 x 600":
                    return ScreenSize.S_800x600;
                case "1024 x 768":
                    return ScreenSize.S_1024x768;
                case "1280 x 800":
                    return ScreenSize.S_1280x800;
                case "1280 x 1024":
                    return ScreenSize.S_1280x1024;
                case "1400 x 1050":
                    return ScreenSize.XGA_SXGAPLUS;
                case "1440 x 900":
                    return ScreenSize.S_1440x900;
                case "1600 x 1024":
                    return ScreenSize.WXGA_Propietary;
                case "1600 x 1200":
                    return ScreenSize.UXGA;
                case "1600 x 1280":
                    return ScreenSize.UVGA;
                case "1680 x 1050":
                    return ScreenSize.S_1680x1050;
                case "1900 x 1200":
                    return ScreenSize.S_1900x1200;
                case "1920 x 1200":
                    return ScreenSize.S_1920x1200;
                case "2048 x 1536":
                    return ScreenSize.QXGA;
                case "2560 x 2048":
                    return ScreenSize.QSXGA;
                case "3200 x 2400":
                    return ScreenSize.QUXGA;
                case "3840 x 2400":
                    return ScreenSize.HDTV_WQUAD_UXGA;
                default:
                    return ScreenSize.Default;
            }
        }

        /// <summary>
        /// Unknown or missing values play sound locally, the same as "0".
        /// </summary>
        private static SoundHook ToSoundHook(string sound)
        {
            switch (sound)
            {
                case "0":
                    return SoundHook.Local;
                case "1":
                    return SoundHook.Remote;
                case "2":
                    return SoundHook.Disabled;
                default:
                    return SoundHook.Local;
            }
        }
    }
}
