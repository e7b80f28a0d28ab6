/*
 * Two layers: a non-generic interface returning IConnectionTypeDescriptor[] and a generic one that
 * hides it with a typed D[] and adds Find.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBaseConnectionTypeService : IService
    {
         IConnectionTypeDescriptor[] Descriptors { get; }
    }

    public interface IBaseConnectionTypeService<T, D> : IBaseConnectionTypeService
        where D : IConnectionTypeDescriptor
    {
        /// <summary>
        /// Because of new, callers see D[] through the generic interface and the base array through
        /// IBaseConnectionTypeService, so an implementation must supply both.
        /// </summary>
        new D[] Descriptors { get; }
        D Find(T connectionType, string connectionSubType);
    }
}
