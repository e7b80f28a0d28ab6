// Stand-in for PassMan.Client, the Pleasant Password Server client (not served by NuGet): the
// server is not here, so its users and credential tree live in the local "passman" data (see
// Stubs.LocalData): [{ "Server": service endpoint, "Username", "Password", "Root": { "Id", "Name",
// "Credentials": [{ "Id", "Name", "Username", "Password", "Url", "Notes" }], "Children": [...] } }].
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PassMan.Client.ServiceModels;
using Stubs;

namespace PassMan.Client
{
    public class PassManAuthException : Exception
    {
        public PassManAuthException(string message) : base(message)
        {
        }
    }

    public class PassManClient : IDisposable
    {
        private readonly JObject root;

        public PassManClient(string tokenEndPoint, string serviceEndPoint, string userName, string password, Func<bool> untrustedCertificateQuery)
        {
            var user = LocalData.Read("passman").OfType<JObject>().FirstOrDefault(u =>
                string.Equals(((string)u["Server"])?.TrimEnd('/'), serviceEndPoint?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)u["Username"], userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || (string)user["Password"] != password)
            {
                throw new PassManAuthException("The user name or password is incorrect.");
            }
            root = (JObject)user["Root"] ?? new JObject();
        }

        public Guid GetRootCredentialGroupId()
        {
            return root.ToObject<SCredentialGroup>().Id;
        }

        public SCredentialGroup GetDatabaseHierarchy()
        {
            return root.ToObject<SCredentialGroup>();
        }

        public SCredential GetCredential(Guid id)
        {
            return FindCredential(id).ToObject<SCredential>();
        }

        public string GetCredentialPassword(Guid id)
        {
            return (string)FindCredential(id)["Password"];
        }

        public void Dispose()
        {
        }

        private JObject FindCredential(Guid id)
        {
            var credential = root.DescendantsAndSelf().OfType<JObject>()
                .Where(o => o.Parent?.Parent is JProperty property && property.Name == "Credentials")
                .FirstOrDefault(o => Guid.TryParse((string)o["Id"], out var found) && found == id);
            if (credential == null)
            {
                throw new KeyNotFoundException("Credential " + id + " was not found.");
            }
            return credential;
        }
    }
}

namespace PassMan.Client.ServiceModels
{
    public class SCredential
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Username { get; set; }

        public string Url { get; set; }

        public string Notes { get; set; }
    }

    public class SCredentialGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<SCredential> Credentials { get; set; } = new List<SCredential>();

        public List<SCredentialGroup> Children { get; set; } = new List<SCredentialGroup>();
    }
}
