using System;
using System.Xml.Serialization;
using Core.Graphics;

namespace Daldevel.RemoteDesktopManager.Business
{
	/// <summary>
	/// A password list as the Passwordstate server describes it, with its icon as base 64 image
	/// data.
	/// </summary>
	[Serializable]
	public class RDMPasswordList
	{
		public const string NAME_FORMAT = "{0} ({1})";

		public string CustomImage { get; set; }

		public string Description { get; set; }

		[XmlIgnore]
		public IImage Image => ConvertImage(CustomImage);

		/// <summary>
		/// The server sends the name as a PasswordList element.
		/// </summary>
		[XmlElement(ElementName = "PasswordList")]
		public string ListName { get; set; }

		[XmlIgnore]
		public string Name => ListName;

		public int PasswordListID { get; set; }

		/// <summary>
		/// Null for empty or unreadable data.
		/// </summary>
		public static IImage ConvertImage(string base64Image)
		{
			if (string.IsNullOrWhiteSpace(base64Image))
			{
				return null;
			}

			try
			{
				return ImageUtilsService.GetImageFromBytes(Convert.FromBase64String(base64Image));
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public override string ToString()
		{
			return string.Format(NAME_FORMAT, ListName, PasswordListID);
		}
	}
}
