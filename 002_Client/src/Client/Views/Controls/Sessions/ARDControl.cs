/*
 * Hosts a VNC or Apple Remote Desktop session inside a GTK event box. Setup builds the SessionView
 * and the session from a Connection, and prompts for credentials when no password is stored.
 * Connect runs next, then PerformAfterConnect binds the renderer to the session's frame buffer and
 * starts updates. GTK mouse, scroll and key events are turned into session input. Session
 * callbacks redraw regions, resize the buffer, choose a display and push server clipboard text
 * locally. Disconnect runs when the widget is destroyed.
 */
namespace Client.Views.Controls.Sessions;

using System;
using System.Collections.Generic;
using Client.Enums;
using Client.Windows;
using Core;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Gdk;
using Gtk;

public class ARDControl : EventBox
{
    #region Constants

    const uint AUTHENTIFICATION_ARD = 30;
    const uint AUTHENTIFICATION_ARD_OBSERVE = 31;
    const uint AUTHENTIFICATION_ARD_ASK = 32;
    const uint AUTHENTIFICATION_MSLOGON = 113;
    const uint AUTHENTIFICATION_ULTRA = 17;
    const uint AUTHENTIFICATION_VNC = 2;

    const int DEFAULT_PORT = 5900;

    const uint QUALITY_FULL = 4;
    const uint QUALITY_HIGH = 3;
    const uint QUALITY_LOW = 1;
    const uint QUALITY_MEDIUM = 2;

    #endregion

    #region Members

    /// <summary>
    /// Set when the server changes the clipboard, so the next local clipboard notification is
    /// swallowed instead of being sent back to the server.
    /// </summary>
    bool ignoreClipboardUpate = false;
    /// <summary>
    /// The set of mouse buttons held down, as the bits from GetMouseButtonMask. It is sent with
    /// every pointer event.
    /// </summary>
    int mouseMask = 0;

    IVNCSession session;

    /// <summary>
    /// Key values sent as pressed. Focus-out sends a release for each one so that no key stays held
    /// on the remote side.
    /// </summary>
    readonly List<uint> keysPressed = new List<uint>();
    /// <summary>
    /// Holds Int32.MaxValue until Connect stores the session's result.
    /// </summary>
    int status = Int32.MaxValue;

    #endregion

    #region Constructor

    public ARDControl()
	{
		// Without these masks no motion or scroll events would arrive. CanFocus allows the widget
		// to take focus and receive key events.
		AddEvents((int) (EventMask.PointerMotionMask | EventMask.ScrollMask));

		CanFocus = true;
	}

    #endregion

    #region Properties

    public DisplayStyle DisplayStyle { get; private set; }

    public SessionView SessionView { get; set; }

    public bool IsConnected => session?.IsRunning ?? false;

    #endregion

    #region Public methods

    public void Cancel()
    {
        session.Cancel();
    }

    /// <summary>
    /// Setup must run first, because it creates the session. On a null session this throws
    /// NullReferenceException.
    /// </summary>
    public int Connect()
    {
        status = session.Connect();

        return status;
    }

    public void Disconnect()
    {
        // The clipboard listener is removed before the session closes, so local clipboard changes
        // stop reaching it.
        ClipboardManager.Listeners -= ClipboardUpdated;

        session.Disconnect();
    }


    public void DispatchInput(INPUT[] inputs)
    {
        foreach (var input in inputs)
        {
            // A key counts as pressed when the KeyUp flag bit is clear.
            var keyDown = (input.Data.Keyboard.Flags & (uint) KeyboardInputFlag.KeyUp) == 0;

            var scanCode = input.Data.Keyboard.Scan;

            // Scan code 10 is sent as 13. Every other code is passed through unchanged.
            if (scanCode == 10)
            {
                scanCode = 13;
            }

            session.SendKeyboardInput(scanCode, keyDown);
        }
    }

    public Gdk.Pixbuf GetThumbnail(int width, int height)
    {
        return SessionView.Renderer.GetThumbnail(width, height);
    }

    /// <summary>
    /// The view is sized to the remote desktop first, and the renderer then draws from the
    /// session's memory buffer. Updates start only after that. Clipboard syncing begins last, once
    /// the session is live.
    /// </summary>
    public void PerformAfterConnect()
    {
        SessionView.SetSize(session.Width, session.Height);

        SessionView.Renderer.Initialize(session.MemoryBuffer, session.Width, session.Height);
        session.StartUpdateProcess();
        
        ClipboardManager.Listeners += ClipboardUpdated;
    }

