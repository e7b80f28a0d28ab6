/*
 * MariaDB variant of the MySQL connection data source. It keeps the MySQL behavior it inherits and
 * overrides only its type, images, SVG name and display name, plus the security sub data source it
 * creates.
 */
using System;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;


namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class MariaDBConnectionDataSource : MySQLConnectionDataSource
    {
        #region Properties

        /// <summary>
        /// Reports MariaDB, so code that switches on DataSourceType can tell it apart from MySQL.
        /// </summary>
        public override Daldevel.RemoteDesktopManager.DataSourceType DataSourceType
        {
            get { return Daldevel.RemoteDesktopManager.DataSourceType.MariaDB; }
        }

        public override Core.Graphics.IImage DashboardImageLarge
        {
            get { return Daldevel.RemoteDesktopManager.Managers.ImageResources.DashboardMariaDBLarge; }
        }

        public override Core.Graphics.IImage ImageLarge
        {
            get { return Daldevel.RemoteDesktopManager.Managers.ImageResources.DataSourceMariaDBLarge; }
        }

        public override Core.Graphics.IImage ImageSmall
        {
            get { return Daldevel.RemoteDesktopManager.Managers.ImageResources.DataSourceMariaDBSmall; }
        }

        public override string SvgName
        {
            get { return Managers.SvgNames.MariaDB; }
        }

        public override string TypeName
        {
            get { return BusinessResources.DataSourceType_MariaDB; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Supplies the MariaDB security sub data source, whose offline password validation warning
        /// is an empty string.
        /// </summary>
        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new MariaDBSecuritySubDataSource();
        }
        #endregion
    }
}
