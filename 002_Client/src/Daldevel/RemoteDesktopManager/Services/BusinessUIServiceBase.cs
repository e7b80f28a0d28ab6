using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The few messages the business layer shows by itself (BusinessManager.UIService).
    /// </summary>
    public abstract class BusinessUIServiceBase
    {
        public abstract void ShowErrorMessage(string message);

        public abstract DialogResult ShowYesNoQuestionMessage(string message);
    }
}
