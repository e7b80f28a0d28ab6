/*
 * A frame that hosts a Cairo or OpenGL renderer widget. In Scrollbar style the renderer sits
 * inside an expanding ScrolledWindow with overlay scrollbars; in any other style it sits directly
 * in the frame. The scrolled window exists only in Scrollbar style, and SetSize, ScaleInput and
 * SwitchDisplayStyle all depend on that rule.
 */
namespace Client.Views.Controls;

using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager.Renderers;
using Gdk;
using Gtk;

public class SessionView : Frame
{
    ScrolledWindow scrolledView;
    Client.Enums.DisplayStyle displayStyle;

    #region Constructor

    public SessionView(Client.Enums.RendererType type, Client.Enums.DisplayStyle style)
    {
        displayStyle = style;
        Renderer = CreateRenderer(type);

        if (style == Client.Enums.DisplayStyle.Scrollbar)
        {
            scrolledView = new ScrolledWindow { Renderer as Widget };
            scrolledView.OverlayScrolling = true;
            scrolledView.Hexpand = true;
            scrolledView.Vexpand = true;

            Add(scrolledView);
        }
        else
        {
            Add(Renderer as Widget);
        }

        ShowAll();
    }

    #endregion Contructor

    #region Properties

    public Daldevel.RemoteDesktopManager.Renderers.IRenderer Renderer { get; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// In Scrollbar style the point is first translated from scrolled-window coordinates into
    /// renderer-widget coordinates, so the scroll offset is taken into account. The renderer then
    /// maps the result to its own input scale.
    /// </summary>
    public (int x, int y) ScaleInput(int x, int y)
    {
        var finalX = x;
        var finalY = y;

        if (displayStyle == Client.Enums.DisplayStyle.Scrollbar)
        {
            var widget = Renderer as Widget;
            scrolledView.TranslateCoordinates(widget, x, y, out finalX, out finalY);
        }

        return Renderer.ScaleInput(finalX, finalY);
    }

    /// <summary>
    /// Only Scrollbar style gets an explicit size request. In other styles scrolledView is null,
    /// the call returns early, and the renderer takes whatever size the frame gives it.
    /// </summary>
    public void SetSize(int width, int height)
    {
        if (scrolledView is null)
        {
            return;
        }

        (Renderer as Widget)?.SetSizeRequest(width, height);
    }

    /// <summary>
    /// Moves the same renderer widget between the frame and a new scrolled window without
    /// recreating it. Asking for the current style changes nothing, but ShowAll runs either way.
    /// </summary>
    public void SwitchDisplayStyle(Client.Enums.DisplayStyle style)
    {
        if (style != displayStyle)
        {
            if (style == Client.Enums.DisplayStyle.Scrollbar)
            {
                Remove(Renderer as Widget);

                scrolledView = new ScrolledWindow { Renderer as Widget };
                scrolledView.OverlayScrolling = true;
                scrolledView.Hexpand = true;
                scrolledView.Vexpand = true;

                Add(scrolledView);
            }
            else
            {
                scrolledView.Remove(Renderer as Widget);
                Remove(scrolledView);
                scrolledView = null;

                Add(Renderer as Widget);
            }

            displayStyle = style;
        }

        ShowAll();
    }

    /// <summary>
    /// Any type other than Cairo or OpenGL gives a null renderer.
    /// </summary>
    IRenderer CreateRenderer(Client.Enums.RendererType type)
    {
        return type switch
        {
            Client.Enums.RendererType.Cairo => new CairoRenderer(),
            Client.Enums.RendererType.OpenGL => new OpenGLRenderer(),
            _ => null,
        };
    }

    #endregion Methods
}
