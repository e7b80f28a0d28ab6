/*
 * Describes a remote-control connection type whose identity is a numeric ID kept in
 * connection.TeamViewer.ID. The custom filter, extended host, user name and launch parameter
 * getters all return that ID, and the password maps to connection.TeamViewer.Password. A user name
 * is written only after it passes IsTeamViewerID, so only digit strings, with spaces allowed, ever
 * replace the stored ID. The host repository flag is read once from HostTypeManager when the
 * descriptor is constructed.
 */
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TeamViewerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_FILE_NAME = "teamviewer.exe";
        public const string APPLICATION_NAME = "TeamViewer";

        public TeamViewerConnectionTypeDescriptor() : base(Properties.BusinessResources.ConnectionType_TeamViewer, ConnectionType.TeamViewer, Managers.SvgNames.TeamViewer)
        {
            SupportLogCloseExternal = ConnectionLogCloseMode.OnFocusedApplication;
            IsGeneral = true;

            RegisterInstallationPaths();

            SupportHostRepository = Managers.HostTypeManager.IsRepositorySupported;
        }

        /// <summary>
        /// Treats a string as an ID when, after spaces are removed, every remaining character
        /// passes char.IsNumber. For example, "123 456 789" passes and "12a4" fails. Null or empty
        /// input fails, but a string of only spaces passes because nothing is left to test.
        /// char.IsNumber also accepts non-ASCII numeric characters such as full-width digits.
        /// </summary>
        public static bool IsTeamViewerID(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }

            var withoutSpaces = userName.Replace(" ", string.Empty);

			for (int i = 0; i < withoutSpaces.Length; i++)
			{
				if (!char.IsNumber(withoutSpaces[i]))
				{
					return false;
				}
			}
			
			return true;
        }

        public override string GetCustomFilter(Connection connection)
        {
            return connection.TeamViewer.ID;
        }

        public override string GetHostExtended(Connection connection)
        {
            return connection.TeamViewer.ID;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.TeamViewer.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.TeamViewer.ID;
        }

        public override string GetParameter(Connection connection)
        {
            return connection.TeamViewer.ID;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            connection.TeamViewer.Password = password;

            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
			// An empty name never clears an ID that is already set. When no ID is set, the check
			// below rejects the empty value anyway, so the ID is left untouched in both cases.
			if (string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(connection.TeamViewer.ID))
			{
				return;
			}
			
            if (!IsTeamViewerID(userName))
            {
                return;
            }
			
            // The value is stored as given, spaces included, not in the stripped form used for
            // validation.
            connection.TeamViewer.ID = userName;
        }

        private void RegisterInstallationPaths()
        {
        }

    }
}
