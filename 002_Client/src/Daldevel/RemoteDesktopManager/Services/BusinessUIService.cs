/*
 * Fills the base class's two message hooks by delegating to UIManager; the yes/no question returns
 * whatever Windows Forms DialogResult UIManager gives back.
 */
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    internal class BusinessUIService : BusinessUIServiceBase
    {
        public override void ShowErrorMessage(string message)
        {
            UIManager.ShowErrorMessage(message);
        }

        public override DialogResult ShowYesNoQuestionMessage(string message)
        {
            return UIManager.ShowYesNoQuestionMessage(message);
        }
    }
}
