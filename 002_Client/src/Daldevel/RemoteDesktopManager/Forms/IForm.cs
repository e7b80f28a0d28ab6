using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// A window or tab that can host embedded sessions: the main window and each tab page.
    /// </summary>
    public interface IForm
    {
        IForm ActiveMdiChild { get; }
        bool IsMinimised { get; }
        IEnumerable<IForm> MdiChildren { get; }
        string Title { get; }
        void ActivateMdiChild(IForm form);
    }
}
