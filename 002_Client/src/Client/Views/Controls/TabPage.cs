/*
 * A tab's content page that wraps one embedded connection view. It packs the view to fill the tab
 * and answers the form and container interfaces, forwarding connection, closability and title to
 * that view. StartTime records when the page was created.
 */
namespace Client.Views.Controls;

using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

public class TabPage : Box, IFormConnectionContainer, IForm, IEmbeddedConnectionConnected
{
    public TabPage(IEmbeddedView view) : base(Orientation.Horizontal, 0)
    {
        EmbeddedView = view;
        StartTime = DateTime.Now;

        // The view must actually be an EventBox. Any other type throws InvalidCastException here.
        var viewWidget = (EventBox)(Object)view;
        
        PackStart(viewWidget, true, true, 0);
    }

    public IForm ActiveMdiChild { get; }

    /// <summary>
    /// Forwarded to the embedded view. This and Connection both require a non-null view.
    /// </summary>
    public bool CanClose => EmbeddedView.CanClose;

    public IEmbeddedView EmbeddedView { get; }

    public Connection Connection => EmbeddedView.Connection;
    public bool HasEmbeddedView => EmbeddedView is not null;

    public int TabPageIndex { get; }

    #region IEmbeddedConnectionConnected implements

    public bool IsConnected { get; set; }

    #endregion

    public OpenConnectionMode OpenConnectionMode { get; set; }

    #region IForm implements

    /// <summary>
    /// Reading this property always throws NotSupportedException.
    /// </summary>
    public bool IsMinimised { get => throw new NotSupportedException(); }

    public IEnumerable<IForm> MdiChildren { get; }

    /// <summary>
    /// A tab holds one view and no children, so there is nothing to bring forward.
    /// </summary>
    public void ActivateMdiChild(IForm form)
    {
    }

    public DateTime StartTime { get; }

    public string Title
    {
        get
        {
            // Uses the connection's TabTitle when it is set, and the connection Name when TabTitle
            // is null or empty.
            if (String.IsNullOrEmpty(EmbeddedView.Connection.TabTitle))
            {
                return EmbeddedView.Connection.Name;
            }

            return EmbeddedView.Connection.TabTitle;
        }
    }

    #endregion
}
