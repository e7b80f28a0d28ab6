using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Every property defaults to an empty string, never null, and DefaultValue("") lets
    /// serializers skip unset fields.
    /// </summary>
    [Serializable]
    public class AnalyticsOpenedConnectionEventItem
    {
        /// <summary>
        /// Name of the connection type.
        /// </summary>
        [DefaultValue("")]
        public string ConnectionType { get; set; } = string.Empty;
        /// <summary>
        /// Name of the subtype connection.
        /// </summary>
        [DefaultValue("")]
        public string ConnectionSubType { get; set; } = string.Empty;
        /// <summary>
        /// Launch mode or OpenAction. 
        /// </summary>
        [DefaultValue("")]
        public string OpenMode { get; set; } = string.Empty;

        public AnalyticsOpenedConnectionEventItem(string connectionType, string connectionSubType, string openMode)
        {
            // Null arguments become empty strings, keeping the never-null rule that the property
            // initializers set.
            ConnectionType = connectionType ?? string.Empty;
            ConnectionSubType = connectionSubType ?? string.Empty;
            OpenMode = openMode ?? string.Empty;
        }

        /// <summary>
        /// Parameterless constructor for serializers; the properties keep their empty-string
        /// defaults.
        /// </summary>
        public AnalyticsOpenedConnectionEventItem()
        {
        }
    }
}
