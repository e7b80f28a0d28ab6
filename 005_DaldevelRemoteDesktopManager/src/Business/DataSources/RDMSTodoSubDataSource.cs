namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using Entities;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;

    public class RDMSTodoSubDataSource : TodoSubDataSource
    {
        public override bool IsSupported => true;

        protected RDMSConnectionDataSource DataSource => this.Parent as RDMSConnectionDataSource;

        /// <summary>
        /// Gets the to do entries matching the given filter from the server.
        /// </summary>
        /// <param name="todoFilter"></param>
        /// <returns></returns> 
        public override List<TodoEntity> GetTodo(TodoFilter todoFilter)
        {
            if (todoFilter == null)
                return null;

            var filter = new RDMSTodoFilter();

            filter.TodoID = todoFilter.TodoID;
            filter.ConnectionID = todoFilter.ConnectionID;
            // The single UserInfoID value goes into the plural UserInfoIDs property.
            filter.UserInfoIDs = todoFilter.UserInfoID;
            filter.DueStartDateTime = todoFilter.DueStartDateTime;
            filter.DueEndDateTime = todoFilter.DueEndDateTime;
            filter.CreationStartDateTime = todoFilter.CreationStartDateTime;
            filter.CreationEndDateTime = todoFilter.CreationEndDateTime;
            filter.Active = todoFilter.Active;

            // Status values are sent as integer codes, so two status entries become an int array
            // of two. A null or empty status leaves the server filter's Status unset.
            if (!todoFilter.Status.IsNullOrEmpty())
                filter.Status = todoFilter.Status.Cast<int>().ToArray();

            var data = this.DataSource.Client.GetTodoData(filter);
            // A null reply stays null instead of becoming an empty list.
            return data?.ToList();
        }

        public override void DeleteTodos(Connection connection, IDbTransaction transaction)
        {
        }

        /// <summary>
        /// Saves a to do entry for the current user and shows an error message if the save fails.
        /// </summary>
        /// <param name="todo"></param>
        public override void SaveTodo(TodoEntity todo)
        {
            if (todo == null)
                return;

            // Overwrites any user id already on the entry, so the entry is saved for the current
            // user.
            todo.UserInfoID = Managers.SecurityManager.UserInfoID;
            var result = this.DataSource.Client.SaveTodo(todo);

            // Any result other than Save shows the result's string conversion as the error text,
            // and nothing is returned to the caller.
            if (result.Result != SaveResult.Save)
                Managers.UIManager.ShowErrorMessage(MsgResources.UnableToSaveToDo, (string)result);
        }
    }
}
