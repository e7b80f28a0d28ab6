using System;

namespace Daldevel.RemoteDesktopManager.Business.Importers.RoyalTSV2
{
    /// <summary>
    /// One property of an object of a Royal TS 2 document.
    /// </summary>
    [Serializable]
    public class NewDataSetKeyValuePairs
    {
        public string Key { get; set; }

        public string ObjectID { get; set; }

        public string Value { get; set; }
    }
}
