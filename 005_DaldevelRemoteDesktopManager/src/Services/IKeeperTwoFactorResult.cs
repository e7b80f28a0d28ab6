/*
 * Read-only result that pairs a WinForms DialogResult with a code, a duration, a push action and
 * channel info, using KeeperSecurity.Authentication types.
 */
using System.Windows.Forms;
using KeeperSecurity.Authentication;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IKeeperTwoFactorResult
    {
        DialogResult DialogResult { get; }

        string Code { get; }

        TwoFactorDuration Duration { get; }

        TwoFactorPushAction PushAction { get; }

        ITwoFactorChannelInfo ChannelInfo { get; }
    }
}
