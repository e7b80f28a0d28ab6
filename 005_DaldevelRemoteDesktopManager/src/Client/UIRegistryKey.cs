/*
 * Models one registry key as a tree node: its values and child keys sit in two lists created with
 * the object.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Principal;

namespace Client
{
    public class UIRegistryKey
    {
        /// <summary>
        /// readonly fixes the list reference, not its contents, so values and subkeys are added to
        /// these lists in place.
        /// </summary>
        public readonly List<UIRegistryKeyValue> RemoteRegistryKeyValues = new List<UIRegistryKeyValue>();
        public readonly List<UIRegistryKey> SubRemoteRegistryKeys = new List<UIRegistryKey>();
        public string FullPath { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }
}
