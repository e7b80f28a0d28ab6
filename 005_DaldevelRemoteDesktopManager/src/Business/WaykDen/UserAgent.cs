/*
 * Parses strings such as Agent/1.2.3 (Windows; 10 Pro) into WaykVersion 1.2.3, OSType Windows and
 * OSVersion 10 Pro. When the pattern doesn't match, all three stay null.
 */
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    public class UserAgent
    {
        public UserAgent(string userAgent)
        {
            var match = Regex.Match(userAgent, @"\w+\/([0-9]+\.[0-9]+\.[0-9]+)\s\((\w+)\;\s([a-zA-Z0-9\s\.]+)\)");
            if (match.Success)
            {
                WaykVersion = match.Groups[1].Value;
                OSType = match.Groups[2].Value;
                OSVersion = match.Groups[3].Value;
            }
        }
        public string WaykVersion { get; private set; }
        public string OSType { get; private set; }
        public string OSVersion { get; private set; }
    }
}