    public void ResetSessionViewSize()
    {
        SessionView.SetSize(session.Width, session.Height);
    }

    public bool Setup(Connection connection)
    {
        // Scaled connections use Fit style and all others use Scrollbar. The view and the session
        // are created before any prompt, so when Setup returns false the session exists but has no
        // Configuration.
        DisplayStyle = connection.VNC.Scaled ? DisplayStyle.Fit : DisplayStyle.Scrollbar;
        SessionView = new SessionView(Client.Enums.RendererType.Cairo, DisplayStyle);
        session = new VNCSession
        {
            DesktopSizeChanged = DesktopSizeChanged,
            RegionUpdated = RegionUpdated,
            SelectDisplay = SelectDisplay,
            ServerClipboardChanged = ServerClipboardChanged,
            VerifyCertificate = VerifyCertificate,
        };

        var configuration = new VNCConfiguration
        {
            Host = connection.Host,
            Port = connection.HostPort <= 0 ? DEFAULT_PORT : connection.HostPort,
            Username = DomainManager.GetUserFullName(connection.VNC.MsDomain, connection.VNC.MsUser),
            // The ARD page keeps its one password in MsPassword, with or without a user name; the
            // VNC password is the fallback, as the ARD descriptor reads it.
            Password = (String.IsNullOrEmpty(connection.VNC.MsPassword) ? connection.VNC.Password : connection.VNC.MsPassword).ToSecureString(),
            IsAppleRemoteDesktop = connection.ConnectionType == ConnectionType.ARD,
            Encoding = GetEncoding(connection.VNC.PreferredEncoding),
            Quality = GetQuality(connection.VNC.PreferredEncoding),
            SessionSelectRequestType = GetSessionSelectRequestType(connection.VNC.ARDSessionSelectRequestType),
            AuthenticationType = GetAuthenticationType(connection.VNC.AuthentificationType),
            DisableClipboard = connection.VNC.DisableClipboard,
            DisplayMode = connection.VNC.SelectDisplayMode,
            SelectDisplayIndex = connection.VNC.SelectDisplayIndex,
        };

        // Only an empty password leads to the prompt. Cancelling it makes Setup return false.
        // Otherwise the prompted domain, user and password replace the stored ones.
        if (configuration.Password.IsNullOrEmpty())
        {
            var promptWindow = new VNCCredentialsPromptWindow(connection);

            if (promptWindow.Run() == (int)ResponseType.Cancel)
            {
                return false;
            }

            configuration.Username = DomainManager.GetUserFullName(promptWindow.Domain, promptWindow.Username);
            configuration.Password = promptWindow.Password.ToSecureString();
        }

        session.Configuration = configuration;

        return true;
    }

    #endregion Public methods

    #region Event handlers

    protected override bool OnButtonPressEvent(EventButton evnt)
    {
        if (!HasFocus)
        {
            GrabFocus();
            HasFocus = true;
        }

        int mask = GetMouseButtonMask(evnt.Button);

        // Buttons add up in the mask. Pressing Left and then Right gives 1|4 = 5.
        mouseMask |= mask;

        SendMouseInput(mouseMask, evnt.X, evnt.Y);

        return true;
    }

    protected override bool OnScrollEvent(EventScroll evnt)
    {
        int mask = 0;

        if (evnt.Direction == ScrollDirection.Down)
        {
            mask = GetMouseButtonMask((uint) MouseButton.WheelDown);
        }
        else if (evnt.Direction == ScrollDirection.Up)
        {
            mask = GetMouseButtonMask((uint) MouseButton.WheelUp);
        }

        // A wheel step is sent as a press and then a release of the wheel bit, with held buttons
        // kept in both. With Left held and the wheel moving down, 17 is sent and then 1.
        // Directions other than Up or Down send the mask unchanged twice.
        SendMouseInput(mouseMask | mask, evnt.X, evnt.Y);
        SendMouseInput(mouseMask, evnt.X, evnt.Y);

        return true;
    }

    protected override bool OnButtonReleaseEvent(EventButton evnt)
    {
        int mask = GetMouseButtonMask(evnt.Button);

        // Clears just this button's bit. With a mask of 5, releasing Left leaves 4.
        mouseMask &= ~mask;

        SendMouseInput(mouseMask, evnt.X, evnt.Y);

        return true;
    }

