using System;

namespace Daldevel.Utils
{
    /// <summary>
    /// Checks on version numbers written as text ("2023.1.12.0").
    /// </summary>
    public static class VersionUtils
    {
        /// <summary>
        /// True when the text is a version number (two to four parts).
        /// </summary>
        public static bool IsValid(string version)
        {
            return Version.TryParse(version, out _);
        }
    }
}
