/*
 * Holds serial-number details for an add-on entry and converts them to and from an XML string
 * through one shared XmlSerializer. A null or empty XML string yields a fresh instance with empty
 * text fields, which match the empty-string defaults the serializer leaves out on output. The
 * Serial setter rewrites lone carriage returns or line feeds into CRLF pairs, and FirstSerial
 * reads the first line of that text.
 */
using System.IO;
using RemoteDesktopManager.AddOn;
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Daldevel.Utils;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SerialDataEntryAddOn
    {
        public SerialDataEntryAddOn()
        {
        }

        /// <summary>
        /// Fixed identifier for this add-on type, shared by every instance because it is static.
        /// </summary>
        public static readonly Guid ADDON_ID = new Guid("{A067CAF6-848A-4f33-9926-D03F9702AAF5}");
    }

    [Serializable]
    public class SerialDataEntryConfiguration
    {
        public SerialDataEntryConfiguration()
        {
            Serial = string.Empty;
            RegistrationName = string.Empty;
            Software = string.Empty;
            Version = string.Empty;
        }

        /// <summary>
        /// Built on first use and reused for all later calls, since creating an XmlSerializer for a
        /// type is costly.
        /// </summary>
        private static XmlSerializer serializer;
        private static XmlSerializer Serializer
        {
            get
            {
                if (serializer == null)
                {
                    serializer = new XmlSerializer(typeof(SerialDataEntryConfiguration));
                }

                return serializer;
            }

        }

        public static SerialDataEntryConfiguration FromXml(string parameters)
        {
            if (string.IsNullOrEmpty(parameters))
            {
                return new SerialDataEntryConfiguration();
            }
            else
            {
                // The text is encoded as UTF-8 bytes and read back through a stream; malformed XML
                // makes Deserialize throw rather than return a default instance.
                using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(parameters)))
                {
                    return (SerialDataEntryConfiguration)Serializer.Deserialize(memoryStream);
                }
            }
        }

        public string ToXml()
        {
            using (var memoryStream = new MemoryStream())
            {
                Serializer.Serialize(memoryStream, this);
                // The written bytes are decoded as UTF-8 to give back the XML text.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        public string FirstSerial
        {
            get
            {
                return StringUtils.FirstLine(this.Serial);
            }
        }

        [DefaultValue("")]
        public string Software { get; set; }

        [DefaultValue("")]
        public string Version { get; set; }

        [DefaultValue("")]
        public string Serial
        {
            get
            {
                return serial;
            }
            set
            {
                // Every assigned value, including one set during deserialization, passes through
                // the line-ending rewrite.
                serial = ReplaceXmlLine(value);
            }
        }

        private string serial;

        /// <summary>
        /// Text that already holds a CRLF anywhere is returned as is, even if it also has lone
        /// breaks. Otherwise every CR becomes LF and every LF then becomes CRLF, so "a\nb\rc" turns
        /// into "a\nb\nc" and then "a\r\nb\r\nc".
        /// </summary>
        private static string ReplaceXmlLine(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            if (value.Contains("\r\n"))
            {
                return value;
            }
            
            //Missing window return
            if (value.IndexOf("\r") >= 0 || value.IndexOf("\n") >= 0)
            {
                return value.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
            }
 
            return value;
        }

        public string RegistrationName { get; set; }
    }
}
