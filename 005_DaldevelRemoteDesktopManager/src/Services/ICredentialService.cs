/*
 * Stores and reads credentials keyed by a target name string. Read and ResolvePamCredentials
 * report success as a bool and hand back the user name and password through out parameters. Write
 * also returns a bool.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Each entry returned by GetAvailableEntries exposes only a read-only Name.
    /// </summary>
    public interface ICredentialEntry
    {
        string Name { get; }
    }

    public interface ICredentialService : IService
    {
        void Delete(string targetName);
        ICredentialEntry[] GetAvailableEntries();
        bool Read(string target, out string user, out string password);
        bool ResolvePamCredentials(Connection connection, out string username, out string password);
        bool TargetNameExists(string targetName);
        bool Write(string target, string user, string password, string comment);
    }
}
