using System;
using System.Linq;
using System.Security;
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Avatars drawn from a name: its initials on a disc whose colour comes from the name, so the
    /// same name always gets the same avatar. (Gravatar addresses are not looked up: the pictures
    /// are drawn locally, with no network access.)
    /// </summary>
    public static class AvatarManager
    {
        private static readonly string[] Colors = { "#1F85EB", "#E8542F", "#2FA84F", "#8E44AD", "#F39C12", "#16A085", "#C0392B", "#7F8C8D" };

        public static Image GetRepositoryMediumImage(string repositoryName)
        {
            return GetImage(repositoryName, ImageResources.MediumSize);
        }

        /// <summary>
        /// The initials of the name, or of the e-mail address when there is no name.
        /// </summary>
        public static Image GetUserSmallImage(string name, string email, string gravatarEmail)
        {
            return GetImage(string.IsNullOrWhiteSpace(name) ? email : name, ImageResources.SmallSize);
        }

        private static Image GetImage(string name, int size)
        {
            name = (name ?? string.Empty).Trim();
            var words = name.Split(new[] { ' ', '.', '_', '-', '@' }, StringSplitOptions.RemoveEmptyEntries);
            var initials = new string(words.Take(2).Select(w => char.ToUpperInvariant(w[0])).ToArray());

            var hash = 0;
            foreach (var c in name.ToUpperInvariant())
            {
                hash = unchecked(hash * 31 + c);
            }

            var color = Colors[(hash & int.MaxValue) % Colors.Length];
            var svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" viewBox=\"0 0 32 32\">" +
                      "<circle cx=\"16\" cy=\"16\" r=\"16\" fill=\"" + color + "\"/>" +
                      "<text x=\"16\" y=\"21\" font-family=\"sans-serif\" font-size=\"" + (initials.Length > 1 ? 13 : 16) + "\" font-weight=\"bold\" fill=\"#FFFFFF\" text-anchor=\"middle\">" +
                      SecurityElement.Escape(initials) + "</text></svg>";

            return ImageResources.SvgConverterService?.Convert(svg, "Avatar" + initials + color + size, size);
        }
    }
}
