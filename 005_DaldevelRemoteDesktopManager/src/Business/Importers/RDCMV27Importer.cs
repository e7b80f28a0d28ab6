/*
 * Turns one groupServer record and its chain of parents (an RDCManFile root and group objects)
 * into a remote desktop Connection, which is appended to a list the caller supplies.
 * CreateConnection drives the work. It builds a group path from the parents' names, then asks a
 * Get* resolver for the effective element of each settings section and maps that element's string
 * fields onto the connection through small IsTrue and To* converters. Each resolver uses the
 * server's own element when its inherit is "none". Otherwise it walks the parent list from the
 * last entry toward the first, looking for the nearest parent that defines the section, and falls
 * back to the server's element or a fresh default. The class keeps no state, so its methods can be
 * called in any order.
 */
using Daldevel.RemoteDesktopManager.Business.Importers.RemoteDesktopConnectionManager;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    
    /// <summary>
    /// Static and stateless: every method works only on the objects passed in, so concurrent
    /// imports share nothing here.
    /// </summary>
    public static class RDCMV27Importer
    {
        /// <summary>
        /// Selects which settings array (logonCredentials, connectionSettings and so on)
        /// GetProperties and IsInherited examine on a root or group.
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
        /// Builds one connection from groupServer and adds it to result; a null groupServer adds
        /// nothing. parentList may be null or empty, in which case Group is null and every section
        /// comes from the server's own element or a default instance. result must not be null. Add
        /// is the last step, so an exception thrown earlier leaves result unchanged.
        /// </summary>
        public static void CreateConnection(groupServer groupServer, List<object> parentList, List<Connection> result)
        {
            if (groupServer == null)
            {
                return;
            }

            var recordSession = ConnectionService.CreateConnectionInstance(ConnectionType.RemoteDesktop, true);
            // HostWithPort gets the raw server name; the display name, when present, only labels
            // the connection.
            recordSession.HostWithPort = groupServer.groupServerProperties.name;
            recordSession.Name = groupServer.groupServerProperties.displayName ?? groupServer.groupServerProperties.name;
            recordSession.Description = groupServer.groupServerProperties.comment ?? string.Empty;
            recordSession.OpenEmbedded = true;
            // Group gets the backslash-separated path of parent names; for example, a root named
            // "Servers" and a group named "Prod" give "Servers\Prod".
            recordSession.Group = GetProperties(parentList);

            // CONNECTION SETTINGS
            connectionSettings connectionSettings = GetConnectionSettings(groupServer, parentList);

            // IsTrue compares case-insensitively with "true", so "True" turns console mode on and
            // any other text leaves it off.
            recordSession.Console = IsTrue(connectionSettings.connectToConsole);

            // Appends the port only when it is not the default RDP port and is not already on the
            // URL. For example, host "srv" with port "3390" gives "srv:3390". A missing port adds
            // nothing.
            if (!string.IsNullOrEmpty(connectionSettings.port) && connectionSettings.port != "3389" && !recordSession.Url.EndsWith(':' + connectionSettings.port))
            {
                recordSession.Url = recordSession.Url + ':' + connectionSettings.port;
            }

            recordSession.AlternateShell = StringUtils.NullToEmpty(connectionSettings.startProgram);
            recordSession.ShellWorkingDirectory = StringUtils.NullToEmpty(connectionSettings.workingDir);

            // LOCAL RESOURCES
            localResources localResources = GetLocalResources(groupServer, parentList);
            // Audio capture is turned off only by an exact "0", so an element that leaves
            // audioCaptureRedirection out turns capture on.
            recordSession.RDP.AudioCaptureRedirectionMode = ToAudioCaptureRedirection(localResources.audioCaptureRedirection);
            recordSession.UsesClipboard = IsTrue(localResources.redirectClipboard);
            recordSession.KeyboardHook = ToKeyboardHook(localResources.keyboardHook);
            recordSession.UsesSerialPorts = IsTrue(localResources.redirectPorts);
            recordSession.UsesSmartDevices = IsTrue(localResources.redirectSmartCards);
            recordSession.UsesPrinters = IsTrue(localResources.redirectPrinters);
            recordSession.UsesHardDrives = IsTrue(localResources.redirectDrives);
            // Quality and sound both fall back to Local for values their converters do not list.
            recordSession.RDP.AudioQualityMode = ToAudioQualityMode(localResources.audioRedirectionQuality);
            recordSession.SoundHook = ToSoundHook(localResources.audioRedirection);

            // LOGON CREDENTIALS
            logonCredentials logonCredentials = GetLogonCredentials(groupServer, parentList);
            // User name and domain are copied as they stand, including null when the resolved
            // element leaves them out; no password is read here.
            recordSession.HostUserName = logonCredentials.userName;
            recordSession.HostDomain = logonCredentials.domain;

            // REMOTE DESKTOP
            remoteDesktop remoteDesktop = GetRemoteDesktop(groupServer, parentList);
            recordSession.ScreenColor = ToScreenColor(remoteDesktop.colorDepth);

            // Full screen takes precedence when both fullScreen and sameSizeAsClientArea are
            // "true"; the size text is used only when neither flag is set.
            if (IsTrue(remoteDesktop.fullScreen))
            {
                recordSession.ScreenSize = global::Daldevel.RemoteDesktopManager.ScreenSize.FullScreen;
            }
            else if (IsTrue(remoteDesktop.sameSizeAsClientArea))
            {
                // Matching the client area is expressed as Auto size together with the
                // UpdateOnNewConnection sizing mode.
                recordSession.RDP.ScreenSizingMode = RDPScreenSizingMode.UpdateOnNewConnection;
                recordSession.ScreenSize = global::Daldevel.RemoteDesktopManager.ScreenSize.Auto;
            }
            else
            {
                recordSession.ScreenSize = ToScreenSize(remoteDesktop.size);
            }

            securitySettings securitySettings = GetSecuritySettings(groupServer, parentList);
            // An authentication value that is missing or not listed maps to None.
            recordSession.AuthentificationLevel = ToAuthentificationLevel(securitySettings.authentication);

            result.Add(recordSession);
        }

        /// <summary>
        /// Resolves the effective connectionSettings for the server. Example: the server's element
        /// has inherit "FromParent" and the parents are [root, A]. If A has its own element with
        /// inherit "none", that element is returned; if A has no element or its element also
        /// inherits, the root is checked next. If no parent supplies one, the server's own first
        /// element is used, or a new connectionSettings when the server has none.
        /// </summary>
        public static connectionSettings GetConnectionSettings(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.connectionSettings))
            {
                // Only the first element of the array is consulted, and inherit is compared
                // case-insensitively with "none".
                if (IsNone(groupServer.connectionSettings[0].inherit))
                {
                    return groupServer.connectionSettings[0];
                }
            }

            // section is the nearest defining parent object itself, not its properties element. A
            // parent that has no properties element also stops the search, and the result is then
            // null.
            object section = GetProperties(parents, PropertiesSection.ConnectionSettings);

            if (section == null)
            {
                // Reaching here means the server's element did not say "none" and no parent
                // supplied the section, so the server's own values are used as they stand.
                return GetFirstElementOrCreate(groupServer.connectionSettings);
            }
            
            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                // IsInherited stops only at a parent whose array is non-empty, so this returns
                // that parent's first element rather than a new one.
                return GetFirstElementOrCreate(root.connectionSettings);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.connectionSettings);
            }

            return null;
        }

        /// <summary>
        /// Resolves displaySettings with the same order: the server's own element marked "none",
        /// then the nearest defining parent, then the server's element or a new displaySettings.
        /// </summary>
        public static displaySettings GetDisplaySettings(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.displaySettings))
            {
                if (IsNone(groupServer.displaySettings[0].inherit))
                {
                    return groupServer.displaySettings[0];
                }
            }

            object section = GetProperties(parents, PropertiesSection.DisplaySettings);

            if (section == null)
            {
                return GetFirstElementOrCreate(groupServer.displaySettings);
            }

            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                return GetFirstElementOrCreate(root.displaySettings);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.displaySettings);
            }

            return null;
        }

        /// <summary>
        /// Resolves gatewaySettings by the same rules. A parent whose gatewaySettings array is
        /// empty is skipped, and the search continues toward the first entry of parents.
        /// </summary>
        public static gatewaySettings GetGatewaySettings(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.gatewaySettings))
            {
                if (IsNone(groupServer.gatewaySettings[0].inherit))
                {
                    return groupServer.gatewaySettings[0];
                }
            }

            object section = GetProperties(parents, PropertiesSection.GatewaySettings);

            if (section == null)
            {
                return GetFirstElementOrCreate(groupServer.gatewaySettings);
            }

            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                return GetFirstElementOrCreate(root.gatewaySettings);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.gatewaySettings);
            }

            return null;
        }

        /// <summary>
        /// CreateConnection reads the clipboard, drive, printer, port, smart card, keyboard and
        /// audio values from the element returned here, resolved by the same inherit rules.
        /// </summary>
        public static localResources GetLocalResources(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.localResources))
            {
                if (IsNone(groupServer.localResources[0].inherit))
                {
                    return groupServer.localResources[0];
                }
            }

            object section = GetProperties(parents, PropertiesSection.LocalResources);

            if (section == null)
            {
                return GetFirstElementOrCreate(groupServer.localResources);
            }
            
            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                return GetFirstElementOrCreate(root.localResources);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.localResources);
            }

            return null;
        }

        /// <summary>
        /// The returned element supplies userName and domain; a newly created logonCredentials
        /// leaves both at whatever its constructor sets.
        /// </summary>
        public static logonCredentials GetLogonCredentials(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.logonCredentials))
            {
                if (IsNone(groupServer.logonCredentials[0].inherit))
                {
                    return groupServer.logonCredentials[0];
                }
            }

            object section = GetProperties(parents, PropertiesSection.LogonCredentials);

            if (section == null)
            {
                return GetFirstElementOrCreate(groupServer.logonCredentials);
            }

            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                return GetFirstElementOrCreate(root.logonCredentials);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.logonCredentials);
            }

            return null;
        }

        /// <summary>
        /// The returned element supplies colorDepth, size and the fullScreen and
        /// sameSizeAsClientArea flags; resolution follows the same inherit rules.
        /// </summary>
        public static remoteDesktop GetRemoteDesktop(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.remoteDesktop))
            {
                if (IsNone(groupServer.remoteDesktop[0].inherit))
                {
                    return groupServer.remoteDesktop[0];
                }
            }

            object section = GetProperties(parents, PropertiesSection.RemoteDesktop);

            if (section == null)
            {
                return GetFirstElementOrCreate(groupServer.remoteDesktop);
            }

            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                return GetFirstElementOrCreate(root.remoteDesktop);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.remoteDesktop);
            }

            return null;
        }

        /// <summary>
        /// Only the authentication value of the returned element is used by CreateConnection.
        /// </summary>
        public static securitySettings GetSecuritySettings(groupServer groupServer, List<object> parents)
        {
            if (!ArrayUtils.IsNullOrEmpty(groupServer.securitySettings))
            {
                if (IsNone(groupServer.securitySettings[0].inherit))
                {
                    return groupServer.securitySettings[0];
                }
            }

            object section = GetProperties(parents, PropertiesSection.SecuritySettings);

            if (section == null)
            {
                return GetFirstElementOrCreate(groupServer.securitySettings);
            }

            RDCManFile root = section as RDCManFile;

            if (root != null)
            {
                return GetFirstElementOrCreate(root.securitySettings);
            }

            group group = section as group;

            if (group != null)
            {
                return GetFirstElementOrCreate(group.securitySettings);
            }

            return null;
        }

        /// <summary>
        /// Returns array[0], or for a null or empty array a new T built by the parameterless
        /// constructor that the new() constraint guarantees. The new instance is not stored back,
        /// so each call on an empty array yields a separate object.
        /// </summary>
        private static T GetFirstElementOrCreate<T>(T[] array) where T : new()
        {
            return ArrayUtils.IsNullOrEmpty(array) ? new T() : array[0];
        }

        /// <summary>
        /// Joins the names of all parents in list order into a path. A null or empty list gives
        /// null; if no parent has a name, the result is an empty string. Parents that are neither a
        /// root nor a group with a properties element, and parents with empty names, are left out.
        /// </summary>
        private static string GetProperties(List<object> parents)
        {
            if (parents == null || parents.Count == 0)
            {
                return null;
            }

            string path = string.Empty;

            foreach (var parent in parents)
            {
                string name = ToName(parent);
                if (!string.IsNullOrEmpty(name))
                {
                    path += name + '\\';
                }
            }

            // TrimEnd drops the separator after the last name, and also any backslashes that end
            // that name itself; for example, names "A" and "B\" give "A\B".
            return path.TrimEnd('\\');
        }

        /// <summary>
        /// Walks parents from the last index down to 0 and returns the first parent for which
        /// IsInherited is false. Example: for [root, A, B], where B's section array is empty and
        /// A's first element has inherit "none", A is returned. If every parent inherits, the
        /// result is null.
        /// </summary>
        private static object GetProperties(List<object> parents, PropertiesSection section)
        {
            if (parents == null || parents.Count == 0)
            {
                return null;
            }

            for (int i = parents.Count - 1; i > -1; i--)
            {
                var parent = parents[i];

                if (!IsInherited(parent, section))
                {
                    return ToProperties(parent);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when the parent lacks the section or its first element's inherit is
        /// something other than "none". A parent without a properties element, or an unrecognised
        /// parent type, counts as defining the section.
        /// </summary>
        private static bool IsInherited(object parent, PropertiesSection section)
        {
            // ToProperties returns the parent only when it is an RDCManFile or group with a
            // non-empty properties array, and null otherwise.
            object properties = ToProperties(parent);

            if (properties == null)
            {
                return false;
            }

            RDCManFile root = properties as RDCManFile;

            if (root != null)
            {
                // An empty or missing section array means this parent has nothing of its own, so
                // the caller keeps walking. Otherwise the first element's inherit decides: "none"
                // ends the walk here.
                switch (section)
                {
                    case PropertiesSection.LogonCredentials:
                        if (ArrayUtils.IsNullOrEmpty(root.logonCredentials))
                        {
                            return true;
                        }

                        return !IsNone(root.logonCredentials[0].inherit);
                    case PropertiesSection.ConnectionSettings:
                        if (ArrayUtils.IsNullOrEmpty(root.connectionSettings))
                        {
                            return true;
                        }

                        return !IsNone(root.connectionSettings[0].inherit);
                    case PropertiesSection.GatewaySettings:
                        if (ArrayUtils.IsNullOrEmpty(root.gatewaySettings))
                        {
                            return true;
                        }

                        return !IsNone(root.gatewaySettings[0].inherit);
                    case PropertiesSection.RemoteDesktop:
                        if (ArrayUtils.IsNullOrEmpty(root.remoteDesktop))
                        {
                            return true;
                        }

                        return !IsNone(root.remoteDesktop[0].inherit);
                    case PropertiesSection.LocalResources:
                        if (ArrayUtils.IsNullOrEmpty(root.localResources))
                        {
                            return true;
                        }

                        return !IsNone(root.localResources[0].inherit);
                    case PropertiesSection.SecuritySettings:
                        if (ArrayUtils.IsNullOrEmpty(root.securitySettings))
                        {
                            return true;
                        }

                        return !IsNone(root.securitySettings[0].inherit);
                    case PropertiesSection.DisplaySettings:
                        if (ArrayUtils.IsNullOrEmpty(root.displaySettings))
                        {
                            return true;
                        }
                        return !IsNone(root.displaySettings[0].inherit);
                }
            }
            else
            {
                group group = properties as group;

                if (group != null)
                {
                    // Each group case checks the same field as the matching root case.
                    switch (section)
                    {
                        case PropertiesSection.LogonCredentials:
                            if (ArrayUtils.IsNullOrEmpty(group.logonCredentials))
                            {
                                return true;
                            }

                            return !IsNone(group.logonCredentials[0].inherit);
                        case PropertiesSection.ConnectionSettings:
                            if (ArrayUtils.IsNullOrEmpty(group.connectionSettings))
                            {
                                return true;
                            }

                            return !IsNone(group.connectionSettings[0].inherit);
                        case PropertiesSection.GatewaySettings:
                            if (ArrayUtils.IsNullOrEmpty(group.gatewaySettings))
                            {
                                return true;
                            }

                            return !IsNone(group.gatewaySettings[0].inherit);
                        case PropertiesSection.RemoteDesktop:
                            if (ArrayUtils.IsNullOrEmpty(group.remoteDesktop))
                            {
                                return true;
                            }

                            return !IsNone(group.remoteDesktop[0].inherit);
                        case PropertiesSection.LocalResources:
                            if (ArrayUtils.IsNullOrEmpty(group.localResources))
                            {
                                return true;
                            }

                            return !IsNone(group.localResources[0].inherit);
                        case PropertiesSection.SecuritySettings:
                            if (ArrayUtils.IsNullOrEmpty(group.securitySettings))
                            {
                                return true;
                            }

                            return !IsNone(group.securitySettings[0].inherit);
                        case PropertiesSection.DisplaySettings:
                            if (ArrayUtils.IsNullOrEmpty(group.displaySettings))
                            {
                                return true;
                            }
                            return !IsNone(group.displaySettings[0].inherit);
                    }
                }
            }

            // Reached only for a section value that neither switch lists.
            return false;
        }

        /// <summary>
        /// Case-insensitive, so "None" and "NONE" also mark an element as self-contained.
        /// </summary>
        private static bool IsNone(string value)
        {
            return StringUtils.AreCaseInsensitiveEquals(value, "none");
        }

        /// <summary>
        /// Flags are stored as text; only a case-insensitive "true" counts, so "1" or "yes" read as
        /// false.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return StringUtils.AreCaseInsensitiveEquals(value, "true");
        }

        /// <summary>
        /// Any value other than an exact "0", including null or "2", turns audio capture on.
        /// </summary>
        private static bool ToAudioCaptureRedirection(string audioCaptureRedirection)
        {
            // AliasAudioCaptureRedirectionDisable = 0
            // AliasAudioCaptureRedirectionEnable = 1
            return audioCaptureRedirection != "0";
        }

        /// <summary>
        /// "1" and "2" both map to Dynamic; "0", null and any other text map to Local.
        /// </summary>
        private static RDPAudioQualityMode ToAudioQualityMode(string audioRedirectionQuality)
        {
            switch (audioRedirectionQuality)
            {
                case "0":
                    return RDPAudioQualityMode.Local;
                case "1":
                    return RDPAudioQualityMode.Dynamic;
                case "2":
                    return RDPAudioQualityMode.Dynamic; // Medium
                default:
                    return RDPAudioQualityMode.Local;
            }
        }

        /// <summary>
        /// "1" gives Require and "2" gives Warn; "0", null and any other text give None.
        /// </summary>
        private static AuthentificationLevel ToAuthentificationLevel(string level)
        {
            switch (level)
            {
                case "0":
                    return AuthentificationLevel.None;
                case "1":
                    return AuthentificationLevel.Require;
                case "2":
                    return AuthentificationLevel.Warn;
                default:
                    return AuthentificationLevel.None; // None
            }
        }

        /// <summary>
        /// "1" gives Remote and "2" gives RemoteFullscreenMode; "0", null and any other text give
        /// Local.
        /// </summary>
        private static KeyboardHook ToKeyboardHook(string hook)
        {
            switch (hook)
            {
                case "0":
                    return KeyboardHook.Local;
                case "1":
                    return KeyboardHook.Remote;
                case "2":
                    return KeyboardHook.RemoteFullscreenMode; 
                default:
                    return KeyboardHook.Local; // Local
            }
        }

        /// <summary>
        /// Reads the name from the first properties element. ToProperties has already checked that
        /// the array is non-empty, so index 0 is in range. Other parent types give null and are
        /// left out of the path.
        /// </summary>
        private static string ToName(object parent)
        {
            object properties = ToProperties(parent);

            RDCManFile root = properties as RDCManFile;
            group group = properties as group;

            if (root != null)
            {
                return root.properties[0].name;
            }
            else if (group != null)
            {
                return group.properties[0].name;
            }

            return null;
        }

        /// <summary>
        /// Returns the parent object itself, not its properties element, when it is an RDCManFile
        /// or group with at least one properties element; otherwise it returns null. Callers use it
        /// both as a type filter and as a presence check.
        /// </summary>
        private static object ToProperties(object parent)
        {
            RDCManFile root = parent as RDCManFile;

            if (root != null)
            {
                if (root.properties != null && root.properties.Length > 0)
                {
                    return root;
                }
            }

            group group = parent as group;

            if (group != null)
            {
                if (group.properties != null && group.properties.Length > 0)
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the bit-depth text exactly. "32" gives Color32bitsWimpped, and null or an
        /// unlisted depth such as "30" gives 24 bits.
        /// </summary>
        private static ScreenColor ToScreenColor(string colors)
        {
            switch (colors)
            {
                case "16":
                    return ScreenColor.Color16bits;
                case "15":
                    return ScreenColor.Color15Bits;
                case "8":
                    return ScreenColor.Color8bits;
                case "24":
                    return ScreenColor.Color24bits;
                case "32":
                    return ScreenColor.Color32bitsWimpped;
                default:
                    return ScreenColor.Color24bits; 
            }
        }

        /// <summary>
        /// The text must match exactly, with one space on each side of the x, as in "1024 x 768".
        /// "1024x768", null or an unlisted size give Auto.
        /// </summary>
        private static ScreenSize ToScreenSize(string size)
        {
            switch (size)
            {
                case "640 x 480":
                    return ScreenSize.Size640x480;
                case "800 x 600":
                    return ScreenSize.Size800x600;
                case "1024 x 768":
                    return ScreenSize.Size1024x768;
                case "1280 x 800":
                    return ScreenSize.Size1280x800;
                case "1280 x 1024":
                    return ScreenSize.Size1280x1024;
                case "1400 x 1050":
                    return ScreenSize.Size1400x1050;
                case "1440 x 900":
                    return ScreenSize.Size1440x900;
                case "1600 x 1024":
                    return ScreenSize.Size1600x1024;
                case "1600 x 1200":
                    return ScreenSize.Size1600x1200;
                case "1600 x 1280":
                    return ScreenSize.Size1600x1280;
                case "1680 x 1050":
                    return ScreenSize.Size1680x1050;
                case "1900 x 1200":
                    return ScreenSize.Size1900x1200;
                case "1920 x 1200":
                    return ScreenSize.Size1920x1200;
                case "2048 x 1536":
                    return ScreenSize.Size2048x1536;
                case "2560 x 2048":
                    return ScreenSize.Size2560x2048;
                case "3200 x 2400":
                    return ScreenSize.Size3200x2400;
                case "3840 x 2400":
                    return ScreenSize.Size3840x2400;
            }

            return ScreenSize.Auto; 
        }

        /// <summary>
        /// "0" plays sound locally, "1" leaves it at the remote computer and "2" does not play it.
        /// Missing or unknown values play sound locally.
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
                    return SoundHook.Local;// Local
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in declaration order so the struct can be passed to
        /// unmanaged code. Size is a 32-bit value and Window is a native pointer-sized handle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CryptProtectPromptStruct
        {
		    public Int32 Size;
		    public Int32 Flags;
		    public IntPtr Window;
		    /// <summary>
		    /// Marshalled as a pointer to a null-terminated UTF-16 string.
		    /// </summary>
		    [MarshalAs(UnmanagedType.LPWStr)] public string Message;
        }
        
        /// <summary>
        /// Pairs a 32-bit byte count with a pointer to unmanaged memory; sequential layout keeps
        /// Size ahead of Data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DataBlob
        {
	        public Int32 Size;
	        public IntPtr Data;
        }
    }
}
