using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The description of a session recording, kept beside the recording file until it is saved to
    /// the data source log: named values such as ConnectionID, StartTime or FileSize.
    /// </summary>
    [Serializable]
    public class SessionRecordingInfo
    {
        private List<SessionRecordingAttribute> attributes = new List<SessionRecordingAttribute>();

        public SessionRecordingInfo()
        {
        }

        public SessionRecordingInfo(SessionRecordingInfo info)
        {
            attributes = info.attributes.Select(a => new SessionRecordingAttribute { Name = a.Name, Value = a.Value }).ToList();
        }

        [XmlArray("Attributes")]
        [XmlArrayItem("Attribute")]
        public SessionRecordingAttribute[] Attributes
        {
            get { return attributes.ToArray(); }
            set { attributes = value == null ? new List<SessionRecordingAttribute>() : value.ToList(); }
        }

        [XmlIgnore]
        public string Host
        {
            get { return GetAttribute("Host"); }
            set { SetAttribute("Host", value); }
        }

        [XmlIgnore]
        public SessionRecordingType RecordingType
        {
            get
            {
                int value;
                return int.TryParse(GetAttribute("RecordingType"), out value) ? (SessionRecordingType)value : default(SessionRecordingType);
            }
            set { SetAttribute("RecordingType", ((int)value).ToString()); }
        }

        /// <summary>
        /// Null when the value was never set.
        /// </summary>
        public string GetAttribute(string name)
        {
            return attributes.FirstOrDefault(a => a.Name == name)?.Value;
        }

        public void SetAttribute(string name, string value)
        {
            var attribute = attributes.FirstOrDefault(a => a.Name == name);
            if (attribute == null)
            {
                attributes.Add(new SessionRecordingAttribute { Name = name, Value = value });
            }
            else
            {
                attribute.Value = value;
            }
        }

        public class SessionRecordingAttribute
        {
            [XmlAttribute]
            public string Name { get; set; }

            [XmlAttribute]
            public string Value { get; set; }
        }
    }
}
