/*
 * Describes a saved workspace: its name, description, launch-location choice and an optional
 * image, plus a tree of split and tab items under Root. The ShouldSerialize methods and
 * DefaultValue attributes keep unset or redundant fields out of the serialized output.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
	[Serializable]
	public class Workspace
	{
		/// <summary>
		/// Cached hash of Image. The getter fills it on the first read when it is empty.
		/// </summary>
		private string imageMd5;

		public Workspace()
		{
			Name = string.Empty;
			Description = string.Empty;
			ImageName = string.Empty;
			ImageMD5 = string.Empty;
			LaunchLocation = WorkspaceLaunchLocation.Ask;
		}

		public Workspace(WorkspaceSplitItem root) : this()
		{
			Root = root;
		}

		public enum WorkspaceLaunchLocation
		{
			Ask,
			MainWindow,
			NewWindow
		}

		[DefaultValue("")] public string Description { get; set; }

		[XmlIgnore] public bool HasImage => Image != null && Image.Length != 0;

		public byte[] Image { get; set; }

		[DefaultValue("")]
		public string ImageMD5
		{
			get
			{
				// With no image bytes the hash is empty, whatever value was stored through the
				// setter.
				if (ArrayUtils.IsNullOrEmpty(Image))
					return string.Empty;

				if (string.IsNullOrEmpty(imageMd5))
				{
					imageMd5 = BusinessManager.EncryptionService.CalculateMD5(Image);
				}

				return imageMd5;
			}
			set
			{
				imageMd5 = value;
			}
		}

		[DefaultValue("")] public string ImageName { get; set; }
		[DefaultValue(WorkspaceLaunchLocation.Ask)] public WorkspaceLaunchLocation LaunchLocation { get; set; }
		[DefaultValue("")] public string Name { get; set; }
		public WorkspaceSplitItem Root { get; set; }

		/// <summary>
		/// Image bytes are written only when no ImageName is set and bytes exist, so a named image
		/// is stored by its name alone.
		/// </summary>
		public bool ShouldSerializeImage()
		{
			if (!string.IsNullOrEmpty(ImageName))
			{
				return false;
			}
			else
			{
				return !ArrayUtils.IsNullOrEmpty(Image);
			}
		}

		public bool ShouldSerializeImageMD5()
		{
			if (!string.IsNullOrEmpty(ImageName))
			{
				return false;
			}
			else
			{
				return !string.IsNullOrEmpty(ImageMD5);
			}
		}

	}
}
