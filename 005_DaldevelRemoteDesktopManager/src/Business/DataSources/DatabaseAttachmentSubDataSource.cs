/*
 * Stores and reads remote-connection attachments in the Attachment and AttachmentHistory database
 * tables of the parent DatabaseConnectionDataSource. Each method builds a SQL string with the
 * parent's table prefix, pairs it with parameters from that parent and runs it through the
 * parent's ExecuteNonQuery, ExecuteScalar or GetData. Rows come back as serialized AttachmentItem
 * text in the Data column, which DoGetAttachments and LoadAttachmentItem turn into objects, with
 * the SecurityGroup column taking precedence. Document bytes go through EncryptAttachment before
 * storage and DecryptAttachment after reading. IsAttachmentHistorySupported picks between two
 * statement shapes: one that stamps modifier columns, and one that does not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class DatabaseAttachmentSubDataSource : AttachmentSubDataSource
    {
        /// <summary>
        /// Resolved on every access by casting Parent. If Parent is not a
        /// DatabaseConnectionDataSource this is null, and every method below then fails on its
        /// first DataSource call.
        /// </summary>
        protected DatabaseConnectionDataSource DataSource => Parent as DatabaseConnectionDataSource;

        /// <summary>
        /// Removes every history row for one attachment of one connection. It passes both Guids to
        /// CreateParameter directly, without GetGuidValue. The two parameters follow the order of
        /// the '?' placeholders.
        /// </summary>
        public override void DeleteAllAttachmentHistory(Guid connectionID, Guid attachmentID)
        {
            string sql = "DELETE FROM {0}AttachmentHistory WHERE ConnectionID = ? AND AttachmentID = ?";

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@AttachmentID", attachmentID)
            };

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// With history support, the row's modifier columns are set to the current time and users
        /// just before the row is deleted, in one batch. Without it, the row is deleted outright. A
        /// null item does nothing.
        /// </summary>
        public override void DeleteAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return;

            if (!IsAttachmentHistorySupported)
            {
                IDbDataParameter[] deleteParameters =
                {
                    DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentItem.ID))
                };

                DataSource.ExecuteNonQuery(string.Format("DELETE FROM {0}Attachment WHERE ID=?", DataSource.SQLTablePrefix), deleteParameters);
                return;
            }

            // This batch uses named @ placeholders rather than '?'. @ID is referenced by both the
            // UPDATE and the DELETE, but appears only once in the parameter list.
            string sql = $@"UPDATE {DataSource.SQLTablePrefix}Attachment SET ModifiedDate=@ModifiedDate, ModifiedUsername=@ModifiedUsername, ModifiedLoggedUserName=@ModifiedLoggedUserName WHERE ID=@ID;
DELETE FROM {DataSource.SQLTablePrefix}Attachment WHERE ID=@ID";

            var parameters = new List<IDbDataParameter>();
            parameters.AddRange(new[]
            {
                DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentItem.ID))
            });

            DataSource.ExecuteNonQuery(sql, parameters.ToArray());
        }

        /// <summary>
        /// Removes a single history row by its integer key. The attachment's current row in
        /// Attachment is left unchanged.
        /// </summary>
        public override void DeleteAttachmentHistory(Int32 historyID)
        {
            string sql = "DELETE FROM {0}AttachmentHistory WHERE ID = ?";

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ID", historyID)
            };

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Deletes every attachment of a connection inside the caller's transaction. A transaction
        /// object that is not an IDbTransaction becomes null through the 'as' cast. With history
        /// support, the rows are first flagged IsDeletedByConnection=1 and stamped with the
        /// deleting users, so they can be told apart from single-attachment deletes made by
        /// DeleteAttachment.
        /// </summary>
        public override void DeleteAttachments(Connection connection, object transaction)
        {
            if (!IsAttachmentHistorySupported)
            {
                IDbDataParameter[] deleteParameters =
                {
                    DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID))
                };

                DataSource.ExecuteNonQuery(string.Format("DELETE FROM {0}Attachment WHERE ConnectionID=?", DataSource.SQLTablePrefix), transaction as IDbTransaction, deleteParameters);
                return;
            }

            string sql = $@"UPDATE {DataSource.SQLTablePrefix}Attachment SET ModifiedDate=@ModifiedDate, ModifiedUsername=@ModifiedUsername, ModifiedLoggedUserName=@ModifiedLoggedUserName, IsDeletedByConnection=1 WHERE ConnectionID=@ConnectionID;
DELETE FROM {DataSource.SQLTablePrefix}Attachment WHERE ConnectionID=@ConnectionID;";

            var parameters = new List<IDbDataParameter>
            {
                DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName)),
                DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID))
            };

            DataSource.ExecuteNonQuery(sql, transaction as IDbTransaction, parameters.ToArray());
        }

        /// <summary>
        /// Returns the raw history rows for one attachment, converted by LogConverterHelper into a
        /// sortable list. The order is whatever the database returns, since the query has no ORDER
        /// BY.
        /// </summary>
        public override SortableBindingList<AttachmentHistoryEntity> GetAttachmentHistory(Guid connectionID, Guid attachmentID)
        {
            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", connectionID),
                DataSource.CreateParameter("@AttachmentID", attachmentID)
            };

            return LogConverterHelper.ToAttachmentHistoryEntities(DataSource.GetData(string.Format("SELECT * FROM {0}AttachmentHistory WHERE ConnectionID = ? AND AttachmentID = ?;", DataSource.SQLTablePrefix), parameters)).ToSortableBindingList();
        }

        /// <summary>
        /// Lists only non-private attachments (IsPrivate = 0) of a connection. A null connection
        /// returns null. A connection with no rows returns an empty list, so callers must handle
        /// both cases.
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetAttachments(Connection connection)
        {
            if (connection == null) return null;

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID))
            };

            return DoGetAttachments(string.Format("SELECT Data, SecurityGroup FROM {0}Attachment WHERE ConnectionID = ? AND IsPrivate = 0", DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Lists history rows of type 'D' for non-private attachments of a connection. This class
        /// never writes to AttachmentHistory, so these rows come from outside this class.
        /// </summary>
        public override SortableBindingList<AttachmentHistoryEntity> GetAttachmentsHistoryDeleted(Guid connectionID)
        {
            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", connectionID)
            };

            return LogConverterHelper.ToAttachmentHistoryEntities(DataSource.GetData(string.Format("SELECT * FROM {0}AttachmentHistory WHERE ConnectionID = ? AND HistoryType = 'D' AND IsPrivate = 0", DataSource.SQLTablePrefix), parameters)).ToSortableBindingList();
        }

        /// <summary>
        /// Returns the bytes stored with the most recent deletion of this attachment, or null when
        /// none exists. The decryption uses the supplied item.
        /// </summary>
        public override byte[] GetDeletedDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return null;

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentItem.ID))
            };

            // SQLTop(1) is placed before the column and SQLLimit(1) at the end, so the parent can
            // put the row limit wherever its SQL dialect expects it. ORDER BY ModifiedDate DESC
            // makes that single row the newest deletion.
            var bytes = DataSource.ExecuteScalar<byte[]>(string.Format("SELECT {1} AttachmentData FROM {0}AttachmentHistory WHERE AttachmentID = ? AND HistoryType = 'D' ORDER BY ModifiedDate DESC {2}", DataSource.SQLTablePrefix, DataSource.SQLTop(1), DataSource.SQLLimit(1)), parameters);
            if (bytes == null) return null;

            return DecryptAttachment(attachmentItem, bytes);
        }

        /// <summary>
        /// Reads the current stored bytes of a live attachment by ID and decrypts them with the
        /// same item. Returns null for a null item, and also when the query yields no value.
        /// </summary>
        public override byte[] GetDocument(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return null;

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentItem.ID))
            };

            var bytes = DataSource.ExecuteScalar<byte[]>(string.Format("SELECT {1} AttachmentData FROM {0}Attachment WHERE ID = ?{2}", DataSource.SQLTablePrefix, DataSource.SQLTop(1), DataSource.SQLLimit(1)), parameters);
            if (bytes == null) return null;

            return DecryptAttachment(attachmentItem, bytes);
        }

        /// <summary>
        /// Returns the newest private attachment of the given subtype for a connection id given as
        /// text. The enum subtype is converted to its stored string by AttachmentManager. The item
        /// is deserialized straight from Data, so unlike DoGetAttachments results, its
        /// SecurityGroup is not overwritten from the column.
        /// </summary>
        public override AttachmentItem GetEmbeddedAttachment(string connectionID, PrivateAttachmentType privateSubType)
        {

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connectionID)),
                DataSource.CreateParameter("@PrivateSubType", AttachmentManager.ToPrivateAttachmentTypeString(privateSubType))
            };

            var data = DataSource.ExecuteScalar<string>(string.Format("SELECT {1} Data FROM {0}Attachment WHERE ConnectionID=? AND IsPrivate=1 AND PrivateSubType =? ORDER BY CreationDate DESC{2}", DataSource.SQLTablePrefix, DataSource.SQLTop(1), DataSource.SQLLimit(1)), parameters);
            // A missing row and an empty Data value both yield null here, rather than an attempt
            // to deserialize.
            if (string.IsNullOrEmpty(data)) return null;

            var item = SerializationManager.LoadObjectFromString<AttachmentItem>(data);
            return item;
        }

        /// <summary>
        /// Same lookup as GetEmbeddedAttachment, but takes the subtype as a ready string and a
        /// Connection object. It goes through DoGetAttachments, so SecurityGroup comes from the
        /// column.
        /// </summary>
        public override AttachmentItem GetLastPrivateAttachment(Connection connection, string privateSubType)
        {
            if (connection == null) return null;

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID)),
                DataSource.CreateParameter("@PrivateSubType", privateSubType)
            };

            var list = DoGetAttachments(string.Format("SELECT {1} Data, SecurityGroup FROM {0}Attachment WHERE ConnectionID = ? AND IsPrivate = 1 AND PrivateSubType = ? ORDER BY CreationDate DESC{2}", DataSource.SQLTablePrefix, DataSource.SQLTop(1), DataSource.SQLLimit(1)), parameters);
            // The TOP/LIMIT clause caps the list at one row, so the first entry is the newest by
            // CreationDate. An empty list means there is no such attachment.
            if (list.Count == 0) return null;

            return list[0];
        }

        /// <summary>
        /// Returns every private attachment of the given subtype for a connection, in no guaranteed
        /// order. A null connection gives null.
        /// </summary>
        public override SortableBindingList<AttachmentItem> GetPrivateAttachments(Connection connection, PrivateAttachmentType privateSubType)
        {
            if (connection == null) return null;

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(connection.ID)),
                DataSource.CreateParameter("@PrivateSubType", AttachmentManager.ToPrivateAttachmentTypeString(privateSubType))
            };

            return DoGetAttachments(string.Format("SELECT Data, SecurityGroup FROM {0}Attachment WHERE ConnectionID = ? AND IsPrivate = 1 AND PrivateSubType = ?", DataSource.SQLTablePrefix), parameters);
        }

        /// <summary>
        /// Inserts a new attachment with its bytes. If a row with this ID already exists, it
        /// delegates to the metadata-only overload instead, and fileName and data are ignored. The
        /// data argument must not be null, because its Length is read before any other check.
        /// </summary>
        public override void SaveAttachment(AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            if (attachmentItem == null) return;

            if (AttachmentExists(attachmentItem.ID))
            {
                SaveAttachment(attachmentItem);
                return;
            }

            attachmentItem.CreatedBy = SecurityManager.CurrentWindowsUserName;
            attachmentItem.CreationDate = DateTime.UtcNow;
            // Size records the unencrypted length. The FileSize column below receives the
            // encrypted length, so the two can differ.
            attachmentItem.Size = data.Length;

            if (!string.IsNullOrEmpty(fileName))
            {
                // Only the final path segment is kept. For example, a full path ending in
                // "reports\a.pdf" is stored as "a.pdf".
                attachmentItem.Filename = System.IO.Path.GetFileName(fileName);
            }

            // The metadata fields must be set before this point and before serialization, because
            // the Data column holds the serialized item including CreatedBy, CreationDate, Size
            // and Filename.
            var encryptedData = EncryptAttachment(attachmentItem, data);

            // Fifteen fixed columns match fifteen '?' marks. {1} and {2} either add three modifier
            // columns with three more marks, or add nothing, keeping the column and value counts
            // equal.
            string sql = "INSERT INTO {0}Attachment (ID, ConnectionID, Data, Description, CreationDateTime, CreationDate, UserName, AttachmentData, FileSize, Flags, GroupName, SecurityGroup, IsPrivate, HistoryID, PrivateSubType{1}) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?{2})";
            if (IsAttachmentHistorySupported)
            {
                sql = string.Format(sql, DataSource.SQLTablePrefix, ", ModifiedDate, ModifiedUsername, ModifiedLoggedUserName", ",?,?,?");
            }
            else
            {
                sql = string.Format(sql, DataSource.SQLTablePrefix, string.Empty, string.Empty);
            }

            // Positional binding: this list must follow the column order of the INSERT exactly.
            // The three modifier parameters are appended last to match the optional trailing
            // columns.
            var parameters = new List<IDbDataParameter>();
            parameters.AddRange(new[]
            {
                DataSource.CreateParameter("@ID", attachmentItem.ID),
                DataSource.CreateParameter("@ConnectionID", attachmentItem.ConnectionID),
                DataSource.CreateParameter("@Data", SerializationManager.SaveObjectToString(attachmentItem)),
                DataSource.CreateParameter("@Description", ToDBString(attachmentItem.Description)),
                DataSource.CreateParameter("@CreationDateTime", DateTime.UtcNow),
                DataSource.CreateParameter("@CreationDate", DateTime.UtcNow),
                DataSource.CreateParameter("@UserName", SecurityManager.CurrentWindowsUserName),
                DataSource.CreateParameter("@AttachmentData", encryptedData),
                DataSource.CreateParameter("@FileSize", encryptedData.Length),
                DataSource.CreateParameter("@Flags", AttachmentFlags.Present),
                DataSource.CreateParameter("@GroupName", attachmentItem.GroupName),
                DataSource.CreateParameter("@SecurityGroup", attachmentItem.SecurityGroup),
                DataSource.CreateParameter("@IsPrivate", attachmentItem.IsPrivate),
                DataSource.CreateParameter("@HistoryID", DatabaseConnectionDataSource.ToDBGuid(attachmentItem.HistoryID)),
                DataSource.CreateParameter("@PrivateSubType",  attachmentItem.PrivateSubType),
            });

            if (IsAttachmentHistorySupported)
            {
                parameters.AddRange(new[]
                {
                    DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(SecurityManager.CurrentWindowsUserName)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(SecurityManager.CurrentLoggedUserName))
                });
            }

            DataSource.ExecuteNonQuery(sql, parameters.ToArray());
        }

        /// <summary>
        /// Updates an existing row's metadata without touching AttachmentData or FileSize. The
        /// modifier fields are set on the item first, so the serialized Data written below contains
        /// them.
        /// </summary>
        public override void SaveAttachment(AttachmentItem attachmentItem)
        {
            if (attachmentItem == null) return;

            attachmentItem.ModifiedDate = DateTime.UtcNow;
            attachmentItem.ModifiedUsername = SecurityManager.CurrentWindowsUserName;
            attachmentItem.ModifiedLoggedUsername = SecurityManager.CurrentLoggedUserName;

            // Both statements end with WHERE ID=?. The history form stamps three modifier columns,
            // while the other form overwrites UserName and CreationDateTime with the current user
            // and time.
            string sql = IsAttachmentHistorySupported ? "UPDATE {0}Attachment SET ConnectionID=?, Data=?, Description=?, GroupName=?, SecurityGroup=?, IsPrivate=?, HistoryID=?, PrivateSubType=?, ModifiedDate=?, ModifiedUsername=?, ModifiedLoggedUserName=? WHERE ID=?" : "UPDATE {0}Attachment SET ConnectionID=?, Data=?, Description=?, GroupName=?, SecurityGroup=?, IsPrivate=?, HistoryID=?, PrivateSubType=?, UserName=?, CreationDateTime=? WHERE ID=?";

            // Eight shared parameters come first, followed by three or two branch-specific ones,
            // and finally @ID. This keeps the list aligned with the '?' order in the chosen
            // statement.
            var parameters = new List<IDbDataParameter>();
            parameters.AddRange(new[]
            {
                DataSource.CreateParameter("@ConnectionID", DataSource.GetGuidValue(attachmentItem.ConnectionID)),
                DataSource.CreateParameter("@Data", SerializationManager.SaveObjectToString(attachmentItem)),
                DataSource.CreateParameter("@Description", ToDBString(attachmentItem.Description)),
                DataSource.CreateParameter("@GroupName", attachmentItem.GroupName),
                DataSource.CreateParameter("@SecurityGroup", DataSource.GetGuidValue(attachmentItem.SecurityGroup)),
                DataSource.CreateParameter("@IsPrivate", attachmentItem.IsPrivate),
                DataSource.CreateParameter("@HistoryID", DataSource.GetGuidValue(attachmentItem.HistoryID)),
                DataSource.CreateParameter("@PrivateSubType", attachmentItem.PrivateSubType)
            });

            if (IsAttachmentHistorySupported)
            {
                parameters.AddRange(new[]
                {
                    DataSource.CreateParameter("@ModifiedDate", attachmentItem.ModifiedDate),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(attachmentItem.ModifiedUsername)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(attachmentItem.ModifiedLoggedUsername))
                });
            }
            else
            {
                parameters.AddRange(new[]
                {
                    DataSource.CreateParameter("@UserName", SecurityManager.CurrentWindowsUserName),
                    DataSource.CreateParameter("@CreationDateTime", DateTime.UtcNow)
                });
            }

            parameters.Add(DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentItem.ID)));

            DataSource.ExecuteNonQuery(string.Format(sql, DataSource.SQLTablePrefix), parameters.ToArray());
        }

        /// <summary>
        /// Returns the decrypted bytes of one history version, or null when no id is given. It
        /// reads the bytes and the serialized item in two separate queries. If no history row has
        /// this id, list is empty and list[0] throws.
        /// </summary>
        public override byte[] GetDocument(int? attachmentHistoryID)
        {
            if (!attachmentHistoryID.HasValue) return null;

            string sql = "SELECT AttachmentData FROM {0}AttachmentHistory WHERE ID = ?";

            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ID", attachmentHistoryID)
            };

            var bytes = DataSource.ExecuteScalar<byte[]>(string.Format(sql, DataSource.SQLTablePrefix), parameters);

            sql = "SELECT Data, SecurityGroup FROM {0}AttachmentHistory WHERE ID = ?";

            parameters = new IDbDataParameter[]
            {
                DataSource.CreateParameter("@ID", attachmentHistoryID)
            };

            var list = DoGetAttachments(string.Format(sql, DataSource.SQLTablePrefix), parameters);

            // Decryption uses the item as it was saved in that history row, not the current
            // attachment item.
            return DecryptAttachment(list[0], bytes);
        }

        /// <summary>
        /// Replaces an attachment's content and metadata. When nullableBytes is null, the file at
        /// attachmentPath is read and encrypted. Otherwise the given bytes are stored as they are,
        /// so they must already be in stored, encrypted form. attachmentItem is not null-checked.
        /// </summary>
        public override void UpdateAttachment(AttachmentItem attachmentItem, string filename, byte[] nullableBytes, string attachmentPath)
        {
            attachmentItem.ModifiedDate = DateTime.UtcNow;
            attachmentItem.ModifiedUsername = SecurityManager.CurrentWindowsUserName;
            attachmentItem.ModifiedLoggedUsername = SecurityManager.CurrentLoggedUserName;

            string sql = "UPDATE {0}Attachment SET Data=?, FileSize=?, Flags=?, AttachmentData=?, GroupName=?, SecurityGroup=?, HistoryID=?, PrivateSubType=?{1} WHERE ID=?";
            // With history support, three modifier placeholders are added; without it, a single
            // UserName placeholder. The parameters appended below follow the same choice, and @ID
            // is last to match WHERE ID=?.
            sql = string.Format(sql, DataSource.SQLTablePrefix, IsAttachmentHistorySupported ? ", ModifiedDate=?, ModifiedUsername=?, ModifiedLoggedUserName=?" : ", UserName=?");

            if (nullableBytes == null)
            {
                nullableBytes = EncryptAttachment(attachmentItem, FileUtils.ReadAllBytes(attachmentPath));
            }

            // Unlike the insert path, Size here is the length of the stored bytes. For example, if
            // the file is read from disk, Size equals the encrypted length, and FileSize receives
            // the same value.
            attachmentItem.Size = nullableBytes.Length;
            attachmentItem.Filename = filename;

            var parameters = new List<IDbDataParameter>
            {
                DataSource.CreateParameter("@Data", SerializationManager.SaveObjectToString(attachmentItem)),
                DataSource.CreateParameter("@FileSize", nullableBytes.Length),
                DataSource.CreateParameter("@Flags", AttachmentFlags.Present),
                DataSource.CreateParameter("@AttachmentData", nullableBytes),
                DataSource.CreateParameter("@GroupName", attachmentItem.GroupName),
                DataSource.CreateParameter("@SecurityGroup", attachmentItem.SecurityGroup),
                DataSource.CreateParameter("@HistoryID", DataSource.GetGuidValue(attachmentItem.HistoryID)),
                DataSource.CreateParameter("@PrivateSubType", attachmentItem.PrivateSubType)
            };

            if (IsAttachmentHistorySupported)
            {
                parameters.AddRange(new[]
                {
                    DataSource.CreateParameter("@ModifiedDate", attachmentItem.ModifiedDate),
                    DataSource.CreateParameter("@ModifiedUsername", ToDBString(attachmentItem.ModifiedUsername)),
                    DataSource.CreateParameter("@ModifiedLoggedUserName", ToDBString(attachmentItem.ModifiedLoggedUsername)),
                });
            }
            else
            {
                parameters.Add(DataSource.CreateParameter("@UserName", SecurityManager.CurrentWindowsUserName));
            }

            parameters.Add(DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentItem.ID)));

            DataSource.ExecuteNonQuery(sql, parameters.ToArray());
        }

        /// <summary>
        /// Counts rows with this ID in Attachment. Any count above zero means the attachment
        /// exists. SaveAttachment uses this to choose between insert and update.
        /// </summary>
        protected virtual bool AttachmentExists(Guid attachmentID)
        {
            IDbDataParameter[] parameters =
            {
                DataSource.CreateParameter("@ID", DataSource.GetGuidValue(attachmentID))
            };

            return DataSource.ExecuteScalar(string.Format("SELECT COUNT(*) FROM {0}Attachment WHERE ID=?", DataSource.SQLTablePrefix), parameters) > 0;
        }

        /// <summary>
        /// Rebuilds an item from the Data column, then replaces its SecurityGroup with the column
        /// value. A NULL, DBNull or empty column gives Guid.Empty, so a group saved inside Data
        /// alone is not kept.
        /// </summary>
        private static AttachmentItem LoadAttachmentItem(DataRow dataRow)
        {
            var item = SerializationManager.LoadObjectFromString<AttachmentItem>(dataRow["Data"].ToString());

            Guid groupID = Guid.Empty;
            if (!DataSetUtils.IsNullOrDBNullOrEmpty(dataRow["SecurityGroup"]))
            {
                groupID = dataRow["SecurityGroup"].ToString().ToGuid();
            }
            item.SecurityGroup = groupID;

            return item;
        }

        /// <summary>
        /// Runs the query and converts every returned row through LoadAttachmentItem, keeping the
        /// row order of the query. The query must select both Data and SecurityGroup. No rows gives
        /// an empty list, never null.
        /// </summary>
        private SortableBindingList<AttachmentItem> DoGetAttachments(string sql, IDbDataParameter[] parameters)
        {
            var dt = DataSource.GetData(sql, parameters);
            SortableBindingList<AttachmentItem> attachments = new SortableBindingList<AttachmentItem>();

            foreach (DataRow dataRow in dt.Rows)
            {
                attachments.Add(LoadAttachmentItem(dataRow));
            }

            return attachments;
        }
    }
}