    protected override void OnDestroyed()
    {
        Disconnect();
        
        base.OnDestroyed();
    }

    protected override bool OnFocusOutEvent(EventFocus evnt)
    {
        // Every key still recorded as pressed is released on the remote side, then the list is
        // emptied. Returning false lets GTK finish its own focus handling.
        foreach (var key in keysPressed)
        {
            session.SendKeyboardInput(key, false);
        }

        keysPressed.Clear();

        return false;
    }

    protected override bool OnKeyPressEvent(EventKey evnt)
    {
        // With no running session the event is not handled, so GTK passes it on.
        if (session is null || !session.IsRunning)
        {
            return false;
        }

        session.SendKeyboardInput(evnt.KeyValue, true);

        keysPressed.Add(evnt.KeyValue);

        return true;
    }

    protected override bool OnKeyReleaseEvent(EventKey evnt)
    {
        if (session is null || !session.IsRunning)
        {
            return false;
        }

        session.SendKeyboardInput(evnt.KeyValue, false);

        // Remove takes out one matching entry.
        if (keysPressed.Contains(evnt.KeyValue))
        {
            keysPressed.Remove(evnt.KeyValue);
        }

        return true;
    }

    protected override bool OnMotionNotifyEvent(EventMotion evnt)
    {
        if (!IsFocus)
        {
            GrabFocus();
        }

        SendMouseInput(mouseMask, evnt.X, evnt.Y);

        return true;
    }

    protected override void OnShown()
    {
        base.OnShown();

        Add(SessionView);
        ShowAll();
    }

    #endregion

    #region Private methods

    static SessionSelectRequestType GetSessionSelectRequestType(ARDSessionSelectRequestType sessionSelectType)
    {
        return sessionSelectType switch
        {
            ARDSessionSelectRequestType.AskOtherPersonLogin => SessionSelectRequestType.AskToShare,
            ARDSessionSelectRequestType.NewVirtualSession => SessionSelectRequestType.Virtual,
            _ => SessionSelectRequestType.Share
        };
    }

    void ClipboardUpdated(Object sender, String text)
    {
        if (session is null || !session.IsRunning)
        {
            return;
        }

        if (ignoreClipboardUpate)
        {
            ignoreClipboardUpate = false;
        }
        else
        {
            session.SendClipboard(text);
        }
    }

    void DesktopSizeChanged(int newWidth, int newHeight)
    {
        // Runs on the UI thread and re-initializes the renderer with the session's buffer at the
        // new size.
        ThreadManager.Invoke(() =>
        {
            SessionView.Renderer?.Initialize(session.MemoryBuffer, newWidth, newHeight);
        });
    }

    uint GetAuthenticationType(VNCAuthentificationType type)
    {
        return type switch
        {
            VNCAuthentificationType.ARDAuthentification => AUTHENTIFICATION_ARD,
            VNCAuthentificationType.ARDAsk => AUTHENTIFICATION_ARD_ASK,
            VNCAuthentificationType.ARDObserve => AUTHENTIFICATION_ARD_OBSERVE,
            VNCAuthentificationType.MSLogon => AUTHENTIFICATION_MSLOGON,
            VNCAuthentificationType.UltraVNC => AUTHENTIFICATION_ULTRA,
            _ => AUTHENTIFICATION_VNC,
        };
    }

    /// <summary>
    /// Builds one row per display, numbered from 1, with columns in the order DisplayNo, IsPrimary,
    /// Height, Width and every value stored as a string. displayInfos must hold at least
    /// numOfDisplays entries.
    /// </summary>
    static DataTable GetDataTableDisplayInfos(ushort numOfDisplays, Display2[] displayInfos)
    {
        DataTable result = new DataTable();
        result.Columns.Add("DisplayNo");
        result.Columns.Add("IsPrimary");
        result.Columns.Add("Height");
        result.Columns.Add("Width");

        for (var i = 0; i < numOfDisplays; i++)
        {
            var displayIndex = i + 1;

            var isPrimary = displayInfos[i].IsPrimary;
            var width = displayInfos[i].Width;
            var height = displayInfos[i].Height;
            result.Rows.Add(new object[]
            {
                displayIndex.ToString(),
                isPrimary.ToString(),
                height.ToString(),
                width.ToString()
            });
        }

        return result;
    }

