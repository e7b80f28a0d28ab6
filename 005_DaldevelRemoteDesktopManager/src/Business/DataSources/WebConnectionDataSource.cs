using Core.Graphics;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    [Serializable]
    public class WebConnectionDataSource : BaseConnectionDataSource
    {
        public string FileName { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        [XmlIgnore]
        public string Password
        {
            get
            {
                if (string.IsNullOrEmpty(SafePassword))
                {
                    return string.Empty;
                }

                return UnsafeEncryptionManager.Deobfuscate(SafePassword, Key());
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    SafePassword = string.Empty;
                }
                else
                {
                    SafePassword = UnsafeEncryptionManager.Obfuscate(value, Key());
                }
            }
        }

        public override IImage ImageLarge => ImageResources.DataSourceWebLarge;

        public override IImage ImageSmall => ImageResources.DataSourceWebSmall;

        public string SafePassword { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Access;

        public override DataSourceType DataSourceType => DataSourceType.Wdm;
        public override DataSourceUsage DataSourceUsage => DataSourceUsage.OnlyFavorites;

        public override IImage DashboardImageLarge => ImageResources.DashboardWebLarge;

        public override bool IsDeprecated => true;

        public override bool IsReadOnly => true;

        public override string SvgName => SvgNames.Web;

        public override string TypeName => BusinessResources.DataSourceType_Web;

        /// <summary>
        /// Copies this instance's URL, credentials and domain onto the data source passed in.
        /// Arguments of any other type receive only the base settings.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            WebConnectionDataSource source = dataSource as WebConnectionDataSource;

            if (source == null)
            {
                return;
            }

            source.FileName = FileName;
            source.UserName = UserName;
            source.Password = Password;
            source.Domain = Domain;
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            Password = string.Empty;
            UserName = string.Empty;
        }

        public override bool DeleteConnection(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// A null result leaves IsReady unchanged and returns null. A successful read sets IsReady
        /// even when the body is empty. Both the null and the empty case return null instead of an
        /// empty array.
        /// </summary>
        public override Connection[] GetConnections()
        {
            string content = ReadXmlFileFromWeb(FileName, UserName, Password, Domain);
            if (content == null)
            {
                return null;
            }

            IsReady = true;

            if (string.IsNullOrEmpty(content))
            {
                return null;
            }

            return (Connection[])SerializationManager.LoadObjectFromString(content, typeof(Connection[]), false);
        }

        public override string GetDataSourceFileName()
        {
            return FileName;
        }

        public override bool? SaveConnection(Connection connection)
        {
            return false;
        }

        private static string Key()
        {
            return "OBFUSCATION_KEY_PLACEHOLDER";
        }

        /// <summary>
        /// Credentials are attached only when both user name and password are non-empty. A
        /// domain-qualified NetworkCredential is used when a domain is given. KeepAlive is off, so
        /// each read uses a fresh connection. Null is returned only when the response has no
        /// stream.
        /// </summary>
        private static string ReadXmlFileFromWeb(string url, string userName, string password, string domain)
        {
            try
            {
                HttpWebRequest myReq = (HttpWebRequest)WebRequest.Create(new Uri(url));

                if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                {
                    if (string.IsNullOrEmpty(domain))
                    {
                        myReq.Credentials = new NetworkCredential(userName, password);
                    }
                    else
                    {
                        myReq.Credentials = new NetworkCredential(userName, password, domain);
                    }
                }

                myReq.KeepAlive = false;

                using (HttpWebResponse response = (HttpWebResponse)myReq.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                UIManager.ShowErrorMessage(MsgResources.UnableToConnectToTheDatabaseCrLfCrLf + ex.Message);
                
                throw new UserCancelConnectionException(ex.Message);
            }
        }
    }
}
