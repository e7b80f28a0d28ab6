using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Daldevel.Protocols
{
    /// <summary>
    /// The SSH host keys and TLS certificates the user chose to remember, one "key value" line each
    /// in the user's configuration folder (Daldevel/known_hosts).
    /// </summary>
    internal static class KnownHosts
    {
        private static readonly object fileLock = new object();

        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Daldevel", "known_hosts");

        public static string Read(string key)
        {
            lock (fileLock)
            {
                if (!File.Exists(FilePath))
                {
                    return null;
                }

                return File.ReadAllLines(FilePath)
                    .Where(x => x.StartsWith(key + " "))
                    .Select(x => x.Substring(key.Length + 1))
                    .LastOrDefault();
            }
        }

        public static void Write(string key, string value)
        {
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Where(x => !x.StartsWith(key + " ")).ToList() : new List<string>();
                lines.Add(key + " " + value);
                File.WriteAllLines(FilePath, lines);
            }
        }
    }
}
