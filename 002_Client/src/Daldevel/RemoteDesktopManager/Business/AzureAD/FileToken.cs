/*
 * Keeps the authentication token cache in a TokenCache.dat file in a given directory, protected
 * for the current user through ProtectedData and stored as base64 text. The file is read once in
 * the constructor and rewritten in full after every cache change, both under the cache's lock.
 * Read and write errors are swallowed unless ThrowExceptions is set. Because the constructor's
 * load runs before any caller can set that flag, a missing or unreadable file at startup always
 * leaves the entries as they were.
 */
using Daldevel.ADAL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business.AzureAD
{
    public class FileToken : TokenCache
    {
        /// <summary>
        /// Lets Json.NET build objects through non-public constructors and set properties that have
        /// non-public setters, so AuthenticationResult entries survive the round trip.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ConstructorHandling =
                                  ConstructorHandling.AllowNonPublicDefaultConstructor,
            ContractResolver = new PrivateResolver()
        };

        private readonly string file;

        public FileToken(string filePath)
        {
            // For a directory "dir", the file is "dir/TokenCache.dat" on a slash-separated system.
            this.file = $"{filePath}{Path.DirectorySeparatorChar}TokenCache.dat";
            this.Load();
        }

        public bool ThrowExceptions { get; set; }

        protected override void HandleCacheChanged()
        {
            // The base handling runs first, so the saved file reflects the change.
            base.HandleCacheChanged();

            this.Save();
        }

        public void Save()
        {
            this.ExecuteLocked(() =>
            {
                try
                {
                    File.WriteAllText(this.file, Serialize(Entries));
                }
                catch (Exception ex)
                {if (ThrowExceptions) throw ex;
                }
            });
        }

        private void Load()
        {
            this.ExecuteLocked(() =>
            {
                try
                {
                    this.Entries = Deserialize(File.ReadAllText(this.file));
                }
                catch (Exception ex)
                {
                    if (ThrowExceptions) throw ex;
                }
            });
        }

        protected virtual string Serialize(Dictionary<string, AuthenticationResult> entries)
        {
            var @string = JsonConvert.SerializeObject(entries, SerializerSettings);

            // The JSON is encoded as UTF-8, protected with the CurrentUser scope and no extra
            // entropy, then base64-encoded. Deserialize undoes these steps in reverse order, so
            // only the same user can read the file back.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(@string), null, DataProtectionScope.CurrentUser));
        }

        protected virtual Dictionary<string, AuthenticationResult> Deserialize(string secureString)
        {
            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(secureString), null, DataProtectionScope.CurrentUser);

            return JsonConvert.DeserializeObject<Dictionary<string, AuthenticationResult>>(Encoding.UTF8.GetString(bytes), SerializerSettings);
        }

        private class PrivateResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var jsonProperty = base.CreateProperty(member, memberSerialization);

                // Only properties the default resolver left read-only are changed: one with a
                // private or internal setter becomes writable, while fields keep their setting.
                if (!jsonProperty.Writable)
                {
                    var propertyInfo = member as PropertyInfo;
                    var hasNonPublicSetter = propertyInfo?.GetSetMethod(true) != null;
                    jsonProperty.Writable = hasNonPublicSetter;
                }

                return jsonProperty;
            }
        }
    }
}
