/*
 * Flags for refreshing connections. Normal is zero, so only Force sets a bit.
 */
using System;

namespace Daldevel.RemoteDesktopManager
{
    [Flags]
    public enum RefreshConnectionsMode
    {
        Normal = 0,
        Force = 1
    }
}
