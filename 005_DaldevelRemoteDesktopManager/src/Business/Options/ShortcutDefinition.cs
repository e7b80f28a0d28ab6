/*
 * Names a shortcut and holds its text and a mapping mode; the three-argument constructor sets all
 * three, while the parameterless one leaves them unset.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class ShortcutDefinition
    {
        public ShortcutDefinition()
        {
        }

        public ShortcutDefinition(string name, string shortcut, ShortcutMappingMode mode)
        {
            Mode = mode;
            Shortcut = shortcut;
            Name = name;
        }

        [DefaultValue(ShortcutMappingMode.ShortcutNotMapped)]
        public ShortcutMappingMode Mode { get; set; }

        [DefaultValue("")]
        public string Shortcut { get; set; }

        [DefaultValue("")]
        public string Name { get; set; }
    }
}
