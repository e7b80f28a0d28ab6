using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IBusinessRepositoryService
    {
        string DefaultRepositoryIDString { get; }
        Guid GlobalRepositoryID { get; }
        Guid NoneRepositoryID { get; }
        string GetRepositoryName(string repositoryId);
    }
}