    Encoding GetEncoding(VNCEncoding encoding)
    {
        return encoding switch
        {
            VNCEncoding.Hextile => Encoding.Hextile,
            VNCEncoding.Raw => Encoding.Raw,
            VNCEncoding.TRLE => Encoding.Trle,
            VNCEncoding.Tight => Encoding.Tight,
            _ => Encoding.Zrle
        };
    }

    /// <summary>
    /// Left, Middle, Right, WheelUp and WheelDown map to the single bits 1, 2, 4, 8 and 16. Any
    /// other button gives 0 and leaves the mask unchanged.
    /// </summary>
    byte GetMouseButtonMask(uint button)
    {
        int result = 0;

        switch ((MouseButton) button)
        {
            case MouseButton.Left:
                result = 1;
                break;

            case MouseButton.Middle:
                result = 2;
                break;

            case MouseButton.Right:
                result = 4;
                break;

            case MouseButton.WheelUp:
                result = 8;
                break;

            case MouseButton.WheelDown:
                result = 16;
                break;
        }

        return (byte) result;
    }

    /// <summary>
    /// Quality comes from the same PreferredEncoding value as the encoding. Values with no quality
    /// level of their own give high quality.
    /// </summary>
    uint GetQuality(VNCEncoding encoding)
    {
        return encoding switch
        {
            VNCEncoding.Low => QUALITY_LOW,
            VNCEncoding.Medium => QUALITY_MEDIUM,
            VNCEncoding.Lossless => QUALITY_FULL,
            _ => QUALITY_HIGH,
        };
    }

    void RegionUpdated(int x, int y, int width, int height)
    {
        SessionView.Renderer.RegionUpdated(new Rectangle(x, y, width, height));
    }

    /// <summary>
    /// Input is ignored unless the session is running. GTK's double coordinates are truncated to
    /// int and then mapped through the SessionView to session coordinates.
    /// </summary>
    void SendMouseInput(int mask, double x, double y)
    {
        if (session is null || !session.IsRunning)
        {
            return;
        }

        (var mouseX, var mouseY) = SessionView.ScaleInput((int) x, (int) y);

        session.SendMouseInput(mask, mouseX, mouseY);
    }

    /// <summary>
    /// Returns 0 when the server reports no displays. UseDefault is replaced by the option default.
    /// UseIndex accepts the configured index only while it is below the display count. Prompt keeps
    /// a valid current index, picks 0 for a single display, or else asks the user on the UI thread.
    /// When no index has been chosen, the first primary display is used. For example, with three
    /// displays, index 5 and display 1 primary, the result is 1. With no primary display it is -1.
    /// </summary>
    int SelectDisplay(DisplayInfo2 displays, int currentDisplayIndex)
    {
        int displayIndex = -1;

        ushort numOfDisplays = displays.numberOfDisplays;

        if (numOfDisplays == 0)
        {
            return 0;
        }

        var mode = session.Configuration.DisplayMode;

        if (mode == VNCSelectDisplayMode.UseDefault)
        {
            mode = OptionService.DefaultVNCSelectDisplayMode;
        }

        switch (mode)
        {
            case VNCSelectDisplayMode.UseIndex:
            {
                if (session.Configuration.SelectDisplayIndex < numOfDisplays)
                {
                    displayIndex = session.Configuration.SelectDisplayIndex;
                }

                break;
            }
            case VNCSelectDisplayMode.Prompt:
            {
                if (currentDisplayIndex != -1 && currentDisplayIndex < numOfDisplays)
                {
                    displayIndex = currentDisplayIndex;
                }
                else if (numOfDisplays == 1)
                {
                    displayIndex = 0;
                }
                else
                {
                    DataTable displayInfos = GetDataTableDisplayInfos(numOfDisplays, displays.displays);
                    
                    ThreadManager.Invoke(() =>
                    {
                        displayIndex = UIService.ShowSelectScreenDisplay(displayInfos);
                    });
                }
                break;
            }
        }

        if (displayIndex == -1)
        {
            for (int i = 0; i < numOfDisplays; ++i)
            {
                if (displays.displays[i].IsPrimary)
                {
                    displayIndex = i;
                    break;
                }
            }
        }

        return displayIndex;
    }

    void ServerClipboardChanged(string text)
    {
        // The flag is raised before SetText, so the local notification for this text is not sent
        // back.
        ignoreClipboardUpate = true;

        ClipboardManager.SetText(text);
    }

    int VerifyCertificate(IntPtr data, int size)
    {
        return 0;
    }

	#endregion Private methods
}
