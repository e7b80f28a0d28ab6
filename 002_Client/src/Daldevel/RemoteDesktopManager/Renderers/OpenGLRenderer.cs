namespace Daldevel.RemoteDesktopManager.Renderers
{
    /// <summary>
    /// Stands in for the OpenGL renderer (a GPU drawing path that is not here): it draws the
    /// session's frames through the Cairo renderer.
    /// </summary>
    public class OpenGLRenderer : CairoRenderer
    {
    }
}
