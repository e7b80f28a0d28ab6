/*
 * Holds six flags that show or hide parts of the tab layout; every flag starts true, matching its
 * DefaultValue attribute.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class OptionUILayout
    {
        public OptionUILayout()
        {
            ShowTabOpenedConnections = true;
            ShowTabMRU = true;
            ShowTabFavorites = true;
            ShowTabPersonalConnections = true;
            ShowTabTools = true;
            ShowTabHeader = true;
        }

        [DefaultValue(true)]
        public bool ShowTabFavorites { get; set; }

        [DefaultValue(true)]
        public bool ShowTabHeader { get; set; }

        [DefaultValue(true)]
        public bool ShowTabMRU { get; set; }

        [DefaultValue(true)]
        public bool ShowTabOpenedConnections { get; set; }

        [DefaultValue(true)]
        public bool ShowTabPersonalConnections { get; set; }

        [DefaultValue(true)]
        public bool ShowTabTools { get; set; }

        /// <summary>
        /// Returns true only when all six flags are still true, the constructor state; hiding any
        /// one, such as setting ShowTabMRU to false, makes it return false.
        /// </summary>
        public bool IsDefault()
        {
            return ShowTabOpenedConnections && ShowTabMRU && ShowTabFavorites && ShowTabPersonalConnections && ShowTabTools && ShowTabHeader;
        }
    }
}
