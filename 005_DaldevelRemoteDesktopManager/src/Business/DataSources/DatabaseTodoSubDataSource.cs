using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// IsSupported is always true. The DataSource property is null when Parent is not a
    /// DatabaseConnectionDataSource.
    /// </summary>
    public abstract class DatabaseTodoSubDataSource : TodoSubDataSource
    {
        #region Variables

        /// <summary>
        /// The 22 placeholders are bound by position and follow the column list, which SaveTodo's
        /// insert parameters mirror value for value.
        /// </summary>
        private const string TODO_SQL_INSERT = "INSERT INTO {0}Todo (ID, ConnectionID, DueDate, Name, Priority, Data, UserInfoID, SecurityGroup, ClosedDate, IsPrivate, CustomField1, CustomField2, CustomField3, Comment, Status, AssignedToUserID, CreationDate, CreatedByUserName, CreatedByLoggedUserName, ModifiedDate, ModifiedUsername, ModifiedLoggedUserName) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?);";
        /// <summary>
        /// ID comes last because it binds the WHERE clause. ConnectionID and the creation columns
        /// are not in the SET list, so an update never changes them.
        /// </summary>
        private const string TODO_SQL_UPDATE = @"
UPDATE {0}Todo
SET 
    DueDate = ?
    ,Name = ?
    ,Priority = ?
    ,Data = ?
    ,UserInfoID = ?
    ,SecurityGroup = ?
    ,ClosedDate = ?
    ,IsPrivate = ?
    ,CustomField1 = ?
    ,CustomField2 = ?
    ,CustomField3 = ?
    ,Comment = ?
    ,Status = ?
    ,AssignedToUserID = ?
    ,ModifiedDate = ?
    ,ModifiedUsername = ?
    ,ModifiedLoggedUserName = ?
 WHERE ID = ?";

        #endregion
        #region Properties

        public override bool IsSupported => true;

        protected DatabaseConnectionDataSource DataSource => this.Parent as DatabaseConnectionDataSource;

        #endregion
        #region Methods

        /// <summary>
        /// Runs on the caller's transaction, so the delete commits or rolls back with the rest of
        /// the caller's work. The connection must be non-null, since its ID is read directly.
        /// </summary>
        public override void DeleteTodos(Connection connection, IDbTransaction transaction)
        {  
            var parameters = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(connection.ID))
            };

            this.DataSource.ExecuteNonQuery($"DELETE FROM {DataSource.SQLTablePrefix}Todo WHERE ConnectionID = ?", transaction, parameters);
        }

        public override List<TodoEntity> GetTodo(TodoFilter todoFilter)
        {
            // A null filter yields null. A filter with no criteria set produces a plain SELECT *
            // over the whole table.
            if (todoFilter == null)
                return null;

            var sSelectQuery = $"SELECT * FROM {DataSource.SQLTablePrefix}Todo";
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            List<string> sqlClauses = new List<string>();

            // Each criterion appends its clause and its parameters together, so the parameter
            // order always matches the order of the ? marks in the final query.
            if (todoFilter.TodoID.HasValue)
            {
                parameters.Add(this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(todoFilter.TodoID)));
                sqlClauses.Add($" ID = ? ");
            }

            if (todoFilter.ConnectionID.HasValue)
            {
                parameters.Add(this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(todoFilter.ConnectionID)));
                sqlClauses.Add($" ConnectionID = ? ");
            }

            if (!todoFilter.UserInfoID.IsNullOrEmpty())
            {
                // Example: three user IDs give parameters @AssignedToUserID0, @AssignedToUserID1
                // and @AssignedToUserID2 and the clause AssignedToUserID IN ( ?, ?, ? ). The
                // filter's UserInfoID values are matched against the AssignedToUserID column.
                int count = 0;
                string inClause = null;

                todoFilter.UserInfoID.ForEach(u =>
                {
                    // The numbered names only keep the parameters distinct; binding to the ? marks
                    // is by position.
                    parameters.Add(this.DataSource.CreateParameter("@AssignedToUserID" + count.ToString(CultureInfo.InvariantCulture), this.DataSource.GetGuidValue(u)));
                    count++;
                    inClause = inClause == null ? "?" : inClause + ", ?";
                });

                if (todoFilter.UserInfoID.Length == 1)
                {
                    sqlClauses.Add($" AssignedToUserID = ? ");
                }
                else
                {
                    sqlClauses.Add($" AssignedToUserID IN ( " + inClause + " ) ");
                }
            }

            if (!todoFilter.Status.IsNullOrEmpty())
            {
                // Same pattern as the user list: one status gives Status = ?, and two give Status
                // IN ( ?, ? ) with @Status0 and @Status1.
                int count = 0;
                string inClause = null;

                todoFilter.Status.ForEach(u =>
                {
                    parameters.Add(this.DataSource.CreateParameter("@Status" + count.ToString(CultureInfo.InvariantCulture), u));
                    count++;
                    inClause = inClause == null ? "?" : inClause + ", ?";
                });

                if (todoFilter.Status.Length == 1)
                {
                    sqlClauses.Add($" Status = ? ");
                }
                else
                {
                    sqlClauses.Add($" Status IN ( " + inClause + " ) ");
                }
            }

            // The range applies only when both bounds are set; a start without an end, or an end
            // without a start, is ignored. BETWEEN includes both bounds.
            if (todoFilter.DueStartDateTime.HasValue)
            {
                if (todoFilter.DueEndDateTime.HasValue)
                {
                    parameters.Add(this.DataSource.CreateParameter("@DueDateStart", todoFilter.DueStartDateTime));
                    parameters.Add(this.DataSource.CreateParameter("@DueDateEnd", todoFilter.DueEndDateTime));
                    sqlClauses.Add($" (DueDate BETWEEN ? AND ?) ");
                }
            }

            // Same rule for the creation range: both bounds must be present, or no CreationDate
            // clause is added.
            if (todoFilter.CreationStartDateTime.HasValue)
            {
                if (todoFilter.CreationEndDateTime.HasValue)
                {
                    parameters.Add(this.DataSource.CreateParameter("@CreationDateStart", todoFilter.CreationStartDateTime));
                    parameters.Add(this.DataSource.CreateParameter("@CreationDateEnd", todoFilter.CreationEndDateTime));
                    sqlClauses.Add($" (CreationDate BETWEEN ? AND ?) ");
                }
            }

            var queryBuilder = new StringBuilder(sSelectQuery);

            // Every clause adds at least one parameter, so a non-empty parameter list means there
            // is at least one clause to follow WHERE.
            if (parameters.Count > 0)
            {
                queryBuilder.AppendLine(" WHERE ");
            }

            for (int i = 0; i < sqlClauses.Count; i++)
            {
                queryBuilder.Append(sqlClauses[i]);

                if (sqlClauses.Count > 1 && i < sqlClauses.Count - 1)
                {
                    queryBuilder.AppendLine(" AND ");
                }
                else
                {
                    queryBuilder.AppendLine(String.Empty);
                }
            }

            var resultData = this.DataSource.GetData(queryBuilder.ToString(), parameters.ToArray());

            // A null result from GetData is passed back as null, which callers must tell apart
            // from an empty list when no rows match.
            if (resultData == null)
                return null;

            var todoEntityList = new List<TodoEntity>();

            foreach (DataRow row in resultData.Rows)
            {
                TodoEntity todoEntity = new TodoEntity();
                todoEntity.FromDataRow(row);
                todoEntityList.Add(todoEntity);
            }

            return todoEntityList;
        }

        public override void SaveTodo(TodoEntity todo)
        {
            if (todo == null)
                return;

            if (!this.TodoExists(todo.ID))
            {
                var createParameters = new IDbDataParameter[]
                {
                    this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(todo.ID)),
                    this.DataSource.CreateParameter("@ConnectionID", this.DataSource.GetGuidValue(todo.ConnectionID)),
                    this.DataSource.CreateParameter("@DueDate", todo.DueDate),
                    this.DataSource.CreateParameter("@Name", todo.Name),
                    this.DataSource.CreateParameter("@Priority", todo.Priority),
                    this.DataSource.CreateParameter("@Data", todo.Data),
                    this.DataSource.CreateParameter("@UserInfoID", this.DataSource.GetGuidValue(SecurityManager.UserInfoID)),
                    this.DataSource.CreateParameter("@SecurityGroup", null), 
                    this.DataSource.CreateParameter("@ClosedDate", todo.ClosedDate.HasValue ? todo.ClosedDate.Value : DBNull.Value),
                    this.DataSource.CreateParameter("@IsPrivate", todo.IsPrivate),
                    this.DataSource.CreateParameter("@CustomField1", todo.CustomField1),
                    this.DataSource.CreateParameter("@CustomField2", todo.CustomField2),
                    this.DataSource.CreateParameter("@CustomField3", todo.CustomField3),
                    this.DataSource.CreateParameter("@Comment", todo.Comment),
                    this.DataSource.CreateParameter("@Status", todo.Status),
                    this.DataSource.CreateParameter("@AssignedToUserID", (todo.AssignedToUserID.HasValue ? this.DataSource.GetGuidValue(todo.AssignedToUserID.Value) : DBNull.Value)),
                    
                    this.DataSource.CreateParameter("@CreationDate", todo.CreationDate),
                    this.DataSource.CreateParameter("@CreatedByUserName", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 0)),
                    this.DataSource.CreateParameter("@CreatedByLoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 0)),

                    this.DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    this.DataSource.CreateParameter("@ModifiedUsername", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 0)),
                    this.DataSource.CreateParameter("@ModifiedLoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 0)),
                };

                this.DataSource.ExecuteNonQuery(String.Format(TODO_SQL_INSERT, DataSource.SQLTablePrefix), createParameters);
            }
            else
            {
                var parameters = new IDbDataParameter[]
                {
                    this.DataSource.CreateParameter("@DueDate", todo.DueDate),
                    this.DataSource.CreateParameter("@Name", todo.Name),
                    this.DataSource.CreateParameter("@Priority", todo.Priority),
                    this.DataSource.CreateParameter("@Data", todo.Data),
                    this.DataSource.CreateParameter("@UserInfoID", this.DataSource.GetGuidValue(SecurityManager.UserInfoID)),
                    this.DataSource.CreateParameter("@SecurityGroup", null),
                    this.DataSource.CreateParameter("@ClosedDate", todo.ClosedDate.HasValue ? todo.ClosedDate.Value : DBNull.Value),
                    this.DataSource.CreateParameter("@IsPrivate", todo.IsPrivate),
                    this.DataSource.CreateParameter("@CustomField1", todo.CustomField1),
                    this.DataSource.CreateParameter("@CustomField2", todo.CustomField2),
                    this.DataSource.CreateParameter("@CustomField3", todo.CustomField3),
                    this.DataSource.CreateParameter("@Comment", todo.Comment),
                    this.DataSource.CreateParameter("@Status", todo.Status),
                    this.DataSource.CreateParameter("@AssignedToUserID", (todo.AssignedToUserID.HasValue ? this.DataSource.GetGuidValue(todo.AssignedToUserID.Value) : DBNull.Value)),
                    
                    this.DataSource.CreateParameter("@ModifiedDate", DateTime.UtcNow),
                    this.DataSource.CreateParameter("@ModifiedUsername", SubDataSource.ToDBString(SecurityManager.CurrentWindowsUserName, 0)),
                    this.DataSource.CreateParameter("@ModifiedLoggedUserName", SubDataSource.ToDBString(SecurityManager.CurrentLoggedUserName, 0)),
                    
                    this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(todo.ID)),
                };

                this.DataSource.ExecuteNonQuery(String.Format(TODO_SQL_UPDATE, DataSource.SQLTablePrefix), parameters);
            }
        }

        public override bool TodoExists(Guid id)
        {
            var parameters = new IDbDataParameter[]
            {
                this.DataSource.CreateParameter("@ID", this.DataSource.GetGuidValue(id))
            };

            int result = this.DataSource.ExecuteScalar($"SELECT count(*) FROM {DataSource.SQLTablePrefix}Todo WHERE ID = ?;", parameters);

            return result > 0;
        }

        #endregion
    }
}
