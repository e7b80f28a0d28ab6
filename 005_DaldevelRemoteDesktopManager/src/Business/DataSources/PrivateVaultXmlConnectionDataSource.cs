/*
 * Stores the signed-in user's private connections as encrypted XML through
 * PrivateConnectionManager, keyed to SecurityManager.UserInfoID. Loading fetches a cache ID, loads
 * that content, decrypts it and parses it with the inherited ReadXml. Saving serializes with
 * WriteXml, encrypts and hands the text back to the manager. HasSessionChanged and LoadData share
 * LastCacheID, so a cache ID fetched during the change check is reused by the next load. Caching,
 * session-caching and offline settings all come from the parent or active data source instead of
 * this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class PrivateVaultXmlConnectionDataSource : XmlConnectionDataSource
    {
        /// <summary>
        /// Cache ID fetched by HasSessionChanged and used once by the next LoadData. Empty means
        /// LoadData must fetch its own.
        /// </summary>
        private string LastCacheID { get; set; }

        public override bool CachingEnabled => PrivateVaultParentDataSource.CachingEnabled;

        public override bool IsCustomOffline => true;

        public override bool IsReadOnly
        {
            // The vault is also read-only whenever OfflineManager reports that the app is neither
            // online nor writable offline, whatever the stored flag says.
            get => base.IsReadOnly || !OfflineManager.IsOnlineOrWritableOffline;
            set => base.IsReadOnly = value;
        }

        [XmlIgnore]
        public override SessionCachingType SessionCachingType => ConnectionManager.DataSource.SessionCachingType;

        public override bool SupportOfflineMode => ConnectionManager.DataSource.SupportOfflineMode;

        protected override OfflineMode OfflineModeOverride => ConnectionManager.DataSource.OfflineMode;

        public override Connection[] GetConnections()
        {
            return LoadData();
        }
        
        /// <summary>
        /// Reads the vault through another data source's Security object and skips the cache ID
        /// lookup. Returns null when the raw text is empty or when decryption yields nothing.
        /// </summary>
        public Connection[] GetConnectionsNoCache(BaseConnectionDataSource dataSource)
        {
            string content = dataSource.Security.GetPrivateConnections();
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            content = DecryptContent(content);

            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            return ReadXml(content);
        }

        /// <summary>
        /// Returns null when serialization gives nothing or no user is signed in, so SaveData then
        /// reports failure. The lowercase user GUID is passed as both salt arguments, which is the
        /// first form DecryptContent tries.
        /// </summary>
        public string GetContent(IEnumerable<Connection> list)
        {
            string content = WriteXml(list.ToArray());

            if (string.IsNullOrEmpty(content) || !SecurityManager.UserInfoID.HasValue)
            {
                return null;
            }
            
            content = UnsafeEncryptionManager.EncryptWithSalt(content, SecurityManager.UserInfoID.Value.ToString().ToLowerInvariant(),
                SecurityManager.UserInfoID.Value.ToString().ToLowerInvariant());

            return content;
        }

        /// <summary>
        /// With no signed-in user the answer is always "unchanged". EveryRequest mode always
        /// reports a change. Otherwise the cache ID is fetched, kept in LastCacheID and compared
        /// with the ID recorded at the last load.
        /// </summary>
        public override bool HasSessionChanged()
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                return false;
            }

            if (SessionCachingType == SessionCachingType.EveryRequest)
            {
                return true;
            }

            LastCacheID = PrivateConnectionManager.GetPrivateConnectionCacheID();

            return LastCacheID != ConnectionCacheID;
        }
        public override IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            return LoadData();
        }
        
        /// <summary>
        /// A connection marked as deleted offline is routed to DeleteConnection, so replaying
        /// offline changes removes it instead of writing it back.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            if (connection.OfflineAction == OfflineAction.Deleted)
            {
                return DeleteConnection(connection);
            }

            return base.SaveConnection(connection);
        }

        public override bool? SaveConnectionCustomOffline(Connection connection)
        {
            return SaveConnection(connection);
        }

        public override bool ShouldSerializeOfflineMode()
        {
            return false;
        }

        /// <summary>
        /// Uses the ID from HasSessionChanged when there is one, so the check and the load see the
        /// same version. It then records that ID as ConnectionCacheID and clears LastCacheID, so a
        /// later load fetches a fresh ID.
        /// </summary>
        protected override Connection[] LoadData()
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                return new Connection[0];
            }

            string cacheID = LastCacheID;

            if (string.IsNullOrEmpty(cacheID))
            {
                cacheID = PrivateConnectionManager.GetPrivateConnectionCacheID();
            }

            string content = PrivateConnectionManager.LoadConnectionContent(cacheID, false);
            
            content = DecryptContent(content);

            Connection[] result = ReadXml(content);
            
            ConnectionCacheID = cacheID;
            LastCacheID = string.Empty;

            return result;
        }
        
        protected override bool SaveData(List<Connection> list)
        {
            // While a batch is open nothing is written and success is reported. The accumulated
            // list is saved when the batch ends.
            if (IsInBatch)
            {
                return true;
            }
            
            if (!SecurityManager.UserInfoID.HasValue)
            {
                LogManager.LogDebug("SaveData: SecurityManager.UserInfoID is null");
                return false;
            }

            string content = GetContent(list);

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            PrivateConnectionManager.SaveConnectionContent(content);
            // Refresh runs after every successful save.
            PrivateConnectionManager.Refresh();

            return true;
        }
        
        /// <summary>
        /// Returns an empty string instead of throwing, and callers treat that as no data. The
        /// lowercase GUID salt is tried first, then the uppercase form if a CryptographicException
        /// occurs. If both fail, the first exception is logged.
        /// </summary>
        private static string DecryptContent(string content)
        {
            if (!SecurityManager.UserInfoID.HasValue)
            {
                return string.Empty;
            }

            Guid userInfoId = SecurityManager.UserInfoID.Value;
            
            try
            {
                string salt = userInfoId.ToString().ToLowerInvariant();
                return UnsafeEncryptionManager.DecryptWithSalt(content, salt, salt);
            }
            catch (CryptographicException ex)
            {
                string salt = userInfoId.ToString().ToUpperInvariant();

                try
                {
                    return UnsafeEncryptionManager.DecryptWithSalt(content, salt, salt);
                }
                catch
                {
                    LogManager.LogDebug(ex, false, true);
                    return string.Empty;
                }
            }
        }
        
    }
}
