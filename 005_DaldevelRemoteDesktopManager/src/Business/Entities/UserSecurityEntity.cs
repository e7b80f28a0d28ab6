using System;
using System.Data;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The security record of a user (table UserSecurity): login, rights, repositories, license
    /// serials and the custom security settings.
    /// </summary>
    public class UserSecurityEntity
    {
        private CustomSecurity customSecurityEntity;

        public string AccountSettings { get; set; }

        /// <summary>
        /// The license serials assigned to the user, as XML.
        /// </summary>
        public string Assigned { get; set; }

        public int? AuthenticationType { get; set; }

        public bool CanAdd { get; set; }

        public bool CanAddCredentials { get; set; }

        public bool CanAddDataEntry { get; set; }

        public bool CanDelete { get; set; }

        public bool CanDeleteCredentials { get; set; }

        public bool CanDeleteDataEntry { get; set; }

        public bool CanEdit { get; set; }

        public bool CanEditCredentials { get; set; }

        public bool CanEditDataEntry { get; set; }

        /// <summary>
        /// The custom security settings, as XML.
        /// </summary>
        public string CustomSecurity { get; set; }

        /// <summary>
        /// The custom security settings read from CustomSecurity; setting it writes CustomSecurity.
        /// </summary>
        [XmlIgnore]
        public CustomSecurity CustomSecurityEntity
        {
            get
            {
                if (customSecurityEntity == null && !string.IsNullOrEmpty(CustomSecurity))
                {
                    customSecurityEntity = SerializationManager.LoadObjectFromString<CustomSecurity>(CustomSecurity, true);
                }

                return customSecurityEntity;
            }
            set
            {
                customSecurityEntity = value;
                CustomSecurity = value == null ? null : SerializationManager.SaveObjectToString(value);
            }
        }

        public DefaultBoolean DeleteSQLLogin { get; set; }

        public string Departments { get; set; }

        public bool HasAccessLauncher { get; set; }

        public bool HasAccessPVM { get; set; }

        public bool HasAccessRDM { get; set; } = true;

        public bool HasAccessWeb { get; set; }

        public bool HasAccessWebLogin { get; set; }

        public Guid ID { get; set; }

        public bool IsAdministrator { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsLockedOut { get; set; }

        /// <summary>
        /// True while ServerUserType was not read from the server but guessed.
        /// </summary>
        public bool IsServerUserTypeAssumed { get; set; }

        public string LoginEmail { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The repositories the user may use, as XML.
        /// </summary>
        public string Repositories { get; set; }

        public string SecurityKey { get; set; }

        public ServerUserType ServerUserType { get; set; }

        [XmlIgnore]
        public string ServerUserTypeString => ServerUserType.ToString();

        public string UPN { get; set; } = string.Empty;

        public UserLicenceTypeMode UserLicenceType { get; set; }

        public UserType UserType { get; set; }

        /// <summary>
        /// Encrypts a user setting with the user ID as the pass phrase.
        /// </summary>
        public static string ProtectUserInformation(Guid userID, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return UnsafeEncryptionManager.EncryptWithSalt(value, userID.ToString(), userID.ToString("N"));
        }

        /// <summary>
        /// Reverses ProtectUserInformation. A value stored as plain XML is returned as it is.
        /// </summary>
        public static string UnprotectUserInformation(Guid userID, string value)
        {
            if (string.IsNullOrEmpty(value) || SerializationManager.IsXml(value))
            {
                return value;
            }

            return UnsafeEncryptionManager.DecryptWithSalt(value, userID.ToString(), userID.ToString("N"));
        }

        public static UserSecurityEntity ToEntity(DataRow row)
        {
            var entity = new UserSecurityEntity
            {
                ID = DataRowHelper.GetGuidField(row, "ID"),
                Name = DataRowHelper.GetStringField(row, "Name"),
                UserType = (UserType)DataRowHelper.GetIntField(row, "UserType", 0),
                IsAdministrator = DataRowHelper.GetBoolField(row, "IsAdministrator", false),
                IsEnabled = DataRowHelper.GetBoolField(row, "IsEnabled", true),
                IsLockedOut = DataRowHelper.GetBoolField(row, "IsLockedOut", false),
                Departments = DataRowHelper.GetNullableStringField(row, "Departments"),
                SecurityKey = DataRowHelper.GetNullableStringField(row, "SecurityKey"),
                AccountSettings = DataRowHelper.GetNullableStringField(row, "AccountSettings"),
                CanAdd = DataRowHelper.GetBoolField(row, "CanAdd", false),
                CanDelete = DataRowHelper.GetBoolField(row, "CanDelete", false),
                CanEdit = DataRowHelper.GetBoolField(row, "CanEdit", false),
                CanAddCredentials = DataRowHelper.GetBoolField(row, "CanAddCredentials", false),
                CanAddDataEntry = DataRowHelper.GetBoolField(row, "CanAddDataEntry", false),
                CanEditCredentials = DataRowHelper.GetBoolField(row, "CanEditCredentials", false),
                CanEditDataEntry = DataRowHelper.GetBoolField(row, "CanEditDataEntry", false),
                CanDeleteCredentials = DataRowHelper.GetBoolField(row, "CanDeleteCredentials", false),
                CanDeleteDataEntry = DataRowHelper.GetBoolField(row, "CanDeleteDataEntry", false),
                UPN = DataRowHelper.GetNullableStringField(row, "UPN") ?? string.Empty,
                LoginEmail = DataRowHelper.GetNullableStringField(row, "LoginEmail"),
                Repositories = DataRowHelper.GetNullableStringField(row, "Repositories"),
                HasAccessRDM = DataRowHelper.GetBoolField(row, "HasAccessRDM", true),
                HasAccessPVM = DataRowHelper.GetBoolField(row, "HasAccessPVM", false),
                HasAccessWeb = DataRowHelper.GetBoolField(row, "HasAccessWeb", false),
                HasAccessWebLogin = DataRowHelper.GetBoolField(row, "HasAccessWebLogin", false),
                HasAccessLauncher = DataRowHelper.GetBoolField(row, "HasAccessLauncher", false),
                UserLicenceType = (UserLicenceTypeMode)DataRowHelper.GetIntField(row, "UserLicenceTypeMode", 0),
                Assigned = DataRowHelper.GetNullableStringField(row, "Assigned")
            };

            var authenticationType = DataRowHelper.GetIntField(row, "AuthenticationType", -1);
            entity.AuthenticationType = authenticationType < 0 ? null : authenticationType;
            entity.CustomSecurity = UnprotectUserInformation(entity.ID, DataRowHelper.GetNullableStringField(row, "CustomSecurity"));
            return entity;
        }

        public CustomSecurity GetCustomSecurityObject()
        {
            return CustomSecurityEntity;
        }

        /// <summary>
        /// CustomSecurity as it is stored: encrypted with the user ID.
        /// </summary>
        public string GetProtectCustomSecurity()
        {
            return ProtectUserInformation(ID, CustomSecurity);
        }

        public Repository[] GetRepositories()
        {
            return SerializationManager.LoadObjectFromString<Repository[]>(Repositories, true) ?? new Repository[0];
        }

        public UserSerial[] GetSerials()
        {
            return SerializationManager.LoadObjectFromString<UserSerial[]>(Assigned, true) ?? new UserSerial[0];
        }

        public void SaveRepositories(Repository[] repositories)
        {
            Repositories = SerializationManager.SaveObjectToString(repositories);
        }

        public void SaveSerials(UserSerial[] serials)
        {
            Assigned = SerializationManager.SaveObjectToString(serials);
        }
    }
}
