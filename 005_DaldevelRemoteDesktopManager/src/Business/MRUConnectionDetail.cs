/*
 * Wraps a recently used connection and its use date for display. It exposes names, group path,
 * time since use and images, all derived from the connection. The images are loaded on first read
 * and then cached in fields, so they are not reloaded if Connection is replaced later.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class MRUConnectionDetail
	{
		public Connection Connection { get; set; }
		public DateTime Date { get; set; }

		private Image image;
		private Image repositoryImage;

		public string DateSince => FormatManager.ToAgoString(Date);

        /// <summary>
        /// A child connection shows its main group path, a backslash, then the parent's formatted
        /// name, for example "Servers\Web".
        /// </summary>
        public string GroupName
		{
			get
			{
                if (Connection == null)
                {
                    return string.Empty;
                }

                if (Connection.IsChild)
                {
                    return Connection.GroupMainWithParent + @"\" + Connection.Parent.NameFormatted;
                }
				
                return Connection.GroupNameFormatted;
			}
		}

		public string Header => UIResources.butMRUConnections;

		/// <summary>
		/// The large image is looked up once and reused; a later change to Connection keeps the old
		/// image.
		/// </summary>
		public Image Image
		{
			get
			{
                if (image == null)
                {
                    image = BusinessManager.ImageService.GetLargeImage(Connection);
                }

				return image;
			}
		}

		public string Name
        {
            get
            {
                if (Connection == null)
                {
                    return string.Empty;
                }

                return Connection.NameExpanded;
            }
        }

		public Image RepositoryImage
		{
			get
			{
                // Returns the blank image for a missing connection or one not in an external
                // repository, and caches nothing in that case.
                if (Connection == null || !Connection.IsExternalRepository )
                {
                    return Resources.Blank;
                }

                if (repositoryImage == null)
                {
                    // The repository name is resolved from the connection's repository id, and its
                    // medium avatar is cached.
                    string repositoryName = RepositoryManager.GetRepositoryName(Connection.RepositoryID.ToGuidNullable());
                    repositoryImage = AvatarManager.GetRepositoryMediumImage(repositoryName);
                }

				return repositoryImage;
			}
		}

		public string RepositoryName
		{
			get
			{
                if (Connection == null)
                {
                    return string.Empty;
                }

                // Compares ids without regard to case; a connection in the current repository
                // shows no repository name.
                if (StringUtils.AreCaseInsensitiveEquals(Connection.RepositoryID, RepositoryManager.RepositoryID))
                {
                    return string.Empty;
                }

                return BusinessManager.RepositoryService.GetRepositoryName(Connection.RepositoryID);
			}
		}
	}
}
