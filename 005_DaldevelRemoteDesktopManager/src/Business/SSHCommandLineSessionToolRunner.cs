/*
 * Runs a tool's SSH command line against a session. An SSH shell session is reopened with the
 * tool's command. Any other session gets a new OpenSSH command connection built from its host and
 * credentials, with port and private-key settings copied only for SSH sessions, and that
 * connection goes through the native SSH shell connector.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SSHCommandLineSessionToolRunner : BaseSessionToolRunner
    {
        public override ToolExecuteResult Execute(Connection sessionToolConnection, Connection session)
        {
            if (session == null || sessionToolConnection == null)
            {
                return null;
            }

            Connection con;
            if (session.ConnectionType == ConnectionType.Native_SSHShell)
            {
                // Reuses and modifies the session entry passed in: its SilentMode and CommandLine
                // take the tool's values before it is force-opened.
                con = session;
                con.Terminal.SilentMode = sessionToolConnection.Terminal.SilentMode;
                con.CommandLine = sessionToolConnection.CommandLine;
                ConnectionService.OpenConnection(con, OpenConnectionMode.Force);
            }
            else
            {
                con = ConnectionService.CreateConnectionDynamicInstance(ConnectionType.OpenSSH_Command, false);
                con.Tools.ConnectionType = SessionToolConnectionType.SSHCommandLineSessionTool;
                con.Name = sessionToolConnection.Name + " - " + session.Name;
                con.Image = sessionToolConnection.Image;
                con.ImageName = sessionToolConnection.ImageName;
                con.Terminal.Host = ConnectionTypeService.GetHost(session);

                // Port and key settings apply only when the target session is itself SSH.
                if (session.ConnectionType == ConnectionType.Native_SSH || session.ConnectionType == ConnectionType.OpenSSH)
                {
                    con.Terminal.HostPort = ConnectionTypeService.GetHostPort(session);

                    con.PrivateKeyConnectionID = sessionToolConnection.PrivateKeyConnectionID;
                    con.Terminal.PrivateKeyData = sessionToolConnection.Terminal.PrivateKeyData;
                    con.Terminal.PrivateKeyFileName = sessionToolConnection.Terminal.PrivateKeyFileName;
                    con.Terminal.PrivateKeyType = sessionToolConnection.Terminal.PrivateKeyType;
                    con.Terminal.PrivateKeyPassPhrase = sessionToolConnection.Terminal.PrivateKeyPassPhrase;
                    // Prompts for the passphrase only if the tool asks for a prompt and stores no
                    // passphrase; a stored passphrase turns the prompt off.
                    con.Terminal.PrivateKeyPromptForPassPhrase = sessionToolConnection.Terminal.PrivateKeyPromptForPassPhrase 
                        && string.IsNullOrEmpty(sessionToolConnection.Terminal.PrivateKeyPassPhrase);
                }

                // The username and password come from the session for every session type.
                con.Terminal.Username = ConnectionTypeService.GetHostUserName(session, true);
                con.Terminal.Password = ConnectionTypeService.GetHostPassword(session, true);
                con.Terminal.SilentMode = sessionToolConnection.Terminal.SilentMode;
                con.CommandLine = sessionToolConnection.CommandLine;

                // Connects with the native SSH shell connector, whatever the OpenSSH_Command type
                // created above.
                ConnectorFactory.ConnectorForConnectionTypeDescriptor(new NativeSshShellConnectionTypeDescriptor(), true).Connect(con, OpenConnectionMode.Force);
            }

            // Returns null on every path.
            return null;
        }
    }
}
