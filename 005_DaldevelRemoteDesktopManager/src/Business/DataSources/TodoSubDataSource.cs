using System;
using System.Collections.Generic;
using System.Data;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Base to-do provider; reads give an empty list and writes do nothing until a backend
    /// overrides them.
    /// </summary>
    public class TodoSubDataSource : SubDataSource
    {
        public virtual bool IsSupported => false;

        public virtual List<TodoEntity> GetTodo(TodoFilter filter) => new List<TodoEntity>();

        /// <summary>
        /// Takes the caller's transaction so an override can delete in step with the connection
        /// removal.
        /// </summary>
        public virtual void DeleteTodos(Connection connection, IDbTransaction transaction)
        {
        }

        public virtual void SaveTodo(TodoEntity todo)
        {
        }

        public virtual bool TodoExists(Guid id)
        {
            return false;
        }
    }
}
