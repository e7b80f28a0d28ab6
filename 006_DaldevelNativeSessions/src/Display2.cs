/*
 * Mirrors a native display record field for field with Pack = 1, so there is no padding. The
 * computed members read only the backing rectangle and the lowest flag bit.
 */
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Display2
	{
		public double backingScaleFactor;
		public double displayScaleFactor;

		public uint displayId;
		public short displayTop;
		public short displayLeft;
		public short displayBottom;
		public short displayRight;

		public short backingTop;
		public short backingLeft;
		public short backingBottom;
		public short backingRight;

		public uint displayFlags;
		public PixelFormat pixelFormat;

		/// <summary>
		/// Uses the backing rectangle, not the display one; for example, left 0 and right 2560
		/// gives 2560.
		/// </summary>
		public int Width => backingRight - backingLeft;
		public int Height => backingBottom - backingTop;
		public bool IsPrimary => (displayFlags & 1u) != 0;
	}
}
