namespace Daldevel.RemoteDesktopManager.Business.Models.DPS
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// One node of a repository's credential tree as the server returns it (GetCredentialTree):
    /// folders (ConnectionType.Group) hold Children; Parent is filled in on the client after
    /// loading, and is not serialised.
    /// </summary>
    public class EntrySummary
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public ConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The connection sub type, e.g. the name of a template or add-on type.
        /// </summary>
        public string ConnectionSubType { get; set; }

        /// <summary>
        /// The name of the credential, group or data entry sub type enum value.
        /// </summary>
        public string MasterSubType { get; set; }

        public EntrySummary[] Children { get; set; } = new EntrySummary[0];

        [JsonIgnore]
        public EntrySummary Parent { get; set; }

        public override string ToString() => this.Name;
    }
}
