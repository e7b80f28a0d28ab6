using System;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV2
{
    /// <summary>
    /// A Royal TS 2 document: a data set whose only table holds one row per property of each
    /// object (ObjectID, Key, Value).
    /// </summary>
    [Serializable]
    [XmlRoot("NewDataSet", Namespace = "", IsNullable = false)]
    public class NewDataSet
    {
        [XmlElement("KeyValuePairs")]
        public NewDataSetKeyValuePairs[] Items { get; set; }
    }
}
