using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The profile record of a user (table UserProfile): name, company and contact details.
    /// </summary>
    public class UserProfileEntity
    {
        public string Address { get; set; }

        public string CellPhone { get; set; }

        public string CompanyName { get; set; }

        public string CountryCode { get; set; }

        public string CountryName { get; set; }

        public DateTime CreationDate { get; set; }

        public string Culture { get; set; }

        public string Department { get; set; }

        public string Fax { get; set; }

        public string FirstName { get; set; }

        public string GravatarEmail { get; set; }

        public Guid ID { get; set; }

        public string JobTitle { get; set; }

        public string LastName { get; set; }

        public string Phone { get; set; }

        public string Serial { get; set; }

        public string State { get; set; }

        public bool SubscribeToNewsletter { get; set; }

        public Guid UserID { get; set; }

        public string Workphone { get; set; }

        public static UserProfileEntity ToEntity(DataRow row)
        {
            return new UserProfileEntity
            {
                ID = DataRowHelper.GetGuidField(row, "UserProfile.ID"),
                FirstName = DataRowHelper.GetStringField(row, "FirstName"),
                LastName = DataRowHelper.GetStringField(row, "LastName"),
                CompanyName = DataRowHelper.GetStringField(row, "CompanyName"),
                Phone = DataRowHelper.GetStringField(row, "Phone"),
                Fax = DataRowHelper.GetStringField(row, "Fax"),
                State = DataRowHelper.GetStringField(row, "State"),
                Address = DataRowHelper.GetStringField(row, "Address"),
                CountryCode = DataRowHelper.GetStringField(row, "CountryCode"),
                CountryName = DataRowHelper.GetStringField(row, "CountryName"),
                GravatarEmail = DataRowHelper.GetStringField(row, "GravatarEmail"),
                SubscribeToNewsletter = DataRowHelper.GetBoolField(row, "SubscribeToNewsletter", false),
                UserID = DataRowHelper.GetGuidField(row, "UserID"),
                Workphone = DataRowHelper.GetStringField(row, "Workphone"),
                CellPhone = DataRowHelper.GetStringField(row, "CellPhone"),
                JobTitle = DataRowHelper.GetStringField(row, "JobTitle"),
                Department = DataRowHelper.GetStringField(row, "Department"),
                Serial = DataRowHelper.GetStringField(row, "Serial"),
                Culture = DataRowHelper.GetStringField(row, "Culture")
            };
        }
    }
}
