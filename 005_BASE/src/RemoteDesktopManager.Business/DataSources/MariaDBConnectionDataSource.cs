/*
 * Defines the MariaDB data source as the MySQL data source with MariaDB images, type and display
 * name. Everything else, including connection handling, is inherited from
 * MySQLConnectionDataSource. The only behavioral override supplies a MariaDB-specific security
 * sub-source.
 */
using System;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
	/// Represents a Mariadb connection data source.
	/// </summary>
    [XmlSerializerAssembly("RemoteDesktopManager.Core.XmlSerializers")]
    [Serializable]
    public class MariaDBConnectionDataSource : MySQLConnectionDataSource
    {
        public override IImage DashboardImageLarge
        {
            get
            {
                return ImageResources.DashboardMariaDBLarge;
            }
        }

        public override IImage ImageLarge
        {
            get
            {
                return ImageResources.DataSourceMariaDBLarge;
            }
        }

        public override IImage ImageSmall
        {
            get
            {
                return ImageResources.DataSourceMariaDBSmall;
            }
        }
        
        /// <summary>
        /// Reports MariaDB rather than inheriting the MySQL value, so the type tells the two
        /// sources apart.
        /// </summary>
        public override DataSourceType DataSourceType
        {
            get
            {
                return DataSourceType.MariaDB;
            }
        }

        public override string TypeName
        {
            get
            {
                return BusinessResources.DataSourceType_MariaDB;
            }
        }

        #region Interface methods

        /// <summary>
        /// Returns the MariaDB security sub-source, which differs from the MySQL one only in its
        /// empty offline password warning.
        /// </summary>
        protected override SecuritySubDataSource CreateSecuritySubDataSource()
        {
            return new MariaDBSecuritySubDataSource();
        }

        #endregion
    }
}
