/*
 * Extension methods that convert this application's values into the portable data, graphics,
 * protocol and secret-string types of its libraries. Each method is a standalone static call with
 * no shared state. The data table and image converters return null when given null or an
 * unsupported input.
 */
using Core.Graphics;
using Daldevel.Graphics;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using Gdk;
using System;
using System.Data;
using System.Security;
using Core;
using Daldevel.RemoteDesktopManager.Properties;
using DataRow = Core.DataRow;
using DataTable = Core.DataTable;

namespace Daldevel.RemoteDesktopManager.Services
{
    public static class Extensions
    {
        private static DateTime reference = new DateTime(2001, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

        #region System.Data

        /// <summary>
        /// Shortcut for the two-argument overload that keeps no link to the source table.
        /// </summary>
        public static DataTable ToPortableDataTable(this System.Data.DataTable dataTable)
        {
            if (dataTable == null)
            {
                return null;
            }
            return dataTable.ToPortableDataTable(false);
        }

        public static DataTable ToPortableDataTable(this System.Data.DataTable dataTable, bool keepSource)
        {
            if (dataTable == null)
            {
                return null;
            }

            // Builds the copy column by column, keeping each column's name and type, then adds
            // each row's values in column order through ItemArray; constraints, keys and row
            // states are not copied here.
            DataTable newDataTable = new DataTable();
            foreach (System.Data.DataColumn column in dataTable.Columns)
            {
                newDataTable.Columns.Add(column.ColumnName, column.DataType);
            }

            foreach (System.Data.DataRow row in dataTable.Rows)
            {
                newDataTable.Rows.Add(row.ItemArray);
            }

            // With keepSource the portable table also holds the System.Data source, so later code
            // can reach the original.
            if (keepSource)
            {
                newDataTable.OriginalDataTable = dataTable;
            }

            return newDataTable;
        }

        #endregion

        #region Core

        public static Gdk.Pixbuf ToPixbuf(this IImage image)
        {
            // Only images that wrap a native GDK pixbuf convert; any other IImage, or null, yields
            // null.
            INativeImage nativeImage = image as INativeImage;
            if (nativeImage != null)
            {
                return nativeImage.NativeImage;
            }

            return null;
        }

        #endregion

        #region String

        public static string Escape(this string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added in
                // front of a quote is not doubled again: a"b\ becomes a\"b\\. Null and empty input
                // both give an empty string.
                return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
            }
            return string.Empty;
        }

        #endregion

        #region Protocol

        public static NetworkFamilyHint ToNetworkFamilyHint(this InternetProtocol protocol)
        {
            switch (protocol) {
                case InternetProtocol.IPv4:
                    return NetworkFamilyHint.Ipv4Only;
                case InternetProtocol.IPv6:
                    return NetworkFamilyHint.Ipv6Only;
                // Disabled and any unlisted value fall back to NoPreference, which leaves the
                // address family open.
                case InternetProtocol.Disabled:
                default:
                    return NetworkFamilyHint.NoPreference;
            }
        }

        public static ProxyType ToProtocolsProxyType(this ProxyTunnelType proxyType)
        {
            switch (proxyType)
            {
                case ProxyTunnelType.HTTP:
                    return ProxyType.Http;
                case ProxyTunnelType.Socks4:
                    return ProxyType.Socks4;
                case ProxyTunnelType.Socks5:
                    return ProxyType.Socks5;
                // Any tunnel type other than HTTP, SOCKS4 or SOCKS5 maps to no proxy.
                default:
                    return ProxyType.None;
            }
        }

        #endregion

        #region Security

        public static SecretString ToSecretString(this SecureString secureString)
        {
            // Goes through a plain managed string first, then reuses the string overload below.
            return Daldevel.Utils.StringUtils.FromSecureString(secureString).ToSecretString();
        }

        public static SecretString ToSecretString(this string plainString)
        {
            return SecretStringUtils.FromString(plainString);
        }

        #endregion
    }
}
