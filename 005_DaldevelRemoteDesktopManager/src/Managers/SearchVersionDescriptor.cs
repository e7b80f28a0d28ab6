/*
 * A text search descriptor tagged with the Version item type, whose searched text is each
 * connection's version string from its meta information.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchVersionDescriptor : SearchTextDescriptor
    {
        public SearchVersionDescriptor()
        {
            this.SearchItemType = SearchItemType.Version;
        }

        protected override String GetText(Connection connection)
        {
            return connection.MetaInformation.Version;
        }
    }
}
