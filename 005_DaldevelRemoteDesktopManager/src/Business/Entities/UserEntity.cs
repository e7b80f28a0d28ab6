using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// A user of a data source, made of its account, security and profile records.
    /// </summary>
    public class UserEntity : ICloneable
    {
        public UserEntity()
        {
        }

        public UserEntity(UserAccountEntity userAccount, UserSecurityEntity userSecurity, UserProfileEntity userProfile)
        {
            UserAccount = userAccount;
            UserSecurity = userSecurity;
            UserProfile = userProfile;
        }

        /// <summary>
        /// The name shown for the user: the full name when there is one, else the login name.
        /// </summary>
        [XmlIgnore]
        public string Display => string.IsNullOrEmpty(FullName) ? Name : FullName;

        [XmlIgnore]
        public string FullName => UserAccount?.FullName;

        /// <summary>
        /// The user groups (as GUID strings) the user belongs to.
        /// </summary>
        public string[] Groups { get; set; } = new string[0];

        [XmlIgnore]
        public Guid ID => UserSecurity?.ID ?? Guid.Empty;

        [XmlIgnore]
        public string Name => UserSecurity?.Name;

        /// <summary>
        /// The names of the roles the user is a member of.
        /// </summary>
        public string[] Roles { get; set; }

        public UserAccountEntity UserAccount { get; set; }

        public UserProfileEntity UserProfile { get; set; }

        public UserSecurityEntity UserSecurity { get; set; }

        /// <summary>
        /// A new user with its security, account and profile parts in place.
        /// </summary>
        public static UserEntity Create()
        {
            return new UserEntity(new UserAccountEntity(), new UserSecurityEntity(), new UserProfileEntity());
        }

        /// <summary>
        /// A deep copy, made by a round trip through XML.
        /// </summary>
        public object Clone()
        {
            using (var reader = new StringReader(ToXml()))
            {
                return new XmlSerializer(GetType()).Deserialize(reader);
            }
        }

        /// <summary>
        /// Reads the user groups of the user from the data source into Groups.
        /// </summary>
        public string[] GetGroups()
        {
            Groups = SecurityManager.GetUserGroupInfos(ID).Select(g => g.ToString()).ToArray();
            return Groups;
        }

        /// <summary>
        /// The data kept with the account record: the user entity itself.
        /// </summary>
        public UserEntity GetMetaData()
        {
            return this;
        }

        public string ToXml()
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(GetType()).Serialize(writer, this);
                return writer.ToString();
            }
        }

        public override string ToString()
        {
            return Display;
        }
    }
}
