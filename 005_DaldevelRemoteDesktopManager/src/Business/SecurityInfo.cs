using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The rights of the logged user on a data source, kept by the offline engine so that the same
    /// rights apply while the data source is offline.
    /// </summary>
    public class SecurityInfo : ICanSerializeForOffline
    {
        public GroupInfoEntity[] AllGroupInfos { get; set; }

        public bool CanAdd { get; set; }

        public bool CanDelete { get; set; }

        public bool CanEdit { get; set; }

        public string[] CurrentRolesForOfflineOnly { get; set; }

        public CustomSecurity CustomSecurity { get; set; }

        public GroupInfoEntity[] GroupInfos { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsChangePasswordAllowed { get; set; }

        public string OfflineHash { get; set; }

        public string OfflineUser { get; set; }

        public UserEntity OfflineUserEntity { get; set; }

        public Repository[] Repositories { get; set; }

        public List<string> SecurityValues { get; set; }

        /// <summary>
        /// Set before the offline engine stores the object: only then are the offline-only values
        /// (roles and user) written.
        /// </summary>
        [XmlIgnore]
        public bool SerializeForOffline { get; set; }

        public Guid? UserInfoID { get; set; }

        public string UserOverrideString { get; set; }

        public bool ShouldSerializeCurrentRolesForOfflineOnly()
        {
            return SerializeForOffline;
        }

        public bool ShouldSerializeOfflineUserEntity()
        {
            return SerializeForOffline;
        }
    }
}
