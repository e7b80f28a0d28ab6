/*
 * Wraps VariableManager's static variable expansion and URI formatting behind
 * IBusinessVariableService; each method passes its arguments through unchanged, including the
 * connection used for formatting, and returns the manager's string.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    internal class BusinessVariableService : IBusinessVariableService
    {
        public string ExpandVariables(string value)
        {
            return VariableManager.ExpandVariables(value);
        }

        public string FormatAddhoc(string str, bool isUri, Connection connection)
        {
            return VariableManager.FormatAddhoc(str, isUri, connection);
        }

        public string FormatUri(string str, Connection connection)
        {
            return VariableManager.FormatUri(str, connection);
        }
    }
}
