// Part of the stand-in for Daldevel.WaykDen: the Den's machines and machine groups, read from its
// record in the local "waykden" data for a signed-in Credential.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Daldevel.WaykDen.Credentials;
using Daldevel.WaykDen.Entities;

namespace Daldevel.WaykDen
{
    public class WebClient : IDisposable
    {
        private readonly Credential credential;

        public WebClient(Credential credential)
        {
            this.credential = credential;
        }

        public Task<IEnumerable<MachineGroup>> GetMachineGroups()
        {
            return Task.Run(() => (IEnumerable<MachineGroup>)(Den()["MachineGroups"]?.ToObject<MachineGroup[]>() ?? new MachineGroup[0]));
        }

        public Task<IEnumerable<Server>> GetServers()
        {
            return Task.Run(() => (IEnumerable<Server>)(Den()["Servers"]?.ToObject<Server[]>() ?? new Server[0]));
        }

        public void Dispose()
        {
        }

        private Newtonsoft.Json.Linq.JObject Den()
        {
            if (credential.GetAccessToken() == null)
            {
                throw new WaykDenResponseException(HttpStatusCode.Unauthorized, "Not signed in to the Den");
            }
            return DenStore.Find(credential.DenUri);
        }
    }
}

namespace Daldevel.WaykDen.Entities
{
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    public class MachineGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public class Server
    {
        public Guid Id { get; set; }

        public string MachineName { get; set; }

        public string DisplayName { get; set; }

        public string UserAgent { get; set; }

        public string DenId { get; set; }

        public Guid GroupId { get; set; }

        public ConnectionState ConnectionState { get; set; }

        public DateTime LastSeen { get; set; }
    }
}
