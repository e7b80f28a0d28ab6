using System.IO;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    /// <summary>
    /// Opens the sessions of a session type, in the application or in an outside program, and gives
    /// the result that is watched until the session closes.
    /// </summary>
    public abstract class BaseConnector
    {
        /// <summary>
        /// Sets on the entry how it is to be opened: in the application (a tab, or a window of its
        /// own) or in its outside program.
        /// </summary>
        public virtual void ApplyOpenConnectionMode(Connection connection, OpenConnectionMode openConnectionMode)
        {
            switch (openConnectionMode)
            {
                case OpenConnectionMode.Embedded:
                case OpenConnectionMode.EmbeddedTab:
                case OpenConnectionMode.Tab:
                    connection.OpenEmbedded = true;
                    connection.Undocked = false;
                    break;
                case OpenConnectionMode.Window:
                    connection.OpenEmbedded = true;
                    connection.Undocked = true;
                    break;
                case OpenConnectionMode.External:
                    connection.OpenEmbedded = false;
                    break;
            }
        }

        public ConnectionResult Connect(Connection connection)
        {
            return Connect(connection, OpenConnectionMode.Default);
        }

        public abstract ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode);

        /// <summary>
        /// Opens the session; a session shown in the application may be put in the given window.
        /// </summary>
        public virtual ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode, IForm undockedWindow)
        {
            return Connect(connection, openConnectionMode);
        }

        /// <summary>
        /// Writes the settings file an outside program opens (named after the entry) to the temporary
        /// folder and gives its path.
        /// </summary>
        protected static string CreateTempConnectionConfigurationFile(string content, string name, string extension, Encoding encoding)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var fileName = new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            }

            var path = Path.Combine(Path.GetTempPath(), fileName + extension);
            File.WriteAllText(path, content ?? string.Empty, encoding);
            return path;
        }
    }
}
