/*
 * Contract for a form holding one embedded connection view, exposing its title, start time,
 * connection state and whether it may close.
 */
using Daldevel.RemoteDesktopManager.Forms;
using System;

namespace Client.Interfaces
{
    public interface IFormConnectionContainer : IForm
    {
        bool CanClose { get; }
        IEmbeddedView EmbeddedView { get; }
        bool IsConnected { get; }
        DateTime StartTime { get; }
        string Title { get; }
    }
}
