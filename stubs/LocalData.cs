// Shared by the stand-ins of online services that are not here (PassMan.Client,
// TeamPassManagement, Dropbox.Api, ...): each keeps its data in a local JSON file,
// $STUBS_DATA_DIR/<name>.json, else ~/.local/share/Stubs/<name>.json. The stand-ins in InClient/
// (compiled into Client) use it too.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Client")]

namespace Stubs
{
    internal static class LocalData
    {
        internal static string GetFileName(string name)
        {
            var folder = Environment.GetEnvironmentVariable("STUBS_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Stubs");
            }
            return Path.Combine(folder, name + ".json");
        }

        internal static JArray Read(string name)
        {
            var fileName = GetFileName(name);
            return File.Exists(fileName) ? JArray.Parse(File.ReadAllText(fileName)) : new JArray();
        }

        internal static void Write(string name, JArray data)
        {
            var fileName = GetFileName(name);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, data.ToString());
        }
    }
}
