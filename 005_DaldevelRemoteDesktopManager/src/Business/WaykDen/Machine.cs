/*
 * Immutable machine record whose equality and hash use Id alone, so two instances with the same Id
 * but different names or states count as one in sets and dictionaries. The raw user-agent string
 * is parsed once into UserAgent, and OS and Version are read from it.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    public class Machine
    {
        public Machine(Guid id, string name, string displayName, string userAgent, string denId, Guid groupId, bool connected, DateTime lastSeenUtc)
        {
            Id = id;
            Name = name;
            DisplayName = displayName;
            // A null userAgent makes Regex.Match throw inside the UserAgent constructor.
            UserAgent = new UserAgent(userAgent);
            DenId = denId;
            GroupId = groupId;
            Connected = connected;
            LastSeenUtc = lastSeenUtc;
        }

        public bool Connected { get; private set; }
        public string DenId { get;  private set; }
        public string DisplayName
        {
            get
            {
                // Only null falls back to Name; an empty display name is returned as is.
                if (displayName != null)
                    return displayName;

                return Name;
            }
            private set
            {
                displayName = value;
            }
        }
        private string displayName;
        public Guid GroupId { get; private set; }
        public Guid Id { get; private set; }
        /// <summary>
        /// Converted to local time on each read, using the machine's current time zone.
        /// </summary>
        public DateTime LastSeen => LastSeenUtc.ToLocalTime();
        public DateTime LastSeenUtc { get; private set; }
        public string Name { get; private set; }
        public string OS => UserAgent?.OSVersion;
        public UserAgent UserAgent { get; private set; }
        public string Version => UserAgent?.WaykVersion;

        public override bool Equals(object obj) => Equals(obj as Machine);

        public bool Equals(Machine machine)
        {
            if (machine == null)
                return false;

            return machine.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
