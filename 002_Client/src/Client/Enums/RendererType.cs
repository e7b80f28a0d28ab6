/*
 * Names the two renderer backends, Cairo and OpenGL.
 */
namespace Client.Enums
{
    public enum RendererType
    {
        Cairo,
        OpenGL
    }
}
