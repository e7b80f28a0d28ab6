/*
 * An IImage that also reports height and width and must be disposed.
 */
using System;

namespace Core.Graphics
{
    public interface IBitmapWrapper : IImage, IDisposable
    {
        int Height { get; }
        int Width { get; }
    }
}
