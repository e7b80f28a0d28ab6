using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of vnc entries, kept on the entry.
    /// </summary>
    public class VNCConnection
    {
        public ARDSessionSelectRequestType ARDSessionSelectRequestType { get; set; }

        public VNCKeySymbol AltKeySymbol { get; set; }

        /// <summary>
        /// A new entry asks for the VNC password, as a session does for a type it does not name.
        /// </summary>
        public VNCAuthentificationType AuthentificationType { get; set; } = VNCAuthentificationType.None;

        public string ConfigFileName { get; set; }

        public VNCKeySymbol CtrlKeySymbol { get; set; }

        public int CustomCompressionLevel { get; set; }

        public bool DisableClipboard { get; set; }

        public string EmbeddedConfiguration { get; set; }

        public bool EmulateThreeButton { get; set; }

        public string Host { get; set; }

        public int JPEGCompressionLevel { get; set; }

        public VNCCursorMode MouseCursorMode { get; set; }

        public string MsDomain { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string MsPassword { get; set; }

        public string MsUser { get; set; }

        public string Options { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        public VNCEncoding PreferredEncoding { get; set; }

        public string ProxyHost { get; set; }

        public string RenderingEngine { get; set; }

        public bool RequestSharedSession { get; set; }

        public bool Scaled { get; set; }

        public VNCColorDepth ScreenColorDepth { get; set; }

        public int SelectDisplayIndex { get; set; }

        public VNCSelectDisplayMode SelectDisplayMode { get; set; }

        public VNCKeySymbol ShiftKeySymbol { get; set; }

        public bool SwapMouseButtons { get; set; }

        public bool TrackMouseMovement { get; set; }

        public VNCType VNCType { get; set; }

        public bool ViewOnly { get; set; }

        public VNCKeySymbol WindowskeySymbol { get; set; }

        public VNCEmbeddedType VNCEmbeddedType { get; set; }
    }
}
