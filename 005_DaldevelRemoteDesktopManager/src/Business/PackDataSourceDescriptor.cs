/*
 * Base description of a pack data source, made of a name, description, large and small images and
 * overridable capability flags. The images default to the ribbon report icons, and subclasses set
 * the protected values.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Kernel;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class PackDataSourceDescriptor
	{
		private string title;

		public PackDataSourceDescriptor()
		{
			ImageLarge = ImageResources.RibbonReportLarge;
			ImageSmall = ImageResources.RibbonReportSmall;
		}

		public string Description { get; protected set; }

		public IImage ImageLarge { get; protected set; }

		public IImage ImageSmall { get; protected set; }

		public virtual bool IsCustomizable
		{
			get
			{
				return true;
			}
		}

		public virtual bool IsEnabled
		{
			get
			{
				return true;
			}
		}

		public virtual bool IsSecuritySupported
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsVaultSupported
		{
			get
			{
				return false;
			}
		}

		public virtual bool IsVisible
		{
			get
			{
				return true;
			}
		}

		public string Name { get; protected set; }

		/// <summary>
		/// Falls back to Name while no title is set or the title is empty. A subclass that sets
		/// only Name therefore still shows a title.
		/// </summary>
		public virtual string Title
		{
			get
			{
				if (string.IsNullOrEmpty(title))
				{
					return Name;
				}
				return title;
			}
			protected set
			{
				title = value;
			}
		}
	}
}
