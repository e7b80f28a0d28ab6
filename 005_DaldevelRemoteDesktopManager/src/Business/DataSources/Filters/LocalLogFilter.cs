/*
 * Holds filter criteria for local log entries (message text, a list of type codes, an optional
 * date range and a version) and is XML-serializable through a pregenerated serializer assembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.Filters
{
    [Serializable()]
    [XmlSerializerAssemblyAttribute("RemoteDesktopManager.Core.XmlSerializers")]
    public class LocalLogFilter
    {
        /// <summary>
        /// The empty strings match the DefaultValue attributes, so the XML serializer leaves those
        /// members out while they are unchanged.
        /// </summary>
        public LocalLogFilter()
        {
            Message = string.Empty;
            Type = new List<int>();
            StartDate = null;
            EndDate = null;
            Version = string.Empty;
        }

        public DateTime? EndDate { get; set; }

        [DefaultValue("")]
        public string Message { get; set; }

        public DateTime? StartDate { get; set; }

        public List<int> Type { get; set; }

        [DefaultValue("")]
        public string Version { get; set; }
    }
}
