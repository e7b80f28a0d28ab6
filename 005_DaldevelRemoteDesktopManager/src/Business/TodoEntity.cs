using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A to-do item of an entry (table Todo).
    /// </summary>
    public class TodoEntity
    {
        public Guid? AssignedToUserID { get; set; }

        public DateTime? ClosedDate { get; set; }

        public string Comment { get; set; }

        public Guid? ConnectionID { get; set; }

        public DateTime CreationDate { get; set; }

        public string CustomField1 { get; set; }

        public string CustomField2 { get; set; }

        public string CustomField3 { get; set; }

        public string Data { get; set; }

        public DateTime? DueDate { get; set; }

        public Guid ID { get; set; }

        public bool IsPrivate { get; set; }

        public string Name { get; set; }

        public int Priority { get; set; }

        public int? Status { get; set; }

        public TodoStatus StatusValue => (TodoStatus)(Status ?? 0);

        public Guid? UserInfoID { get; set; }

        public void FromDataRow(DataRow row)
        {
            ID = DataRowHelper.GetGuidField(row, "ID");
            ConnectionID = DataRowHelper.GetGuidField(row, "ConnectionID");
            DueDate = DataRowHelper.GetNullableDateTimeField(row, "DueDate");
            Name = DataRowHelper.GetStringField(row, "Name");
            Priority = DataRowHelper.GetIntField(row, "Priority", 0);
            Data = DataRowHelper.GetNullableStringField(row, "Data");
            ClosedDate = DataRowHelper.GetNullableDateTimeField(row, "ClosedDate");
            IsPrivate = DataRowHelper.GetBoolField(row, "IsPrivate", false);
            CustomField1 = DataRowHelper.GetStringField(row, "CustomField1");
            CustomField2 = DataRowHelper.GetStringField(row, "CustomField2");
            CustomField3 = DataRowHelper.GetStringField(row, "CustomField3");
            Comment = DataRowHelper.GetStringField(row, "Comment");
            var status = DataRowHelper.GetIntField(row, "Status", -1);
            Status = status < 0 ? null : status;
            var assignedTo = DataRowHelper.GetGuidField(row, "AssignedToUserID");
            AssignedToUserID = assignedTo == Guid.Empty ? null : assignedTo;
            CreationDate = DataRowHelper.GetDateTimeField(row, "CreationDate");
        }
    }
}
