using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Where an external application (browser, VNC viewer, script engine, ...) is installed: its
    /// name, the option property holding the path the user set, the default folder and the
    /// executable that must be found there.
    /// </summary>
    public class InstallationPathInfo
    {
        /// <summary>
        /// The three flags and the process name at the end are given by the descriptors; nothing
        /// reads them.
        /// </summary>
        public InstallationPathInfo(string subType, string name, ConnectionType connectionType, string optionPropertyName, string defaultPath, string fileName,
            string description, string category, string url, string svgName, bool flag1, bool flag2, bool flag3, string processName)
        {
            SubType = subType;
            Name = name;
            ConnectionType = connectionType;
            OptionPropertyName = optionPropertyName;
            DefaultPaths = string.IsNullOrEmpty(defaultPath) ? null : new[] { defaultPath };
            CheckFileNames = string.IsNullOrEmpty(fileName) ? null : new[] { fileName };
            Description = description;
            Category = category;
            Url = url;
            SvgName = svgName;
        }

        public string Category { get; }

        /// <summary>
        /// The executables whose presence shows a folder holds the application.
        /// </summary>
        public string[] CheckFileNames { get; }

        public ConnectionType ConnectionType { get; }

        public string[] DefaultPaths { get; }

        public string Description { get; }

        public string Name { get; }

        /// <summary>
        /// The Option property holding the path; null when the path is kept in the custom
        /// installation path list.
        /// </summary>
        public string OptionPropertyName { get; }

        /// <summary>
        /// The paths the user set, without the defaults; an unset path is one empty string.
        /// </summary>
        public string[] PathValue => InstallationPathManager.GetPaths(this, false, false);

        public string SubType { get; }

        public string SvgName { get; }

        public string Url { get; }
    }
}
