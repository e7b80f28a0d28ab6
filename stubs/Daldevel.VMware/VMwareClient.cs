// Stand-in for Daldevel.VMware, the maker's client of a VMware vSphere server (not here). Each
// server's virtual machines live in the local "vmware" data (see Stubs.LocalData): [{ "Host",
// "UserName", "Password", "VirtualMachines": [{ "Id", "Name" }] }]. StartVMRC hands the machine
// to the VMware Remote Console program through its vmrc:// link, as the real client does.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Daldevel.VMware
{
    public class VirtualMachine
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class VMwareCallResult
    {
        public VMwareCallResult(Exception error)
        {
            Error = error;
        }

        public bool Success => Error == null;

        public Exception Error { get; }
    }

    public class VMwareClient
    {
        private readonly string host;
        private readonly string userName;
        private readonly VirtualMachine[] machines;

        public VMwareClient(string host, string userName, string password)
        {
            this.host = host;
            this.userName = userName;
            var server = LocalData.Read("vmware").OfType<JObject>().FirstOrDefault(s =>
                string.Equals((string)s["Host"], host, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)s["UserName"], userName, StringComparison.OrdinalIgnoreCase));
            if (server == null || (string)server["Password"] != password)
            {
                throw new UnauthorizedAccessException("Cannot complete login due to an incorrect user name or password.");
            }
            machines = server["VirtualMachines"]?.ToObject<VirtualMachine[]>() ?? new VirtualMachine[0];
        }

        public VirtualMachine GetVM(string id)
        {
            return machines.FirstOrDefault(m => m.Id == id);
        }

        public VirtualMachine GetVMFromName(string name)
        {
            return machines.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public VMwareCallResult StartVMRC(VirtualMachine vm)
        {
            try
            {
                Process.Start("vmrc", "vmrc://" + Uri.EscapeDataString(userName ?? string.Empty) + "@" + host + "/?moid=" + Uri.EscapeDataString(vm.Id));
                return new VMwareCallResult(null);
            }
            catch (Win32Exception ex)
            {
                return new VMwareCallResult(ex);
            }
        }
    }
}
