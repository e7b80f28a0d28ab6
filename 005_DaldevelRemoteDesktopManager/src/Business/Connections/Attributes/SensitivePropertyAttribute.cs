using System;

namespace Daldevel.RemoteDesktopManager.Business.Connections.Attributes
{
    /// <summary>
    /// Marks a field of an entry's settings that a vault keeps encrypted, and of which kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SensitivePropertyAttribute : Attribute
    {
        public SensitivePropertyAttribute(SensitivePropertyType type)
        {
            Type = type;
        }

        public SensitivePropertyType Type { get; private set; }
    }
}
