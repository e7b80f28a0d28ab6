/*
 * Holds one connection in its live, offline and original forms so they can be compared, with each
 * form exposed as XML text. The XML properties build their text lazily through GetXmlString. It
 * serializes a clone with passwords forced out, so the three strings share one format and the
 * caller's objects are left unchanged. Accept, the two engines and the repository fields are plain
 * properties that callers set and read.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class OfflineChange
    {
        bool originalConverted;

        Connection live;

        string liveXml;

        string offlineXml;

        string originalXml;

        public bool? Accept { get; set; }

        public ConnectionEngine Engine { get; set; }

        public Connection Live
        {
            get
            {
                return live;
            }
            set
            {
                if (value == null)
                {
                    live = null;
                    return;
                }
                // Stores a clone, so later edits to the passed connection do not change what
                // LiveXml serializes.
                live = value.Clone(true, true);
            }
        }

        public string LiveXml
        {
            get
            {
                // The text is built once and cached; an empty result is rebuilt on each read, and
                // assigning Live after a non-empty result does not refresh it.
                if (string.IsNullOrEmpty(liveXml))
                {
                    if (this.Live == null)
                    {
                        liveXml = string.Empty;
                    }
                    else
                    {
                        liveXml = GetXmlString(this.Live);
                    }
                }
                return liveXml;
            }
        }

        public Connection Offline { get; set; }

        public BaseOfflineEngine OfflineEngine { get; set; }

        public string OfflineXml
        {
            get
            {
                if (string.IsNullOrEmpty(offlineXml))
                {
                    if (this.Offline == null)
                    {
                        offlineXml = string.Empty;
                    }
                    else
                    {
                        offlineXml = GetXmlString(this.Offline);
                    }
                }
                return offlineXml;
            }
        }

        public string OriginalXml
        {
            get
            {
                if (originalConverted)
                {
                    return originalXml;
                }
                // A null or empty value is returned as it is, so a value assigned later can still
                // be converted.
                if (string.IsNullOrEmpty(originalXml))
                {
                    return originalXml;
                }
                else
                {
                    // The raw XML is loaded into a Connection and written back through
                    // GetXmlString, so it loses passwords and matches LiveXml and OfflineXml in
                    // format; the flag limits this to one conversion.
                    originalConverted = true;
                    var conn = SerializationManager.LoadObjectFromString<Connection>(originalXml, true);
                    originalXml = GetXmlString(conn);
                    return originalXml;
                }
            }
            set { originalXml = value; }
        }

        public string RepositoryID { get; set; }

        public string RepositoryName { get; set; }

        private static string GetXmlString(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            // Cloning keeps the SerializationMode change off the caller's connection.
            connection = connection.Clone(true, true);
            connection.SerializationMode = SerializationMode.ForceNoPassword;

            return SerializeConnection(connection);
        }


        private static string SerializeConnection(Connection connection)
        {
            SerializationMode serializationMode = connection.SerializationMode;
            try
            {
                // Only the Default mode is swapped for PreventEncryption; GetXmlString sets
                // ForceNoPassword first, so this branch is not taken on that path.
                if (connection.SerializationMode == SerializationMode.Default)
                {
                    connection.SerializationMode = SerializationMode.PreventEncryption;
                }
                return SerializationManager.SaveObjectToString(connection);
            }
            finally
            {
                // Restoring in finally puts the previous mode back even when serialization throws.
                connection.SerializationMode = serializationMode;
            }
        }
    }
}
