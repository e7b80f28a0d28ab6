/*
 * Records a session tool's ID and whether it is visible, both written as XML attributes; a new
 * instance has an empty ID and is visible.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class OptionSessionTool
    {
        public OptionSessionTool()
        {
            ID = string.Empty;
            Visible = true;
        }

        [XmlAttribute]
        [DefaultValue("")]
        public string ID { get; set; }

        [DefaultValue(true)]
        [XmlAttribute]
        public bool Visible { get; set; }
    }
}
