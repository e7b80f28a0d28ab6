/*
 * Holds a named custom path as a serializable pair; both strings start empty, matching their
 * DefaultValue attributes, so an XML serializer can omit unset values.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    [Serializable]
    public class CustomInstallationPath
    {
        public CustomInstallationPath()
        {
            Name = string.Empty;
            Path = string.Empty;
        }

        [DefaultValue("")]
        public string Name  { get; set; }

        [DefaultValue("")]
        public string Path { get; set; }
    }
}
