/*
 * Tracks the open session tabs (TabPage) in a static list. Each tab sits either in the main
 * Notebook, TabContainer, or in a Notebook inside an undocked window, and those windows are
 * tracked in a second list. Open goes through OpenInternal, which sets up and connects the view
 * before placing its page. Closing tears the view down in the order Disconnect,
 * ConnectionResult.Disconnect, Terminate, Close, and the private TabPage overload then removes the
 * page from whichever notebook holds it. Dashboard, thumbnail overview and log tabs are managed
 * beside the sessions. TabContainer must be assigned before most members are used.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Views.Embedded;
using Client.Windows.ConnectionSettings;
using Gtk;
using IConnectionSource = Daldevel.RemoteDesktopManager.IConnectionSource;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class EmbeddedViewManager
    {
        /// <summary>
        /// Session pages from both the main and the undocked notebooks. OpenInternal adds a page
        /// only after it is set up, connected and placed, and the private Close(TabPage) removes
        /// it.
        /// </summary>
        private static readonly List<TabPage> children = new List<TabPage>();
        /// <summary>
        /// Windows created by GetUndockedWindow. Each one is dropped from this list by its own
        /// Destroyed handler.
        /// </summary>
        private static readonly List<Window> undockedWindows = new List<Window>();

        /// <summary>
        /// Returns a copy, so callers can loop over it while Close removes pages from the
        /// underlying list.
        /// </summary>
        public static TabPage[] Children => children.ToArray();

        /// <summary>
        /// Returns false for every connection, including null.
        /// </summary>
        public static bool CanUnhideConnection(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Returns null while the main form does not exist, or when the selected page is not a
        /// TabPage, for example the dashboard. Otherwise it reads the page selected in the focused
        /// undocked window, or in the main notebook.
        /// </summary>
        public static IEmbeddedView CurrentEmbeddedView
        {
            get
            {
                if (UIManager.FrmMain is null)
                {
                    return null;
                }

                var tab = CurrentTabContainer.CurrentPageWidget as TabPage;

                return tab?.EmbeddedView;
            }
        }

        public static EmbeddedThumbnailOverview ThumbnailOverview { get; private set; }

        /// <summary>
        /// A page counts only if it has a connection and its IsConnected flag is set.
        /// HasOpenedConnections below checks the flag alone.
        /// </summary>
        public static IEmbeddedConnectionConnected[] EmbeddedConnectionsConnected
        {
            get
            {
                var preConditionResult = new List<IEmbeddedConnectionConnected>();
                foreach (var embeddedContainer in Children)
                {
                    if (embeddedContainer.Connection != null)
                    {
                        if (embeddedContainer.IsConnected)
                        {
                            preConditionResult.Add(embeddedContainer);
                        }
                    }
                }

                return preConditionResult.ToArray();
            }
        }
        
        static EmbeddedDashboardView Dashboard { get; set; }
        static EmbeddedLogFileView LogFileView { get; set; }
        public static bool HasOpenedConnections => children.Any(embeddedContainer => embeddedContainer.IsConnected);

        public static Notebook TabContainer { get; set; }

        /// <summary>
        /// Uses the first undocked window that has toplevel focus. If no window has focus, or its
        /// child is not a Notebook, the `as` cast yields null and the main TabContainer is used.
        /// </summary>
        static Notebook CurrentTabContainer
        {
            get { return undockedWindows.FirstOrDefault(window => window.HasToplevelFocus)?.Child as Notebook ?? TabContainer; }
        }

        /// <summary>
        /// Tears down the view, then removes each page that hosts it, which is safe because
        /// Children is a copy. It dereferences UIManager.FrmMain to refresh the dashboard, so the
        /// main form must exist. Unlike the container overload, exceptions here are not caught.
        /// </summary>
        public static void Close(IEmbeddedView view)
        {
            if (view is null)
            {
                return;
            }

            view.Disconnect();
            view.ConnectionResult?.Disconnect();
            view.Terminate();
            view.Close();

            foreach (var embeddedContainer in Children)
            {
                if (embeddedContainer.EmbeddedView == view)
                {
                    Close(embeddedContainer);
                }
            }

            OpenedConnectionManager.UpdateOpenedConnections();

            RefreshDashboard(UIManager.FrmMain.TreeSource);
        }

        /// <summary>
        /// Does nothing for null, or for a container whose CanClose is false. The same teardown
        /// runs here, but only TabPage containers are removed from a notebook. Any exception is
        /// logged silently, and the remaining steps are skipped.
        /// </summary>
        public static void Close(IFormConnectionContainer childForm)
        {
            if (childForm is null || !childForm.CanClose)
            {
                return;
            }

            try
            {
                var view = childForm.EmbeddedView;
                view.Disconnect();
                view.ConnectionResult?.Disconnect();
                view.Terminate();
                view.Close();

                if (childForm is TabPage tp)
                {
                    Close(tp);
                }

                OpenedConnectionManager.UpdateOpenedConnections();

                RefreshDashboard(UIManager.FrmMain.TreeSource);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        public static void CloseAllEmbeddedView()
        {
            try
            {
                // Loops over a second copy of the snapshot. An exception on one page stops the
                // loop, so later pages stay open, and the error is only logged.
                foreach (var embeddedContainer in Children.ToList())
                {
                    // The view is torn down first, since the TabPage overload only removes the
                    // page.
                    var view = embeddedContainer.EmbeddedView;
                    view.Disconnect();
                    view.ConnectionResult?.Disconnect();
                    view.Terminate();
                    view.Close();
                    Close(embeddedContainer);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Removes a page without touching its view, so callers tear the view down first. If the
        /// page's connection is also running elsewhere, the shared connection states are refreshed
        /// first.
        /// </summary>
        static void Close(TabPage embeddedContainer, bool batch = false)
        {
            if (embeddedContainer is null)
            {
                return;
            }

            if (embeddedContainer.EmbeddedView.Connection != null)
            {
                if (ConnectionStateManager.IsRunningElsewhere(embeddedContainer.EmbeddedView.Connection))
                {
                    ConnectionStateManager.RefreshConnectionStates();
                }
            }

            var undocked = false;
            // Undocked notebooks are searched first. Only a page found in none of them is removed
            // from the main TabContainer.
            foreach (var window in undockedWindows)
            {
                var notebook = window.Child as Notebook;
                if (notebook != null && notebook.Children.Contains(embeddedContainer))
                {
                    // If this was the window's last page, the PageRemoved handler added in
                    // InsertNewNotebookInWindow destroys the window shortly afterward.
                    notebook.Remove(embeddedContainer);
                    undocked = true;
                    break;
                }
            }

            if (!undocked)
            {
                TabContainer.Remove(embeddedContainer);
            }

            children.Remove(embeddedContainer);
            ThumbnailManager.ViewClosed(embeddedContainer.EmbeddedView);
            // Clearing the flag takes the page out of HasOpenedConnections and
            // EmbeddedConnectionsConnected for anyone still holding it.
            embeddedContainer.IsConnected = false;
        }

        /// <summary>
        /// Assumes OpenDashboard ran before. Setting the property to null turns RefreshDashboard
        /// and SetControlStates into no-ops.
        /// </summary>
        public static void CloseDashboard()
        {
            TabContainer.Remove(Dashboard);
            Dashboard = null;
        }

        public static void OpenThumbnailOverview()
        {
            // Each call builds a new overview and inserts it at page index 1, right after the
            // first tab. The header is created without a close handler.
            ThumbnailOverview = new EmbeddedThumbnailOverview();
            var text = Properties.UIResources.gbThumbnailsOverview;

            TabContainer.InsertPage(ThumbnailOverview, new TabHeader(text, ImageResources.RibbonThumbnailsSmall, false), 1);

            TabContainer?.ShowAll();
        }

        public static void CloseThumbnailOverview()
        {
            TabContainer.Remove(ThumbnailOverview);
            // The widget is destroyed after removal, and the property is cleared so the next open
            // creates a fresh one.
            ThumbnailOverview.Destroy();
            ThumbnailOverview = null;
        }

        public static void OpenDashboard()
        {
            Dashboard = new EmbeddedDashboardView();
            var text = Properties.UIResources.gbDashboard;

            // The dashboard is appended at the end. The ?. guards mean nothing is added while
            // TabContainer is null, but the view is still kept.
            TabContainer?.AppendPage(Dashboard, new TabHeader(text, ImageResources.RibbonDashboardSmall, false));

            TabContainer?.ShowAll();
        }

        /// <summary>
        /// Keeps a single log tab. The first call inserts it at index 1 with a close button and
        /// selects it. Later calls only search the main TabContainer for the existing log page and
        /// select it.
        /// </summary>
        public static void OpenEmbeddedLogView()
        {
            if (LogFileView is null)
            {
                LogFileView = new EmbeddedLogFileView();
                var text = Properties.UIResources.butApplicationLogs;

                var tabHeader = new TabHeader(text, ImageResources.RibbonViewApplicationLogSmall, true)
                {
                    OnClose = CloseEmbeddedLogsView
                };
                TabContainer.InsertPage(LogFileView, tabHeader, 1);
                TabContainer?.ShowAll();
                TabContainer.CurrentPage = 1;
            }
            else
            {
                foreach (var child in TabContainer.Children)
                {
                    if (child is EmbeddedLogFileView)
                    {
                        var i = TabContainer.PageNum(child);
                        TabContainer.CurrentPage = i;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// A settings window contributes its embedded form, and any other widget is hosted as it
        /// is. The page opens as not connected, in Normal mode, docked or undocked according to the
        /// connection's Undocked flag.
        /// </summary>
        public static void OpenEmbeddedForm(Connection currentConnection, Widget widget)
        {
            Widget form;
            if (widget is BaseConnectionSettingsWindow bw)
            {
                form = bw.GetEmbeddedForm();
            }
            else
            {
                form = widget;
            }
            var embeddedView = new EmbeddedFormView(form, currentConnection);

            Open(currentConnection, embeddedView, false, OpenConnectionMode.Normal, currentConnection.Undocked, currentConnection.SmallImage);
        }

        public static void Duplicate(Connection connection)
        {
            if (connection is null)
            {
                return;
            }
            
            // Connections without a known type are ignored. The duplicate is opened through
            // ConnectionManager, so it does not pass through Open here directly.
            var connectionType = Kernel.ConnectionTypeService.Find(connection);

            if (connectionType is null)
            {
                return;
            }

            ConnectionManager.OpenConnection(connection, OpenConnectionMode.Duplicate);
        }

        /// <summary>
        /// Runs as the log tab header's close action. Clearing LogFileView lets the next
        /// OpenEmbeddedLogView create a new tab.
        /// </summary>
        private static void CloseEmbeddedLogsView()
        {
            TabContainer?.Remove(LogFileView);
            LogFileView.Destroy();
            LogFileView = null;
        }
        
        /// <summary>
        /// The main notebook is searched first, then the notebook that is the first child of each
        /// undocked window. The first TabPage the predicate accepts is selected and its content
        /// focused, and the search stops there. Returns false when no page matches.
        /// </summary>
        public static bool FocusEmbeddedView(Predicate<IFormConnectionContainer> containerViewPredicate)
        {
            bool FindAndFocusPage(Notebook notebook)
            {
                foreach (var child in notebook.Children)
                {
                    if (child is TabPage embeddedContainer && containerViewPredicate(embeddedContainer))
                    {
                        notebook.CurrentPage = notebook.PageNum(embeddedContainer);
    
                        embeddedContainer.EmbeddedView.FocusContent();
                        
                        return true;
                    }
                }

                return false;
            }

            if (FindAndFocusPage(TabContainer))
            {
                return true;
            }

            foreach (var window in undockedWindows)
            {
                if (window.Children.Length != 0 && window.Children[0] is Notebook notebook)
                {
                    if (FindAndFocusPage(notebook))
                    {
                        // Raises the undocked window that holds the match, using
                        // Environment.TickCount cast to uint as the event timestamp.
                        window.PresentWithTime((uint)Environment.TickCount);

                        return true;
                    }
                }
            }

            return false;
        }

        public static IEmbeddedView GetEmbeddedView(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            // Matches on ID, not on object identity, so a different Connection instance with the
            // same ID finds the view. Pages without a connection are skipped.
            return Children.FirstOrDefault(c => c.Connection != null && c.Connection.ID == connection.ID)?.EmbeddedView;
        }

        public static IEmbeddedView GetEmbeddedView(EmbeddedConnectionResult embeddedConnectionResult)
        {
            // Returns null when the result's container is not an IFormConnectionContainer.
            return (embeddedConnectionResult.EmbeddedContainer as IFormConnectionContainer)?.EmbeddedView;
        }

        /// <summary>
        /// Creates a window and registers it in undockedWindows. The caller must still add a
        /// notebook, usually through InsertNewNotebookInWindow.
        /// </summary>
        public static Window GetUndockedWindow()
        {
            var undockedTab = new Window(UIResources.lblRemoteDesktopManager);
            undockedTab.Destroyed += (sender, args) =>
            {
                if (!(sender is Window window))
                {
                    return;
                }

                Notebook notebook;
                if (window.Children.Length != 0 && window.Children[0] is Notebook noteb)
                {
                    notebook = noteb;
                }
                else
                {
                    return;
                }
                
                // Walks the pages from the last index down, so closing a page does not shift the
                // indices still to be visited. With three pages the order is 2, 1, 0.
                foreach (var i in Enumerable.Range(0, notebook.NPages).Reverse())
                {
                    if (notebook.GetNthPage(i) is TabPage embeddedContainer)
                    {
                        Close(embeddedContainer.EmbeddedView);
                    }
                }

                if (undockedWindows.Contains(window))
                {
                    undockedWindows.Remove(window);
                }
            };
            undockedWindows.Add(undockedTab);
            return undockedTab;
        }
        
        /// <summary>
        /// Skipped while TabContainer is null. The cast means the form must be a TabPage, otherwise
        /// it throws InvalidCastException. Report viewers and form views close themselves from the
        /// header, while other sessions close through ActionManager.CloseConnection. The
        /// connection's host, when present, becomes the tooltip.
        /// </summary>
        private static void AddTab(IFormConnectionContainer form)
        {
            if (TabContainer is null)
            {
                return;
            }
            
            TabPage page = (TabPage)form;

            TabHeader tabHeader;
            switch (form.EmbeddedView)
            {
                case EmbeddedReportViewerView reportViewerView:
                    tabHeader = new TabHeader(page.Title, reportViewerView.ReportDescriptor.ImageSmall, true)
                    {
                        OnClose = () => Close(reportViewerView)
                    };
                    break;
                
                case EmbeddedFormView formView:
                    tabHeader = new TabHeader(page.Title, form.EmbeddedView.Connection.SmallImage, true)
                    {
                        OnClose = () => Close(formView)
                    };
                    break;
                
                default:
                    tabHeader = new TabHeader(page.Title, form.EmbeddedView.Connection.SmallImage, true)
                    {
                        OnClose = () => ActionManager.CloseConnection(form.EmbeddedView.Connection)
                    };
                    break;
            }

            if (!string.IsNullOrEmpty(form.EmbeddedView.Connection?.Host))
            {
                tabHeader.TooltipText = form.EmbeddedView.Connection.Host;
            }

            var index = TabContainer.AppendPage(page, tabHeader);

            // Making the tab detachable lets it be dragged out, which the CreateWindow handler of
            // an undocked notebook turns into a new window.
            TabContainer.SetTabDetachable(page, true);
            TabContainer.SetTabReorderable(page, true);
            TabContainer.ShowAll();
            TabContainer.CurrentPage = index;
        }

        /// <summary>
        /// Uses the same header rules as AddTab, but places the page in a new notebook created
        /// inside the given window. That page is made detachable but not reorderable.
        /// </summary>
        static void AddUndocked(IFormConnectionContainer form, Window window)
        {
            TabPage page  = (TabPage)form;

            TabHeader tabHeader;
            switch (form.EmbeddedView)
            {
                case EmbeddedReportViewerView reportViewerView:
                    tabHeader = new TabHeader(page.Title, reportViewerView.ReportDescriptor.ImageSmall, true)
                    {
                        OnClose = () => Close(reportViewerView)
                    };
                    break;
                
                case EmbeddedFormView formView:
                    tabHeader = new TabHeader(page.Title, form.EmbeddedView.Connection.SmallImage, true)
                    {
                        OnClose = () => Close(formView)
                    };
                    break;
                
                default:
                    tabHeader = new TabHeader(page.Title, form.EmbeddedView.Connection.SmallImage, true)
                    {
                        OnClose = () => ActionManager.CloseConnection(form.EmbeddedView.Connection)
                    };
                    break;
            }
            
            if (!string.IsNullOrEmpty(form.EmbeddedView.Connection?.Host))
            {
                tabHeader.TooltipText = form.EmbeddedView.Connection.Host;
            }

            Notebook containingTab = InsertNewNotebookInWindow(window);
            containingTab.AppendPage(page, tabHeader);
            containingTab.SetTabDetachable(page, true);
            window.ShowAll();
        }

        /// <summary>
        /// Without an explicit image, the connection's small image is used. If Setup or Connect
        /// fails, Close(TabPage) runs before the page was placed in any notebook, and null is
        /// returned. Only a fully opened page is added to children and reported to
        /// ThumbnailManager.
        /// </summary>
        private static IForm OpenInternal(IEmbeddedView frame, Connection connection, bool isConnected, OpenConnectionMode openConnectionMode, IImage image, bool isEmbeddedConnection)
        {
            if (image is null && connection != null)
            {
                image = ImageManager.GetSmallImage(connection);
            }

            var sessionPage = new TabPage(frame) { IsConnected = isConnected, OpenConnectionMode = openConnectionMode };
      
            if (!frame.Setup(connection, openConnectionMode))
            {
                Close(sessionPage, false);
                return null;
            }

            //Connect need to be here because (when reconnection a rdp) open the EmbeddedForm break EmbeddedProcessRDP thread
            if (!frame.Connect())
            {
                Close(sessionPage, false);
                return null;
            }
            
            // Because && binds tighter than ||, this reads as (Undocked and not Duplicate) or
            // OpenLocalAppoved or CaptureSignal. So an undocked connection opened with Duplicate
            // still goes to a main tab, while the two special modes always open a window, even
            // without a connection.
            if ((connection?.Undocked ?? false) && openConnectionMode != OpenConnectionMode.Duplicate ||
                 (openConnectionMode == OpenConnectionMode.OpenLocalAppoved || openConnectionMode == OpenConnectionMode.CaptureSignal))
            {
                var undockedWindow = GetUndockedWindow();

                // The window is maximized for FullScreen or OpenMaximized connections, or in
                // OpenLocalAppoved mode when a connection exists. Everything else, including a
                // null connection, gets an 800 by 600 window.
                if (connection != null && (connection.ScreenSize == ScreenSize.FullScreen || openConnectionMode == OpenConnectionMode.OpenLocalAppoved || connection.ScreenSize == ScreenSize.OpenMaximized))
                {
                    undockedWindow.Maximize();
                }
                else // done for mac where maximized breaks a connection
                {
                    undockedWindow.SetDefaultSize(800, 600);
                }

                AddUndocked(sessionPage, undockedWindow);
            }
            else
            {
                AddTab(sessionPage);
            }

            children.Add(sessionPage);
            ThumbnailManager.ViewOpened(frame);

            return sessionPage;
        }

        public static Notebook InsertNewNotebookInWindow(Window window)
        {
            // Notebooks that share the group name "sessions" accept tabs dragged from one another.
            Notebook dstBook = new Notebook {GroupName = "sessions"};
            window.Add(dstBook);

            dstBook.PageRemoved += (o, args) =>
            {
                // Checks once, 100 ms after a removal, because returning false stops the timer.
                // The window is destroyed only if the notebook is still empty then, so a page
                // dropped back in during that time keeps the window open.
                GLib.Timeout.Add(100, () =>
                {
                    if (o is Notebook notebook && notebook.NPages == 0)
                    {
                        window.Destroy();
                    }
                    return false;
                });
            };

            // Runs when a tab is dropped outside every notebook. It builds an undocked window the
            // size of the page, moves it to the drop point, and hands back that window's notebook
            // as the page's new home.
            dstBook.CreateWindow += (o, args) =>
            {
                var newTab =  GetUndockedWindow();
                newTab.SetDefaultSize(args.Page.AllocatedWidth, args.Page.AllocatedHeight);
                var nb = InsertNewNotebookInWindow(newTab);
                newTab.Move(args.X, args.Y);
                newTab.ShowAll();

                args.RetVal = nb;
            };

            dstBook.ButtonPressEvent += (o, args) =>
            {
                // Only the right mouse button, button 3, opens the context menu.
                if (args.Event.Button != 3)
                {
                    return;
                }
                
                OpenEmbeddedMenu(dstBook);
            };
            
            // When the AutoFocusItemOnTabSelect option is on, switching tabs selects the page's
            // connection in the tree. It skips this when the main form's current connection is
            // already the focused session, or when the tree already shows that connection's ID.
            dstBook.SwitchPage += (o, args) =>
            {
                var notebook = (Notebook) o;  
                
                if(!OptionManager.Options.AutoFocusItemOnTabSelect)
                    return;
                
                if (IsConnectionFocused(Kernel.UIService.FrmMain.CurrentConnection))
                    return;
                
                if(!(notebook.CurrentPageWidget is IFormConnectionContainer container))
                    return;
      
                //Edge case
                if(Kernel.UIService.FrmMain.TreeSource.CurrentConnection?.ID == container.EmbeddedView?.Connection?.ID)
                   return;
                
                if(container.EmbeddedView != null)
                    Kernel.UIService.FrmMain.TreeSource?.SelectConnection(container.EmbeddedView.Connection, false);
            };
            
            return dstBook;
        }
        
        public static void OpenEmbeddedMenu(Notebook notebook)
        {
            if (notebook.CurrentPageWidget is TabPage tabPage)
            {
                // Only session pages have a menu, so a current page that is not a TabPage does
                // nothing.
                tabPage.EmbeddedView.GetEmbeddedMenu().Popup();
            }
        }

        public static IForm Open(Connection connection, IEmbeddedView frame, bool isConnected, OpenConnectionMode openConnectionMode, bool undocked, IImage image = null, bool isEmbeddedConnection = true)
        {
            // Control-state updates stay disabled while the page opens, and the disabler is
            // disposed even if OpenInternal throws. Returns null when setup or connect fails.
            using (new SetControlStatesDisabler(true))
            {
                return OpenInternal(frame, connection, isConnected, openConnectionMode, image, isEmbeddedConnection);
            }
        }

        public static void RefreshDashboard(IConnectionSource source)
        {
            Dashboard?.RefreshDashboard(source);
        }

        /// <summary>
        /// Refreshes the dashboard, then the main form's control states.
        /// </summary>
        public static void ConnectionDidChange(IConnectionSource source)
        {
            RefreshDashboard(source);
            UIManager.FrmMain.SetControlStates();
        }

        /// <summary>
        /// Does nothing while the dashboard is closed. Otherwise it selects the first dashboard
        /// page found in the main TabContainer.
        /// </summary>
        public static void FocusDashboard()
        {
            if (Dashboard == null)
                return;
            
            foreach (var child in TabContainer.Children)
            {
                if (!(child is EmbeddedDashboardView))
                    continue;

                var index = TabContainer.PageNum(child);
                TabContainer.CurrentPage = index;
                break;
            }
        }
        
        public static void SetControlStates()
        {
            Dashboard?.SetControlStates();
        }

        /// <summary>
        /// True only when the current page of the focused notebook is a connected container whose
        /// view's connection equals the argument under ==.
        /// </summary>
        public static bool IsConnectionFocused(Connection connection)
        {
            if (CurrentTabContainer.CurrentPageWidget is IFormConnectionContainer container && container.IsConnected)
            {
                return container.EmbeddedView?.Connection == connection;
            }
                
            return false;
        }
    }
}
