/*
 * Keeps a whole list of connections as one serialized object in an S3 bucket, addressed by
 * BucketName and KeyName. Reads go from GetConnections to Load to GetService, which builds an S3
 * client and caches it in amazonS3Client. SaveConnection and DeleteConnection read the full list,
 * change it in memory and write it all back through Save. S3 errors pass through
 * ManageAmazonS3Exception, which maps known error codes to user messages and can create an empty
 * object when the key is missing.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    using AddOn.Controls;
    using Amazon;
    using Amazon.Runtime;
    using Amazon.S3;
    using Amazon.S3.Model;
    using Core.Graphics;
    using Daldevel.Utils;
    using Managers;
    using Properties;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;

    [System.Serializable]
    public class S3ConnectionDataSource : BaseConnectionDataSource
    {
        public string AccessKeyId { get; set; }

        /// <summary>
        /// DefaultValue is metadata for serializers and designers and does not assign the property.
        /// </summary>
        [DefaultValue(AmazonRegionEndpoint.USEast1)]
        public AmazonRegionEndpoint AmazonRegionEndpoint { get; set; }

        public string BucketName { get; set; }

        public override DataSourceCategory DataSourceCategory => DataSourceCategory.Document;

        public override DataSourceType DataSourceType => DataSourceType.S3;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Connections;

        public override bool IsDeprecated => true;

        [System.Xml.Serialization.XmlIgnore]
        public override bool IsLogged => true;

        public string KeyName { get; set; }

        [DefaultValue(S3ProviderType.Aws)]
        public S3ProviderType S3Provider { get; set; }

        /// <summary>
        /// Stored, encoded form of the secret key. SecretAccessKey is XmlIgnore, so this is the
        /// form that XML serialization writes.
        /// </summary>
        public string SafeSecretAccessKey { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string SecretAccessKey
        {
            // Decodes SafeSecretAccessKey with the string from Key(). An empty stored value gives
            // an empty string without decoding.
            get
            {
                if (string.IsNullOrEmpty(this.SafeSecretAccessKey))
                {
                    return string.Empty;
                }

                return UnsafeEncryptionManager.Deobfuscate(this.SafeSecretAccessKey, Key());
            }
            // Null or empty clears the stored value. Any other value is encoded with Key() before
            // it is stored, so no field keeps the plain text.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.SafeSecretAccessKey = string.Empty;
                    return;
                }

                this.SafeSecretAccessKey = UnsafeEncryptionManager.Obfuscate(value, Key());
            }
        }
        public string ServiceURL { get; set; }

        public override string SvgName => SvgNames.S3;

        public override string TypeName => BusinessResources.DataSourceType_S3;

        public static bool TrustAllCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Copies from this instance onto the argument, not the reverse. ServiceURL is copied only
        /// for the Custom provider, so other providers leave the target's URL unchanged. The secret
        /// goes through the property, so it is decoded here and encoded again on the target.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            if (!(dataSource is S3ConnectionDataSource s3DataSource))
            {
                return;
            }

            if (this.S3Provider == S3ProviderType.Custom)
            {
                s3DataSource.ServiceURL = this.ServiceURL;
            }

            s3DataSource.S3Provider = this.S3Provider;
            s3DataSource.AmazonRegionEndpoint = this.AmazonRegionEndpoint;
            s3DataSource.KeyName = this.KeyName;
            s3DataSource.BucketName = this.BucketName;
            s3DataSource.SecretAccessKey = this.SecretAccessKey;
            s3DataSource.AccessKeyId = this.AccessKeyId;
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            this.AccessKeyId = string.Empty;
            // Clearing through the property also empties SafeSecretAccessKey.
            this.SecretAccessKey = string.Empty;
        }

        /// <summary>
        /// Result is Save's outcome, or false when GetConnections gives null.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            var connections = new List<Connection>();
            var currentConnections = this.GetConnections();
            if (currentConnections == null)
            {
                return false;
            }

            if (!currentConnections.IsNullOrEmpty())
            {
                connections.AddRange(currentConnections);
            }

            // Removes any existing entry matching this connection before the whole list is written
            // back. If loading failed, nothing is written.
            DoRemove(connections, connection);

            return this.Save(SerializationManager.SaveObjectToString(connections.ToArray()));
        }

        public override Connection[] GetConnections()
        {
            var content = this.Load();
            if (content == null)
            {
                // A load error gives null, so that a save or delete does not write back a list
                // without the stored entries.
                return null;
            }

            if (string.IsNullOrEmpty(content))
            {
                // An empty or missing object is treated as having no entries.
                return new Connection[0];
            }

            return (Connection[])SerializationManager.LoadObjectFromString(content, typeof(Connection[]), false);
        }


        /// <summary>
        /// The reported file name is the S3 object key, not a local path.
        /// </summary>
        public override string GetDataSourceFileName()
        {
            return this.KeyName;
        }


        /// <summary>
        /// Replaces an entry by removing it and then appending it. With stored [A, B, C], saving an
        /// edited B writes [A, C, B], so the saved entry moves to the end. Only true or false are
        /// returned here, never null.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            var connections = new List<Connection>();
            var currentConnections = this.GetConnections();
            if (currentConnections == null)
            {
                return false;
            }

            if (!currentConnections.IsNullOrEmpty())
            {
                connections.AddRange(currentConnections);
            }

            DoRemove(connections, connection);
            connections.Add(connection);

            return this.Save(SerializationManager.SaveObjectToString(connections.ToArray()));
        }

        #region Settings
        /// <summary>
        /// Fills KeyName and Name only when they are blank or whitespace, so values the user
        /// entered are kept.
        /// </summary>
        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();
            if (string.IsNullOrWhiteSpace(this.KeyName))
                this.KeyName = "connections.xml";
            if (string.IsNullOrWhiteSpace(this.Name))
                this.Name = "Amazon S3";
        }
        #endregion

        /// <summary>
        /// The SecretAccessKey getter and setter both pass this fixed string, so encoding and
        /// decoding share it.
        /// </summary>
        private static string Key()
        {
            return "<OBFUSCATION_KEY_PLACEHOLDER>";
        }

        /// <summary>
        /// Cached client shared by Load and Save. Once it is set, GetService returns it as it is,
        /// so later changes to credentials, provider or region do not rebuild it while it stays
        /// non-null.
        /// </summary>
        private IAmazonS3 amazonS3Client;

        private IAmazonS3 GetService()
        {
            if (this.amazonS3Client != null)
            {
                return this.amazonS3Client;
            }
            using (new WaitCursor())
            {
                try
                {
                    AmazonS3Config config = new AmazonS3Config();
                    // Only the Aws provider uses the region endpoint. The other providers set a
                    // service URL, and Custom takes it from ServiceURL. Any other provider value
                    // leaves the config at its defaults.
                    switch (this.S3Provider)
                    {
                        case S3ProviderType.Aws:
                            config.RegionEndpoint = S3Manager.AmazonRegionEndpointToRegionEndpoint(this.AmazonRegionEndpoint);
                            break;
                        case S3ProviderType.Greenqloud:
                            config.ServiceURL = "https://s.greenqloud.com";
                            break;
                        case S3ProviderType.HostEurope:
                            config.ServiceURL = "https://cs.hosteurope.de";
                            break;
                        case S3ProviderType.Custom:
                            config.ServiceURL = this.ServiceURL;
                            break;
                    }

                    // The field is set before the bucket listing, so if the listing throws it
                    // still holds the client. Load and Save then write the returned null back to
                    // the field, so the next call builds a new client.
                    this.amazonS3Client = new AmazonS3Client(this.AccessKeyId, this.SecretAccessKey, config);

                    // Listing the buckets is used to check whether or not we are connected;
                    // it fails with an AmazonS3Exception if the credentials are wrong
                    // such as Unable to ListBuckets: System.Net.HttpWebRequest -> InvalidAccessKeyId
                    this.amazonS3Client.ListBucketsAsync().GetAwaiter().GetResult();
                    return this.amazonS3Client;
                }
                catch (AmazonS3Exception s3ex)
                {
                    // A known error code has already been shown to the user, so null is returned.
                    // Unknown codes are rethrown to the caller.
                    if (this.ManageAmazonS3Exception(s3ex, "getting S3 Connection and listing buckets"))
                    {
                        return null;
                    }

                    throw;
                }
                catch (System.Exception ex)
                {
                    // Any other failure is logged without a message box and yields null.
                    LogManager.LogSilentError(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null when there is no client, when the bucket or key is blank, or on a non-S3
        /// error. Returns string.Empty when ManageAmazonS3Exception handled an S3 error, and
        /// otherwise the object's text. GetConnections reads null as a failure and string.Empty as
        /// an empty list.
        /// </summary>
        private string Load()
        {
            this.amazonS3Client = this.GetService();
            if (this.amazonS3Client == null)
            {
                return null;
            }

            using (new WaitCursor())
            {
                try
                {
                    
                    if (string.IsNullOrWhiteSpace(this.BucketName) || string.IsNullOrWhiteSpace(this.KeyName))
                    {
                        return null;
                    }

                    GetObjectRequest request = new GetObjectRequest()
                    {
                        BucketName = this.BucketName,
                        Key = this.KeyName
                    };
                    if (OptionManager.Options.IsDebugLevel(DebugLevel.Full))
                    {
                        LogManager.LogDebug($"About to get '{this.KeyName}' from bucket '{this.BucketName}", DebugLevel.Full);
                    }

                    // GetResult throws an S3 error itself, not wrapped in an AggregateException,
                    // so it reaches its handler below.
                    using (GetObjectResponse response = this.amazonS3Client.GetObjectAsync(request).GetAwaiter().GetResult())
                    {
                        using (Stream responseStream = response.ResponseStream)
                        {
                            using (var ms = new MemoryStream())
                            {
                                StreamUtils.Copy(responseStream, ms);
                                // The copy leaves the position at the end of the stream. Without
                                // rewinding to 0, ReadToEnd would return an empty string.
                                ms.Position = 0;
                                using (StreamReader sr = new StreamReader(ms))
                                {
                                    return sr.ReadToEnd();
                                }
                            }
                        }
                    }
                }
                catch (AmazonS3Exception s3ex)
                {
                    if (this.ManageAmazonS3Exception(s3ex, "reading an object"))
                    {
                        return string.Empty;
                    }

                    throw;
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns true when the error was handled by a message or the create prompt, and false
        /// when it was not recognized. Load and GetService use this to choose between a fallback
        /// value and rethrowing.
        /// </summary>
        private bool ManageAmazonS3Exception(AmazonS3Exception amazonS3Exception, string action)
        {
            if (amazonS3Exception == null)
            {
                LogManager.LogError("amazonS3Exception is null");
                return false;
            }

            // Without an error code nothing can be matched, so the error counts as unhandled.
            if (string.IsNullOrEmpty(amazonS3Exception.ErrorCode))
            {
                return false;
            }

            if (amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") || amazonS3Exception.ErrorCode.Equals("InvalidSecurity") || amazonS3Exception.ErrorCode.Equals("SignatureDoesNotMatch"))
            {
                UIManager.ShowErrorMessage(MsgResources.PleaseCheckTheProvidedAWSCredentials);
                return true;
            }

            if (amazonS3Exception.ErrorCode.Equals("NoSuchBucket"))
            {
                UIManager.ShowErrorMessage(MsgResources.S3BucketNotFound);
                return true;
            }

            if (amazonS3Exception.ErrorCode.Equals("InvalidBucketName"))
            {
                UIManager.ShowErrorMessage(MsgResources.S3InvalidBucketName);
                return true;
            }

            // Example: KeyName names a missing object, so GetObject fails with NoSuchKey, and on
            // OK an empty object is written. Load then returns string.Empty, so GetConnections
            // gives an empty array. Cancel also returns true but leaves the object absent.
            if (amazonS3Exception.ErrorCode.Equals("NoSuchKey"))
            {
                if (UIManager.ShowOKCancelConfirmationMessage(MsgResources.S3FileNotFoundDoYouWantUsToCreateIt))
                {
                    this.Save(string.Empty);
                }
                
                return true;
            }

            // Unmatched codes are logged with the action text and the message, not shown to the
            // user.
            LogManager.LogSilentError($"An Error, code '{amazonS3Exception.ErrorCode}', occurred when performing '{action}' with the message '{amazonS3Exception.Message}'");
            return false;
        }

        /// <summary>
        /// Writes content as the whole object under KeyName, replacing what was there. An S3 error
        /// may show a message, but false is returned whether or not the error was recognized.
        /// </summary>
        private bool Save(string content)
        {
            // Save reuses the cached client and does not check for null here; a connection that
            // gave null ends in the general catch, is logged and returns false.
            this.amazonS3Client = this.GetService();
            using (new WaitCursor())
            {
                try
                {
                    PutObjectRequest request = new PutObjectRequest();
                    request.AutoCloseStream = true;
                    request.ContentBody = content;
                    request.BucketName = this.BucketName;
                    request.Key = this.KeyName;

                    this.amazonS3Client.PutObjectAsync(request).GetAwaiter().GetResult();
                    return true;
                }
                catch (AmazonS3Exception s3ex)
                {
                    this.ManageAmazonS3Exception(s3ex, "writing an object");
                    return false;
                }
                catch (System.Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    return false;
                }
            }
        }

        #region Images
        
        public override IImage DashboardImageLarge => ImageResources.RibbonS3Large;
        public override IImage ImageLarge => ImageResources.DataSourceS3Large;
        public override IImage ImageSmall => ImageResources.DataSourceS3Small;
        #endregion
    }
}
