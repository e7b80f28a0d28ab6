/*
 * Pairs a local key code and modifier mask with a remote key code and mask, plus an enabled flag.
 * Key codes start at -1 and masks at 0, the same values the DefaultValue attributes name, so
 * untouched fields can be left out of serialized output.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class MappedShortcut
    {
        public MappedShortcut()
        {
            Enabled = true;
            LocalKeyCode = -1;
            LocalMasks = 0;
            RemoteKeyCode = -1;
            RemoteMasks = 0;
        }

        [DefaultValue(true)]
        public bool Enabled { get; set; }

        [DefaultValue(-1)]
        public int LocalKeyCode { get; set; }

        [DefaultValue(0)]
        public uint LocalMasks { get; set; }

        [DefaultValue(-1)]
        public int RemoteKeyCode { get; set; }

        [DefaultValue(0)]
        public uint RemoteMasks { get; set; }
    }
}
