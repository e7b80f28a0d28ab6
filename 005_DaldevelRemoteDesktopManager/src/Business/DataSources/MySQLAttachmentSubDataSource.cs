/*
 * Restores attachments for connections that come back from deletion in a MySQL database, and
 * reports that attachment history, private attachments and the data source itself are all
 * supported. DoAfterSessionResurrected works in two phases on one connection and one transaction.
 * First it runs a prepared query once per connection ID and buffers every matching history row in
 * memory as a RessurectAttachment. Then it runs a prepared insert once per buffered row. Any
 * exception inside the try rolls back every insert and is shown to the user instead of being
 * thrown.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Each capability flag below is a constant true, so callers that check them always take the
    /// supported path for MySQL.
    /// </summary>
    public class MySQLAttachmentSubDataSource : DatabaseAttachmentSubDataSource
    {
        public override bool IsAttachmentHistorySupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsPrivateAttachmentSupported
        {
            get
            {
                return true;
            }
        }

        public override bool IsSupported
        {
            get
            {
                return true;
            }
        }

        // Copies the deleted attachments of the resurrected connections back to the attachments table.
        public override void DoAfterSessionResurrected(Guid[] connectionIDs)
        {
            // The property is overridable, so a subclass that reports no history support skips the
            // restore here. In this class it is true and the check passes.
            if (!IsAttachmentHistorySupported)
            {
                return;
            }

            // A null or empty array returns before any connection is opened, so nothing touches
            // the database.
            if (ArrayUtils.IsNullOrEmpty(connectionIDs))
            {
                return;
            }

            // Opening the connection and starting the transaction happen outside the try, so
            // exceptions from them reach the caller rather than the error message box.
            using (var Connection = (MySqlConnector.MySqlConnection)DataSource.CreateDbConnection())
            {
                DataSource.OpenConnection(Connection);

                var Transaction = Connection.BeginTransaction();

                try
                {
                    // Only history rows of type 'D' flagged IsDeletedByConnection are restored,
                    // which are the attachments removed along with their connection. The column
                    // order must match the ordinals read below.
                    var CommandText = "SELECT AttachmentID, Description, Username, CreationDate, Data, AttachmentData, FileSize, Flags, IsPrivate, SecurityGroup, HistoryID, GroupName, PrivateSubType, TodoID, EncryptionKey" + "\r\n" +
                                      "FROM AttachmentHistory" + "\r\n" +
                                      "WHERE @ConnectionID = ConnectionID AND IsDeletedByConnection = 1 AND HistoryType = 'D';";

                    var Command = (MySqlConnector.MySqlCommand)DataSource.CreateDbCommand(CommandText, Connection);

                    // Binding the transaction keeps the reads in the same unit of work as the
                    // later inserts.
                    Command.Transaction = Transaction;

                    var ConnectionIDParameter = DataSource.CreateParameter("@ConnectionID", DbType.Guid);
                    Command.Parameters.Add(ConnectionIDParameter);

                    // The command is prepared once and reused for every ID. Only the parameter
                    // value changes between runs.
                    DataSource.PrepareDbCommand(Command);

                    // Object with the following properties named to be used with replacement parameters.
                    var Attachments = new List<RessurectAttachment>();

                    Command.Prepare();

                    // A duplicate ID in the array reads its rows again, so each of those rows is
                    // buffered and inserted twice.
                    foreach (var ID in connectionIDs)
                    {
                        ConnectionIDParameter.Value = ID;

                        // The reader is disposed before the next execution and before any insert.
                        // This is why all rows are buffered first instead of being inserted while
                        // reading.
                        using (var Reader = Command.ExecuteReader())
                        {
                            while (Reader.Read())
                            {
                                var Attachment = new RessurectAttachment();

                                Attachment.ConnectionID = ID;

                                // Columns 0, 1 and 4 are read without a null check, so a NULL in
                                // any of them throws, and the catch rolls back the whole restore.
                                Attachment.AttachmentID = Reader.GetString(0);
                                Attachment.Description = Reader.GetString(1);
                                // Nullable columns are stored as DBNull.Value rather than null, so
                                // the insert parameters later send SQL NULL. This is why most
                                // properties of the holder are typed object.
                                Attachment.Username = !Reader.IsDBNull(2) ? Reader.GetString(2) : DBNull.Value;
                                Attachment.CreationDate = !Reader.IsDBNull(3) ? Reader.GetDateTime(3) : DBNull.Value;
                                Attachment.Data = Reader.GetString(4);
                                // Unlike the other columns, AttachmentData is read by column name
                                // through the indexer, which keeps the provider's raw value for
                                // the binary parameter.
                                Attachment.AttachmentData = !Reader.IsDBNull(5) ? Reader[nameof(RessurectAttachment.AttachmentData)] : DBNull.Value;
                                Attachment.FileSize = !Reader.IsDBNull(6) ? Reader.GetInt32(6) : DBNull.Value;
                                Attachment.Flags = !Reader.IsDBNull(7) ? Reader.GetInt32(7) : DBNull.Value;
                                Attachment.IsPrivate = !Reader.IsDBNull(8) ? Reader.GetBoolean(8) : DBNull.Value;
                                Attachment.SecurityGroup = !Reader.IsDBNull(9) ? Reader.GetString(9) : DBNull.Value;
                                Attachment.HistoryID = !Reader.IsDBNull(10) ? Reader.GetString(10) : DBNull.Value;
                                Attachment.GroupName = !Reader.IsDBNull(11) ? Reader.GetString(11) : DBNull.Value;
                                Attachment.PrivateSubType = !Reader.IsDBNull(12) ? Reader.GetString(12) : DBNull.Value;
                                Attachment.TodoID = !Reader.IsDBNull(13) ? Reader.GetString(13) : DBNull.Value;
                                Attachment.EncryptionKey = !Reader.IsDBNull(14) ? Reader.GetString(14) : DBNull.Value;

                                Attachments.Add(Attachment);
                            }
                        }
                    }

                    // INSERT ... SELECT without a FROM clause inserts exactly one row built from
                    // the parameters. IsDeletedByConnection is reset to 0, and @CreationDate fills
                    // both CreationDateTime and CreationDate.
                    var InsertCommand = new MySqlConnector.MySqlCommand(
                        "INSERT INTO Attachment (ID, Description, ConnectionID, IsDeletedByConnection, Username, CreationDateTime, CreationDate, ModifiedDate, ModifiedUsername, ModifiedLoggedUsername, Data, AttachmentData, FileSize, Flags, IsPrivate, SecurityGroup, HistoryID, GroupName, PrivateSubType, TodoID, EncryptionKey)" + "\r\n" +
                        "SELECT @AttachmentID, @Description, @ConnectionID, 0, @Username, @CreationDate, @CreationDate, @ModifiedDate, @ModifiedUsername, @ModifiedLoggedUserName, @Data, @AttachmentData, @FileSize, @Flags, @IsPrivate, @SecurityGroup, @HistoryID, @GroupName, @PrivateSubType, @TodoID, @EncryptionKey;", Connection, Transaction);

                    // These three values are bound once for all rows, so every restored attachment
                    // gets the same modification time and the same current Windows and logged user
                    // names.
                    InsertCommand.Parameters.Add(DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow));
                    InsertCommand.Parameters.Add(DataSource.CreateParameter("@ModifiedUsername", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName)));
                    InsertCommand.Parameters.Add(DataSource.CreateParameter("@ModifiedLoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName)));

                    // This is a new parameter owned by the insert command. The variable that held
                    // the select's parameter is simply reused.
                    ConnectionIDParameter = DataSource.CreateParameter("@ConnectionID", DbType.Guid);
                    InsertCommand.Parameters.Add(ConnectionIDParameter);

                    var AttachmentIDParameter = DataSource.CreateParameter("@AttachmentID", DbType.Guid);
                    InsertCommand.Parameters.Add(AttachmentIDParameter);

                    var DescriptionParameter = DataSource.CreateParameter("@Description", DbType.String);
                    InsertCommand.Parameters.Add(DescriptionParameter);

                    var UsernameParameter = DataSource.CreateParameter("@Username", DbType.String);
                    InsertCommand.Parameters.Add(UsernameParameter);

                    var CreationDateParameter = DataSource.CreateParameter("@CreationDate", DbType.DateTime);
                    InsertCommand.Parameters.Add(CreationDateParameter);

                    var DataParameter = DataSource.CreateParameter("@Data", DbType.String);
                    InsertCommand.Parameters.Add(DataParameter);

                    var AttachmentDataParameter = DataSource.CreateParameter("@AttachmentData", DbType.Binary);
                    InsertCommand.Parameters.Add(AttachmentDataParameter);

                    var FileSizeParameter = DataSource.CreateParameter("@FileSize", DbType.Int32);
                    InsertCommand.Parameters.Add(FileSizeParameter);

                    var FlagsParameter = DataSource.CreateParameter("@Flags", DbType.Int32);
                    InsertCommand.Parameters.Add(FlagsParameter);

                    var IsPrivateParameter = DataSource.CreateParameter("@IsPrivate", DbType.Int32);
                    InsertCommand.Parameters.Add(IsPrivateParameter);

                    var SecurityGroupParameter = DataSource.CreateParameter("@SecurityGroup", DbType.String);
                    InsertCommand.Parameters.Add(SecurityGroupParameter);

                    var HistoryIDParameter = DataSource.CreateParameter("@HistoryID", DbType.String);
                    InsertCommand.Parameters.Add(HistoryIDParameter);

                    var GroupNameParameter = DataSource.CreateParameter("@GroupName", DbType.String);
                    InsertCommand.Parameters.Add(GroupNameParameter);

                    var PrivateSubTypeParameter = DataSource.CreateParameter("@PrivateSubType", DbType.String);
                    InsertCommand.Parameters.Add(PrivateSubTypeParameter);

                    var TodoIDParameter = DataSource.CreateParameter("@TodoID", DbType.String);
                    InsertCommand.Parameters.Add(TodoIDParameter);

                    var EncryptionKeyParameter = DataSource.CreateParameter("@EncryptionKey", DbType.String);
                    InsertCommand.Parameters.Add(EncryptionKeyParameter);

                    // The whole parameter set is created and prepared before the loop, so each
                    // iteration only assigns values.
                    DataSource.PrepareDbCommand(InsertCommand);
                    InsertCommand.Prepare();

                    // Every parameter is reassigned for each row, so no value carries over from
                    // the previous attachment. An empty list inserts nothing, but the commit still
                    // runs.
                    foreach (var Attachment in Attachments)
                    {
                        ConnectionIDParameter.Value = Attachment.ConnectionID;
                        AttachmentIDParameter.Value = Attachment.AttachmentID;
                        DescriptionParameter.Value = Attachment.Description;
                        UsernameParameter.Value = Attachment.Username;
                        CreationDateParameter.Value = Attachment.CreationDate;
                        DataParameter.Value = Attachment.Data;
                        AttachmentDataParameter.Value = Attachment.AttachmentData;
                        FileSizeParameter.Value = Attachment.FileSize;
                        FlagsParameter.Value = Attachment.Flags;
                        IsPrivateParameter.Value = Attachment.IsPrivate;
                        SecurityGroupParameter.Value = Attachment.SecurityGroup;
                        HistoryIDParameter.Value = Attachment.HistoryID;
                        GroupNameParameter.Value = Attachment.GroupName;
                        PrivateSubTypeParameter.Value = Attachment.PrivateSubType;
                        TodoIDParameter.Value = Attachment.TodoID;
                        EncryptionKeyParameter.Value = Attachment.EncryptionKey;

                        InsertCommand.ExecuteNonQuery();
                    }

                    // The commit is reached only after every insert has succeeded, so the restore
                    // is all or nothing.
                    Transaction.Commit();
                }
                catch (Exception Ex)
                {
                    // The rollback undoes all inserts already executed. The exception text is then
                    // shown to the user and not rethrown, so the caller continues as if the method
                    // had returned normally.
                    Transaction.Rollback();
                    UIManager.ShowErrorMessage(Ex.ToString());
                }
            }
        }

        /// <summary>
        /// Holds one buffered history row between the read and insert phases. Its object-typed
        /// properties carry either a typed value or DBNull.Value, and ConnectionID comes from the
        /// loop variable, not from the query.
        /// </summary>
        private class RessurectAttachment
        {
            public object AttachmentData { get; set; }
            public string AttachmentID { get; set; }
            public Guid ConnectionID { get; set; }
            public object CreationDate { get; set; }
            public object Data { get; set; }
            public object Description { get; set; }
            public object EncryptionKey { get; set; }
            public object FileSize { get; set; }
            public object Flags { get; set; }
            public object GroupName { get; set; }
            public object HistoryID { get; set; }
            public object IsPrivate { get; set; }
            public object PrivateSubType { get; set; }
            public object SecurityGroup { get; set; }
            public object TodoID { get; set; }
            public object Username { get; set; }
        }

    }
}
