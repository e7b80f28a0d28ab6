using System;
using System.Data;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The account record of a user (table UserAccount).
    /// </summary>
    public class UserAccountEntity
    {
        public string ConnectionOverrides { get; set; }

        public DateTime CreationDate { get; set; }

        public string Data { get; set; }

        public string Email { get; set; }

        public string FullName { get; set; }

        public bool HasPrivateVault { get; set; }

        public Guid ID { get; set; }

        public bool IsChangePasswordAllowed { get; set; }

        public bool IsOwner { get; set; }

        public bool IsTemplate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public UserEntityPasswordFormat PasswordFormat { get; set; }

        public string PersonalConnections { get; set; }

        public bool ResetTwoFactor { get; set; }

        public string SecurityKey { get; set; }

        [XmlIgnore]
        public TwoFactorInfo TwoFactorInfo { get; set; }

        public bool UserMustChangePasswordAtNextLogon { get; set; }

        public static UserAccountEntity ToEntity(DataRow row)
        {
            return new UserAccountEntity
            {
                ID = DataRowHelper.GetGuidField(row, "ID"),
                ConnectionOverrides = DataRowHelper.GetNullableStringField(row, "ConnectionOverrides"),
                PersonalConnections = DataRowHelper.GetNullableStringField(row, "PersonalConnections"),
                FullName = DataRowHelper.GetStringField(row, "FullName"),
                IsTemplate = DataRowHelper.GetBoolField(row, "IsTemplate", false),
                Email = DataRowHelper.GetStringField(row, "Email"),
                IsOwner = DataRowHelper.GetBoolField(row, "IsOwner", false),
                Data = DataRowHelper.GetNullableStringField(row, "Data"),
                SecurityKey = DataRowHelper.GetNullableStringField(row, "SecurityKey"),
                ResetTwoFactor = DataRowHelper.GetBoolField(row, "ResetTwoFactor", false),
                PasswordFormat = (UserEntityPasswordFormat)DataRowHelper.GetIntField(row, "PasswordFormat", 0),
                UserMustChangePasswordAtNextLogon = DataRowHelper.GetBoolField(row, "UserMustChangePasswordAtNextLogon", false)
            };
        }
    }
}
