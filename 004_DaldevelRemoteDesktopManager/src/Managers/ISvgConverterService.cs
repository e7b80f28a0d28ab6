namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Renders SVG text to an image of the given size (set on ImageResources by the client).
    /// </summary>
    public interface ISvgConverterService
    {
        Daldevel.Drawing.Image Convert(string svgText, string name, int size);
    }
}
