namespace Daldevel.Utils
{
    using System;

    /// <summary>
    /// The machine and user names and the line separator of the running environment.
    /// </summary>
    public static class EnvironmentUtils
    {
        public static string MachineName => Environment.MachineName;

        /// <summary>
        /// The name of the logged-on user (without domain).
        /// </summary>
        public static string UserName => Environment.UserName;

        public static string NewLine => Environment.NewLine;
    }
}
