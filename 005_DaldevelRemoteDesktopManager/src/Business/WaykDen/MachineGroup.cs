/*
 * Immutable pair of a group Guid and its name, set only through the constructor.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business.WaykDen
{
    public class MachineGroup
    {
        public MachineGroup(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
    }
}
