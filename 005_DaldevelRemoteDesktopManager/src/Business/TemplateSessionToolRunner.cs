/*
 * Runs a session tool by opening a copy of a stored template with settings taken from the target
 * session. It returns null on every path, whether the tool has no template ID, the template is not
 * found, credentials cannot be prepared or the connection was opened.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.AddOn;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class TemplateSessionToolRunner : BaseSessionToolRunner
    {
        public override ToolExecuteResult Execute(Connection sessionToolConnection, Connection session)
        {
            if (string.IsNullOrEmpty(sessionToolConnection.Tools.TemplateID))
                return null;

            bool hostDefinedInTemplate = (sessionToolConnection.Tools.KeepTemplateHost == false);

            var template = Daldevel.RemoteDesktopManager.Kernel.Kernel.TemplateService.FindTemplate(sessionToolConnection.Tools.TemplateID);
            if (template == null)
                return null;

            // From here on the variable holds the template's clone, so the tool's own connection
            // is no longer used and the settings below are applied to the clone.
            sessionToolConnection = template.Clone(false, false);

            Daldevel.RemoteDesktopManager.Kernel.Kernel.TemplateService.ApplySpecificSettingsToTemplate(sessionToolConnection, session, hostDefinedInTemplate, true, true, true, true, true, false, true);

            // Credentials are prepared on the session before anything opens; when this fails the
            // clone is never opened.
            if (!SessionToolManager.PrepareCredentials(session))
                return null;

            Daldevel.RemoteDesktopManager.Kernel.Kernel.ActionService.OpenConnection(sessionToolConnection);

            return null;
        }

        
    }
}
