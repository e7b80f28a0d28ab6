/*
 * Registers the playlist connection type as a misc-category entry with connection overrides,
 * credentials and the credential repository all turned off. It adds search keywords with and
 * without the space. No accessors are overridden.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PlayListConnectionTypeDescriptor : ConnectionTypeDescriptor
    {

        #region Constructors

        public PlayListConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_PlayList, ConnectionType.PlayList, SvgNames.PlayList)
        {
            IsMisc = true;
            SupportConnectionOverrides = false;
            ConnectionCategory = ConnectionCategory.Misc;
            SupportConnectionOverrides = false;
            SupportCredentialRepository = false;
            SupportCredentials = false;
        }

        #endregion

        /// <summary>
        /// Both spellings are listed, so a search for "Playlist" or "Play List" finds this type.
        /// </summary>
        public override string[] Keywords => new[] { "Playlist", "Play List" };
    }
}
