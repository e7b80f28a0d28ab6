using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class TodoManager
    {
        public static readonly Guid CurrentUserVariableGuid = new Guid("797F6C21-496E-434F-BE7C-C1F010C177A2");
        public const string CurrentUserVariableName = "$CURRENT_USER$";

        /// <summary>
        /// Looks up the logged-in user name among the name/GUID pairs with an exact == match and
        /// returns the first match's GUID. With no match it returns CurrentUserVariableGuid, which
        /// AssignMe then stores.
        /// </summary>
        public static Guid CurrentUserGuid
        {
            get
            {
                foreach (var keyValuePair in Managers.UserManager.GetUserNamesForComboBox())
                {
                    if (keyValuePair.Key == SecurityManager.CurrentLoggedUserName)
                    {
                        return keyValuePair.Value;
                    }
                }

                return CurrentUserVariableGuid;
            }
        }

        public static bool IsSupported
        {
            get
            {
                // All four conditions must hold. On a private vault connection the engine's data
                // source must also resolve to Device, so a private vault with no engine gives
                // false.
                if (ConnectionManager.IsReady && ConnectionManager.DataSource != null && ConnectionManager.DataSource.Todo.IsSupported && !OfflineManager.IsOffline)
                {
                    if (PrivateConnectionManager.IsCurrent)
                    {
                        var engine = EngineCurrencyManager.PrivateVaultEngine;
                        return engine?.DataSource != null && engine.DataSource.PrivateVaultConnectionTypeResolved == PrivateVaultConnectionType.Device;
                    }

                    return true;
                }

                return false;
            }
        }

        public static bool IsUserSupported
        {
            get
            {
                return SecurityManager.SecurityDataSource != null && SecurityManager.SecurityDataSource.IsUserSupported;
            }
        }

        public static void AssignMe(Connection connection, TodoEntity todo)
        {
            TodoManager.AssignTodoUser(connection, todo, TodoManager.CurrentUserGuid);
        }

        public static void AssignTodoStatus(Connection connection, TodoEntity todo, TodoStatus todoStatus)
        {
            if (todo == null)
            {
                return;
            }

            // Stores the enum's integer value and saves even when the status has not changed.
            todo.Status = (int)todoStatus;
            TodoManager.SaveTodoEntity(connection, todo);
        }

        public static void AssignTodoUser(Connection connection, TodoEntity todo, Guid userGuid)
        {
            if (todo == null || connection == null)
            {
                return;
            }

            todo.AssignedToUserID = userGuid;
            TodoManager.SaveTodoEntity(connection, todo);
        }

        /// <summary>
        /// Changes the caller's filter: ReplaceVariables assigns a new UserInfoID array on the
        /// object passed in.
        /// </summary>
        public static SortableBindingList<TodoEntity> GetTodos(TodoFilter todoFilter)
        {
            if (OfflineManager.IsOffline)
            {
                // When offline, an empty list is returned before the filter is touched.
                return new SortableBindingList<TodoEntity>();
            }

            ReplaceVariables(todoFilter);

            var todos = new List<TodoEntity>();
            // When not logged in, or when the service returns null, the result is an empty list.
            if (ConnectionManager.DataSource.IsLogged)
            {
                todos = ConnectionManager.DataSource.Todo.GetTodo(todoFilter);
            }

            if (todos == null)
            {
                todos = new List<TodoEntity>();
            }

            var todosNew = new List<TodoEntity>();

            foreach (var todo in todos)
            {
                // An item is kept when its status is unset, is not Deleted, or deleted items are
                // requested. A Deleted item with IncludeDeleted false is dropped.
                if (!todo.Status.HasValue || todo.StatusValue != TodoStatus.Deleted || todoFilter.IncludeDeleted)
                {
                    // Items with a connection ID that FindConnection cannot resolve are dropped;
                    // items with no connection ID are kept.
                    if (!todo.ConnectionID.HasValue || BusinessManager.ConnectionService.FindConnection(todo.ConnectionID) != null)
                    {
                        todosNew.Add(todo);
                    }
                }
            }

            return new SortableBindingList<TodoEntity>(todosNew);
        }

        public static void SaveTodoEntity(Connection connection, TodoEntity todo)
        {
            // Runs before the save on every path through the assign methods.
            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);
            SaveTodo(todo);
        }

        private static void ReplaceVariables(TodoFilter todoFilter)
        {
            if (ArrayUtils.IsNullOrEmpty(todoFilter.UserInfoID))
            {
                return;
            }

            // FirstOrDefault yields the default Guid when CurrentUserVariableGuid is absent, so
            // the branch runs only when that ID is in the array.
            var currentUserGuid = todoFilter.UserInfoID.FirstOrDefault((u) => u == TodoManager.CurrentUserVariableGuid);
            if (currentUserGuid != Guid.Empty)
            {
                var userList = todoFilter.UserInfoID.ToList();
                // Remove drops only the first occurrence. If no user ID is set, the entry is
                // removed with nothing added in its place.
                userList.Remove(currentUserGuid);

                if (SecurityManager.UserInfoID.HasValue)
                {
                    userList.Add(SecurityManager.UserInfoID.Value);
                }

                todoFilter.UserInfoID = userList.ToArray();
            }
        }

        private static void SaveTodo(TodoEntity todo)
        {
            if (todo == null)
                return;

            ConnectionManager.DataSource.Todo.SaveTodo(todo);
        }

    }
}
