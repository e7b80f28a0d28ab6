// Stand-in for OnePasswordManagement (not served by NuGet): reads a local 1Password keychain in
// the OPVault format (a folder with default/profile.js and default/band_*.js). The master
// password unlocks the profile's keys (PBKDF2-SHA512); each item is "opdata01" data (AES-256-CBC
// with an HMAC-SHA256 tag) under its own key; folders are kept apart (folders.js), so no item is
// one. Only the members that the callers use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace OnePasswordManagement
{
    public class Keychain
    {
        private readonly Dictionary<string, KeychainItem> items = new Dictionary<string, KeychainItem>();

        public Keychain(string path, string password)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("No keychain given", "folder");
            }
            var folder = Path.Combine(path, "default");
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("Keychain folder not found: " + folder);
            }

            var profile = ReadJson(Path.Combine(folder, "profile.js"));
            var generator = new Pkcs5S2ParametersGenerator(new Sha512Digest());
            generator.Init(Encoding.UTF8.GetBytes(password ?? string.Empty), Convert.FromBase64String((string)profile["salt"]), (int)profile["iterations"]);
            var derived = ((KeyParameter)generator.GenerateDerivedMacParameters(512)).GetKey();
            var masterKeys = KeysOf(OpData(Convert.FromBase64String((string)profile["masterKey"]), derived, "password"));
            var overviewKeys = KeysOf(OpData(Convert.FromBase64String((string)profile["overviewKey"]), derived, "password"));

            foreach (var band in Directory.GetFiles(folder, "band_*.js"))
            {
                foreach (var property in ReadJson(band).Properties())
                {
                    var data = (JObject)property.Value;
                    var itemKeys = ItemKeys(Convert.FromBase64String((string)data["k"]), masterKeys);
                    var overview = JObject.Parse(Encoding.UTF8.GetString(OpData(Convert.FromBase64String((string)data["o"]), overviewKeys, "item")));
                    var details = (string)data["d"];
                    items[property.Name] = new KeychainItem(property.Name, overview, details,
                        false, data["trashed"]?.Value<bool>() == true,
                        () => JObject.Parse(Encoding.UTF8.GetString(OpData(Convert.FromBase64String(details), itemKeys, "item"))));
                }
            }
        }

        public KeychainItem[] Items => items.Values.Where(i => !i.IsDeleted).OrderBy(i => i.Name).ToArray();

        public bool TryGetItem(string id, out KeychainItem item)
        {
            return items.TryGetValue(id ?? string.Empty, out item);
        }

        private static JObject ReadJson(string fileName)
        {
            // The files are JavaScript: "var profile={...};" or "ld({...});".
            var text = File.ReadAllText(fileName);
            int start = text.IndexOf('{'), end = text.LastIndexOf('}');
            return JObject.Parse(text.Substring(start, end - start + 1));
        }

        private static byte[] KeysOf(byte[] keyMaterial)
        {
            using (var sha = SHA512.Create())
            {
                return sha.ComputeHash(keyMaterial);
            }
        }

        private static byte[] ItemKeys(byte[] data, byte[] keys)
        {
            // IV (16) + encrypted keys (64) + HMAC-SHA256 tag (32).
            CheckTag(data, data.Length - 32, keys, "item key");
            return Decrypt(data.Skip(16).Take(data.Length - 48).ToArray(), data.Take(16).ToArray(), keys);
        }

        private static byte[] OpData(byte[] data, byte[] keys, string what)
        {
            if (data.Length < 64 || Encoding.ASCII.GetString(data, 0, 8) != "opdata01")
            {
                throw new ArgumentException("Invalid " + what + " data", what);
            }
            CheckTag(data, data.Length - 32, keys, what);
            var length = (int)BitConverter.ToInt64(data, 8);
            var plain = Decrypt(data.Skip(32).Take(data.Length - 64).ToArray(), data.Skip(16).Take(16).ToArray(), keys);
            return plain.Skip(plain.Length - length).ToArray();
        }

        private static void CheckTag(byte[] data, int length, byte[] keys, string what)
        {
            using (var hmac = new HMACSHA256(keys.Skip(32).Take(32).ToArray()))
            {
                if (!hmac.ComputeHash(data, 0, length).SequenceEqual(data.Skip(length).Take(32)))
                {
                    throw new ArgumentException("Wrong " + what, what);
                }
            }
        }

        private static byte[] Decrypt(byte[] data, byte[] iv, byte[] keys)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                using (var decryptor = aes.CreateDecryptor(keys.Take(32).ToArray(), iv))
                {
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }

    public class KeychainItem
    {
        private readonly Func<JObject> details;

        internal KeychainItem(string id, JObject overview, string encryptedData, bool isFolder, bool isDeleted, Func<JObject> details)
        {
            Id = id;
            Name = (string)overview["title"] ?? string.Empty;
            Url = (string)overview["url"] ?? string.Empty;
            EncryptedData = encryptedData;
            IsFolder = isFolder;
            IsDeleted = isDeleted;
            this.details = details;
        }

        public string Id { get; }

        public string Name { get; }

        public string Url { get; }

        public string EncryptedData { get; }

        public bool IsFolder { get; }

        public bool IsDeleted { get; }

        public string FindUsername()
        {
            return FindField("username");
        }

        public string FindPassword()
        {
            return (string)details()["password"] ?? FindField("password");
        }

        private string FindField(string designation)
        {
            return (details()["fields"] as JArray)?.OfType<JObject>()
                .Where(f => (string)f["designation"] == designation)
                .Select(f => (string)f["value"]).FirstOrDefault() ?? string.Empty;
        }
    }
}
