/*
 * Supplies UI colors: a fixed info color and a text color that follows the theme, which is read
 * again from the kernel UI service on every access.
 */
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class ThemeManager
    {
		public static Color InfoForeColor
		{
			get
			{
				return Color.FromArgb(56, 126, 196);
			}
		}

		public static Color TextForeColor
		{
			get
			{
				if (Theme == WindowsUITheme.Dark)
				{
					return Color.WhiteSmoke;
				}
				else
				{
					return Color.Black;
				}
			}
		}

		public static WindowsUITheme Theme
		{
			get
			{
				if (Kernel.UIService.Theme == Daldevel.RemoteDesktopManager.Theme.Dark)
				{
					return WindowsUITheme.Dark;
				}
				else
				{
					// Any UI service theme other than Dark falls back to Professional.
					return WindowsUITheme.Professional;
				}
			}
		} 
	}
}
