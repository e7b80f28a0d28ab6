/*
 * Bridges connection settings to Amazon S3 client objects. It translates region values between the
 * app's AmazonRegionEndpoint and S3Region enums and the SDK's RegionEndpoint. It builds clients
 * for the default provider, two fixed-URL providers and custom URLs, and it creates buckets.
 * Region names shown in the UI are RegionEndpoint display names for the default provider and a
 * single fixed label for each fixed-URL provider. GetRegionArray and
 * GetDefaultEndpointNameForProvider share those labels, and ReplaceStringIfDefault compares
 * against them. S3 failures are never thrown to callers. They become a user message or a silent
 * log entry through ManageAmazonS3Exception, and client factories return null.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Daldevel.RemoteDesktopManager.AddOn.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class S3Manager
    {
        #region Methods

        /// <summary>
        /// Any value not listed here, including values added to AmazonRegionEndpoint later, falls
        /// back to USEast1 rather than failing.
        /// </summary>
        public static RegionEndpoint AmazonRegionEndpointToRegionEndpoint(AmazonRegionEndpoint amazonRegionEndpoint)
        {
            switch (amazonRegionEndpoint)
            {
                case AmazonRegionEndpoint.APNortheast1:
                    return RegionEndpoint.APNortheast1;
                case AmazonRegionEndpoint.APNortheast2:
                    return RegionEndpoint.APNortheast2;
                case AmazonRegionEndpoint.APNortheast3:
                    return RegionEndpoint.APNortheast3;
                case AmazonRegionEndpoint.APSouth1:
                    return RegionEndpoint.APSouth1;
                case AmazonRegionEndpoint.APSoutheast1:
                    return RegionEndpoint.APSoutheast1;
                case AmazonRegionEndpoint.APSoutheast2:
                    return RegionEndpoint.APSoutheast2;
                case AmazonRegionEndpoint.CACentral1:
                    return RegionEndpoint.CACentral1;
                case AmazonRegionEndpoint.CNNorth1:
                    return RegionEndpoint.CNNorth1;
                case AmazonRegionEndpoint.CNNorthWest1:
                    return RegionEndpoint.CNNorthWest1;
                case AmazonRegionEndpoint.EUCentral1:
                    return RegionEndpoint.EUCentral1;
                case AmazonRegionEndpoint.EUWest1:
                    return RegionEndpoint.EUWest1;
                case AmazonRegionEndpoint.EUWest2:
                    return RegionEndpoint.EUWest2;
                case AmazonRegionEndpoint.EUWest3:
                    return RegionEndpoint.EUWest3;
                case AmazonRegionEndpoint.EUNorth1:
                    return RegionEndpoint.EUNorth1;
                case AmazonRegionEndpoint.SAEast1:
                    return RegionEndpoint.SAEast1;
                case AmazonRegionEndpoint.USEast1:
                    return RegionEndpoint.USEast1;
                case AmazonRegionEndpoint.USEast2:
                    return RegionEndpoint.USEast2;
                case AmazonRegionEndpoint.USWest1:
                    return RegionEndpoint.USWest1;
                case AmazonRegionEndpoint.USWest2:
                    return RegionEndpoint.USWest2;
                case AmazonRegionEndpoint.USGovCloudWest1:
                    return RegionEndpoint.USGovCloudWest1;
                default:
                    return RegionEndpoint.USEast1;
            }
        }

        /// <summary>
        /// Blocks on the async PutBucket call until it completes. Errors are reported through
        /// ManageAmazonS3Exception or the silent log and are not returned, so the caller cannot
        /// tell from this method whether the bucket was created.
        /// </summary>
        public static void CreateBucket(S3Connection connection, IAmazonS3 client, string newBucketName, string regionEndpoint)
        {
            try
            {
                PutBucketRequest putBucketRequest = new PutBucketRequest
                {
                    BucketName = newBucketName
                };
                // Only the default provider gets a region. Other providers use their fixed or
                // custom service URL and ignore regionEndpoint.
                if (connection.S3Provider == S3ProviderType.Default)
                    putBucketRequest.BucketRegion = GetAwsRegionFromEndpoint(regionEndpoint);

                // Every bucket created here uses the Private canned ACL.
                putBucketRequest.CannedACL = S3CannedACL.Private;
                PutBucketResponse response = client.PutBucketAsync(putBucketRequest, new CancellationToken()).Result;
                // Logs the HTTP status code at info level, which is the only trace a successful
                // call leaves.
                LogManager.LogDebug(response.HttpStatusCode.ToString(), DebugLevel.Info);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                ManageAmazonS3Exception(amazonS3Exception, "creating a bucket");
                return;
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
                return;
            }
        }

        /// <summary>
        /// Looks up the region by its SDK display name and then maps that SDK region to S3Region.
        /// If no display name matches, or the matched region has no branch below, the loop
        /// finishes, an error is logged and USEast1 is returned. Example: a fixed provider label
        /// such as the one from GetDefaultEndpointNameForProvider matches no SDK region, so it
        /// resolves to USEast1 with a log entry.
        /// </summary>
        public static S3Region GetAwsRegionFromEndpoint(string regionEndpointName)
        {
            foreach (RegionEndpoint region in RegionEndpoint.EnumerableAllRegions)
            {
                if (region.DisplayName == regionEndpointName)
                {
                    if (region == RegionEndpoint.USEast1)
                        return S3Region.USEast1;
                    if (region == RegionEndpoint.USEast2)
                        return S3Region.USEast2;
                    if (region == RegionEndpoint.USWest1)
                        return S3Region.USWest1;
                    if (region == RegionEndpoint.USWest2)
                        return S3Region.USWest2;
                    if (region == RegionEndpoint.APNortheast1)
                        return S3Region.APNortheast1;
                    if (region == RegionEndpoint.APNortheast2)
                        return S3Region.APNortheast2;
                    if (region == RegionEndpoint.APNortheast3)
                        return S3Region.APNortheast3;
                    if (region == RegionEndpoint.APSoutheast1)
                        return S3Region.APSoutheast1;
                    if (region == RegionEndpoint.APSoutheast2)
                        return S3Region.APSoutheast2;
                    if (region == RegionEndpoint.APSouth1)
                        return S3Region.APSouth1;
                    if (region == RegionEndpoint.CACentral1)
                        return S3Region.CACentral1;
                    if (region == RegionEndpoint.CNNorth1)
                        return S3Region.CNNorth1;
                    if (region == RegionEndpoint.CNNorthWest1)
                        return S3Region.CNNorthWest1;
                    if (region == RegionEndpoint.EUCentral1)
                        return S3Region.EUCentral1;
                    if (region == RegionEndpoint.EUWest1)
                        return S3Region.EUWest1;
                    if (region == RegionEndpoint.EUWest2)
                        return S3Region.EUWest2;
                    if (region == RegionEndpoint.EUWest3)
                        return S3Region.EUWest3;
                    if (region == RegionEndpoint.EUNorth1)
                        return S3Region.EUNorth1;
                    if (region == RegionEndpoint.USGovCloudWest1)
                        return S3Region.USGovCloudWest1;
                    if (region == RegionEndpoint.SAEast1)
                        return S3Region.SAEast1;
                }
            }
            LogManager.LogSilentError("Returning default region in GetAwsRegionFromEndpoint, had received EndPointName : " + regionEndpointName);
            return S3Region.USEast1;
        }

        /// <summary>
        /// Gives the region label the UI preselects for each provider. Custom and any other value
        /// return an empty string, so they have no default label.
        /// </summary>
        public static string GetDefaultEndpointNameForProvider(S3ProviderType providerType)
        {
            switch (providerType)
            {
                case S3ProviderType.Default:
                    return RegionEndpoint.USEast1.DisplayName;
                case S3ProviderType.GreenQloud:
                    return "GreenQloud.ICELAND";
                case S3ProviderType.HostEurope:
                    return "HostEurope";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The default provider lists every SDK region by display name, and each fixed-URL provider
        /// lists its single label. Custom returns an empty array, since its endpoint comes from
        /// ServiceURL instead.
        /// </summary>
        public static string[] GetRegionArray(S3ProviderType provider)
        {
            List<string> regions = new List<string>();
            switch (provider)
            {
                case S3ProviderType.Default:
                    regions.AddRange(RegionEndpoint.EnumerableAllRegions.Select(enumerableAllRegion => enumerableAllRegion.DisplayName));
                    break;
                case S3ProviderType.GreenQloud:
                    regions.Add("GreenQloud.ICELAND");
                    break;
                case S3ProviderType.HostEurope:
                    regions.Add("HostEurope");
                    break;
            }
            return regions.ToArray();
        }

        /// <summary>
        /// Inverse of the mapping in GetAwsRegionFromEndpoint. Any S3Region without a branch
        /// resolves to USEast1.
        /// </summary>
        public static RegionEndpoint GetRegionEndpointFromS3Region(S3Region s3Region)
        {
            if (s3Region == S3Region.USEast1)
                return RegionEndpoint.USEast1;
            if (s3Region == S3Region.USEast2)
                return RegionEndpoint.USEast2;
            if (s3Region == S3Region.USWest1)
                return RegionEndpoint.USWest1;
            if (s3Region == S3Region.USWest2)
                return RegionEndpoint.USWest2;
            if (s3Region == S3Region.APNortheast1)
                return RegionEndpoint.APNortheast1;
            if (s3Region == S3Region.APNortheast2)
                return RegionEndpoint.APNortheast2;
            if (s3Region == S3Region.APNortheast3)
                return RegionEndpoint.APNortheast3;
            if (s3Region == S3Region.APSoutheast1)
                return RegionEndpoint.APSoutheast1;
            if (s3Region == S3Region.APSoutheast2)
                return RegionEndpoint.APSoutheast2;
            if (s3Region == S3Region.APSouth1)
                return RegionEndpoint.APSouth1;
            if (s3Region == S3Region.CACentral1)
                return RegionEndpoint.CACentral1;
            if (s3Region == S3Region.CNNorth1)
                return RegionEndpoint.CNNorth1;
            if (s3Region == S3Region.CNNorthWest1)
                return RegionEndpoint.CNNorthWest1;
            if (s3Region == S3Region.EUCentral1)
                return RegionEndpoint.EUCentral1;
            if (s3Region == S3Region.EUWest1)
                return RegionEndpoint.EUWest1;
            if (s3Region == S3Region.EUWest2)
                return RegionEndpoint.EUWest2;
            if (s3Region == S3Region.EUWest3)
                return RegionEndpoint.EUWest3;
            if (s3Region == S3Region.EUNorth1)
                return RegionEndpoint.EUNorth1;
            if (s3Region == S3Region.USGovCloudWest1)
                return RegionEndpoint.USGovCloudWest1;
            if (s3Region == S3Region.SAEast1)
                return RegionEndpoint.SAEast1;

            return RegionEndpoint.USEast1;
        }

        /// <summary>
        /// Shows a wait cursor while the client is built. Only the default provider sets
        /// RegionEndpoint; the others point the client at a service URL. A provider value outside
        /// the four cases leaves the config at its defaults. Returns null on any exception, so
        /// callers must check for null before use.
        /// </summary>
        public static IAmazonS3 GetS3Client(S3Connection connection)
        {
            using (new WaitCursor())
            {
                try
                {
                    AmazonS3Config s3Config = new AmazonS3Config();
                    switch (connection.S3Provider)
                    {
                        case S3ProviderType.Default:
                            s3Config.RegionEndpoint = AmazonRegionEndpointToRegionEndpoint(connection.AmazonRegionEndpoint);
                            break;
                        case S3ProviderType.GreenQloud:
                            s3Config.ServiceURL = "https://s.greenqloud.com";
                            break;
                        case S3ProviderType.HostEurope:
                            s3Config.ServiceURL = "https://cs.hosteurope.de";
                            break;
                        // Uses the user-entered ServiceURL as given, with no checks here.
                        case S3ProviderType.Custom:
                            s3Config.ServiceURL = connection.ServiceURL;
                            break;
                    }
                    return new AmazonS3Client(connection.AccessKeyId, connection.SecretAccessKeyID, s3Config);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    ManageAmazonS3Exception(amazonS3Exception, "getting S3 Connection");
                    return null;
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Same null-on-failure contract as the connection-based overload, but takes explicit
        /// credentials and an SDK region.
        /// </summary>
        public static IAmazonS3 GetS3Client(string awsAccessKey, string awsSecretAccessKey, RegionEndpoint region)
        {
            using (new WaitCursor())
            {
                try
                {
                    return new AmazonS3Client(awsAccessKey, awsSecretAccessKey, region);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    ManageAmazonS3Exception(amazonS3Exception, "getting S3 Connection with region");
                    return null;
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Only two cases reach the user. Credential error codes show a fixed message asking the
        /// user to check credentials, and BucketNotEmpty shows the service's own message. Any other
        /// code, including a null ErrorCode, is written to the silent log with the action text and
        /// is not shown.
        /// </summary>
        public static void ManageAmazonS3Exception(AmazonS3Exception amazonS3Exception, string action)
        {
            if (amazonS3Exception.ErrorCode != null && (amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") ||
                amazonS3Exception.ErrorCode.Equals("InvalidSecurity")))
            {
                UIService.ShowErrorMessage(MsgResources.PleaseCheckTheProvidedAWSCredentials, false);
                return;
            }
            if (amazonS3Exception.ErrorCode != null && amazonS3Exception.ErrorCode.Equals("BucketNotEmpty"))
            {
                UIService.ShowErrorMessage(amazonS3Exception.Message, false);
                return;
            }
            LogManager.LogSilentError(String.Format("An Error, number {0}, occurred when {1} with the message '{2}",
                amazonS3Exception.ErrorCode, action, amazonS3Exception.Message));
        }

        /// <summary>
        /// Returns empty when the value equals the provider's default label, and the value
        /// unchanged otherwise. Example: for the default provider, USEast1's display name becomes
        /// "", while any other region name passes through. For Custom the default is empty, so only
        /// an empty value maps to empty.
        /// </summary>
        public static string ReplaceStringIfDefault(string displayValue, S3ProviderType providerType)
        {
            return displayValue == GetDefaultEndpointNameForProvider(providerType) ? string.Empty : displayValue;
        }
        #endregion
    }
}
