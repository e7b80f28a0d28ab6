/*
 * Registers the SSH command-line session-tool type with its display name, type value and icon, and
 * creates an SSHCommandLineSessionToolRunner each time a runner is requested.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
namespace Daldevel.RemoteDesktopManager.Business;
public class SSHCommandLineSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public SSHCommandLineSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_SSHCommandLine, SessionToolConnectionType.SSHCommandLine, SvgNames.SSHCommandLine)
    {
    }

    public override BaseSessionToolRunner CreateRunner()
    {
        return new SSHCommandLineSessionToolRunner();
    }
}
