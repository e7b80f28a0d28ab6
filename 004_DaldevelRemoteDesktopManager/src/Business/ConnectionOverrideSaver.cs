using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The entry overrides as they are stored: a list kept in XML (see ConnectionOverrideManager).
    /// </summary>
    [Serializable]
    public class ConnectionOverrideSaver
    {
        public ConnectionOverrideSaver()
        {
            Overrides = new List<BaseConnectionOverride>();
        }

        public ConnectionOverrideSaver(IEnumerable<BaseConnectionOverride> overrides)
        {
            Overrides = overrides.ToList();
        }

        public List<BaseConnectionOverride> Overrides { get; set; }

        /// <summary>
        /// The overrides as a data source keeps them: their XML, compressed, in Base64 (the form
        /// ConnectionOverrideManager reads back).
        /// </summary>
        public static string ToStringEncrypted(List<BaseConnectionOverride> overrides)
        {
            return CompressionUtils.CompressStringBase64(SerializationManager.SaveObjectToString(new ConnectionOverrideSaver(overrides)), CompressionUtilsMode.Ionic);
        }

        /// <summary>
        /// Adds the stored overrides to the list.
        /// </summary>
        public void Fill(List<BaseConnectionOverride> overrides)
        {
            overrides.AddRange(Overrides);
        }
    }
}
