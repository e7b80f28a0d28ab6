/*
 * Contract for views that expose an SSH terminal through a read-only property.
 */
using Daldevel.Protocols;

namespace Client.Interfaces
{
    public interface IDaldevelTerminalView
    {
        SshTerminal Terminal { get; }

    }
}
