// Stand-in for the Keeper SDK's KeeperSecurity.Configuration (not served by NuGet): the login
// configuration, a JSON object kept through the caller's IJsonConfigurationLoader, whose values
// are protected by the registered IConfigurationProtection unless SkipSecurity is set.
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace KeeperSecurity.Configuration
{
    public interface IJsonConfigurationLoader
    {
        byte[] LoadJson();

        void StoreJson(byte[] json);
    }

    public interface IConfigurationProtection
    {
        string Obscure(string data);

        string Clarify(string data);
    }

    public class ConfigurationProtectionFactory
    {
        private readonly Dictionary<string, IConfigurationProtection> protections = new Dictionary<string, IConfigurationProtection>();

        public void RegisterProtection(string name, IConfigurationProtection protection)
        {
            protections[name] = protection;
        }

        public IConfigurationProtection Resolve(string name)
        {
            return name != null && protections.TryGetValue(name, out var protection) ? protection : null;
        }
    }

    public class JsonConfigurationCache
    {
        private readonly IJsonConfigurationLoader loader;

        public JsonConfigurationCache(IJsonConfigurationLoader loader)
        {
            this.loader = loader;
        }

        public bool SkipSecurity { get; set; }

        public ConfigurationProtectionFactory ConfigurationProtection { get; set; }

        public string SecurityAlgorithm { get; set; }

        internal JObject Load()
        {
            var json = loader.LoadJson();
            return json == null || json.Length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(json));
        }

        internal void Store(JObject configuration)
        {
            loader.StoreJson(Encoding.UTF8.GetBytes(configuration.ToString()));
        }

        internal IConfigurationProtection Protection => SkipSecurity ? null : ConfigurationProtection?.Resolve(SecurityAlgorithm);
    }

    public interface IConfigurationStorage
    {
        string Get(string name);

        void Put(string name, string value);
    }

    public class JsonConfigurationStorage : IConfigurationStorage
    {
        private readonly JsonConfigurationCache cache;

        public JsonConfigurationStorage(JsonConfigurationCache cache)
        {
            this.cache = cache;
        }

        public string Get(string name)
        {
            var value = (string)cache.Load()[name];
            var protection = cache.Protection;
            return value == null || protection == null ? value : protection.Clarify(value);
        }

        public void Put(string name, string value)
        {
            var configuration = cache.Load();
            var protection = cache.Protection;
            configuration[name] = protection == null ? value : protection.Obscure(value);
            cache.Store(configuration);
        }
    }
}
