/*
 * Wraps AWS SDK calls for EC2, Route 53, Route 53 Domains and Route 53 Resolver in static,
 * blocking methods, and turns EC2 instances into RDP or PuTTY connections. Each method that calls
 * AWS builds a new client from the key, secret and region in an AwsApiCallInfo and sends one
 * request. It waits on the async SDK call with GetAwaiter().GetResult() and hands back the
 * response data. Exceptions do not leave these methods: they are logged and become a null or false
 * result, and the out AwsErrorInfo is filled only when ManageException receives an
 * AmazonEC2Exception. GetRunningInstances adjusts each instance's state code and platform before
 * GetRunningInstancesWrapped wraps them. CreateConnection and QuickConnect choose one host address
 * for an AwsInstance and ask the user when there are several.
 */
#region

using Amazon;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Route53;
using Amazon.Route53.Model;
using Amazon.Route53Domains;
using Amazon.Route53Domains.Model;
using Amazon.Route53Resolver;
using Amazon.Route53Resolver.Model;
using Amazon.Runtime;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace Daldevel.RemoteDesktopManager.Business.Aws
{
    using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
    /// <summary>
    /// Declares no fields, so calls share no state and every service call opens and uses its own
    /// client.
    /// </summary>
    public static class AwsManager
    {
        #region Nested Classes, Structs, Enums

        /// <summary>
        /// Instance states whose codes are spaced 0x10 apart inside a single byte. This is the
        /// range State.Code is left in after FixInstanceState drops the high byte, so a masked code
        /// of 0x50 equals Stopped here.
        /// </summary>
        public enum MyInstanceState
        {
            Pending = 0x00,
            Running = 0x10,
            ShuttingDown = 0x20,
            Terminated = 0x30,
            Stopping = 0x40,
            Stopped = 0x50,
        }

        /// <summary>
        /// Credentials and region passed to every service method. Each call builds a fresh SDK
        /// client from these three values. Nothing here checks them, so a wrong key or region shows
        /// up only when the client is built or the request is sent, where the method's catch blocks
        /// handle it.
        /// </summary>
        public class AwsApiCallInfo
        {
            public string AccessKeyId
            {
                get;
                set;
            }

            /// <summary>
            /// Region handed to each client constructor; it decides which regional service endpoint
            /// receives the request.
            /// </summary>
            public RegionEndpoint Endpoint
            {
                get;
                set;
            }

            public string SecretAccessKey
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Snapshot of an AWS service error that callers receive through the out parameters. In
        /// this class only CreateFromAmazonEC2Exception fills it, so it always describes an EC2
        /// error.
        /// </summary>
        public class AwsErrorInfo
        {
            #region Properties

            public string ErrorCode
            {
                get;
                set;
            }

            /// <summary>
            /// Holds the SDK error-type enum as its name text, so callers compare strings instead
            /// of the SDK enum.
            /// </summary>
            public string ErrorType
            {
                get;
                set;
            }

            public string Message
            {
                get;
                set;
            }

            public string RequestId
            {
                get;
                set;
            }

            public HttpStatusCode StatusCode
            {
                get;
                set;
            }

            #endregion

            #region Accessors

            /// <summary>
            /// Copies the code, type, message, request ID and HTTP status out of the SDK exception,
            /// so callers can show the error without holding the exception object.
            /// </summary>
            public static AwsErrorInfo CreateFromAmazonEC2Exception(AmazonEC2Exception amazonEc2Exception)
            {
                var awsErrorInfo = new AwsErrorInfo
                {
                    ErrorCode = amazonEc2Exception.ErrorCode,
                    ErrorType = amazonEc2Exception.ErrorType.ToString(),
                    Message = amazonEc2Exception.Message,
                    RequestId = amazonEc2Exception.RequestId,
                    StatusCode = amazonEc2Exception.StatusCode
                };

                return awsErrorInfo;
            }

            #endregion
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Adds outbound rules to a security group as the request describes. Nothing is returned,
        /// so a caller can tell an EC2 rejection only by a non-null awsErrorInfo. Any other failure
        /// is logged and leaves awsErrorInfo null, exactly as success does.
        /// </summary>
        public static void AuthorizeSecurityGroupEgress(AwsApiCallInfo awsApiCallInfo,
            AuthorizeSecurityGroupEgressRequest authorizeSecurityGroupEgressRequest, List<IpPermission> ippermissions,
            out AwsErrorInfo awsErrorInfo)
        {
            // Starts as null so that success, and failures other than EC2 errors, leave it null.
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                // Blocks the calling thread until the SDK call completes. The response is
                // discarded, and a service error arrives as an exception handled by the catch
                // blocks below.
                amazonEc2.AuthorizeSecurityGroupEgressAsync(
                        authorizeSecurityGroupEgressRequest).GetAwaiter().GetResult();
            }
            catch (AmazonEC2Exception exception)
            {
                // ManageException logs the error and, for this EC2 exception type, builds the
                // AwsErrorInfo handed back to the caller.
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }
            }
            catch (Exception exception)
            {
                // Any other exception is logged and swallowed; awsErrorInfo stays null.
                LogManager.LogSilentError(exception);
            }
        }

        /// <summary>
        /// Same pattern as the egress method, for inbound rules: one blocking call, no return
        /// value, and a non-null awsErrorInfo only when EC2 rejected the request.
        /// </summary>
        public static void AuthorizeSecurityGroupIngress(AwsApiCallInfo awsApiCallInfo,
            AuthorizeSecurityGroupIngressRequest authorizeSecurityGroupIngressRequest, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                amazonEc2.AuthorizeSecurityGroupIngressAsync(
                        authorizeSecurityGroupIngressRequest).GetAwaiter().GetResult();
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
            }
        }

        /// <summary>
        /// Builds a connection for an AWS instance and adds it through ActionService. A null
        /// platform becomes a PuTTY session on port 22 with user ec2-user, and 'windows' in any
        /// letter case stays RDPConfigured. Up to four host candidates are gathered and one is
        /// chosen, asking the user when there are several. Cancelling that choice adds nothing.
        /// </summary>
        public static void CreateConnection(AwsInstance awsInstance)
        {
            ConnectionType connectionType = ConnectionType.RDPConfigured;

            string platform = awsInstance.Platform;

            if (platform != null && platform == "")
            {
                connectionType = ConnectionType.PuttyTool;
            }

            // Created with the type chosen above; the null-platform branch below can still switch
            // it to PuTTY.
            Connection connection = ConnectionService.CreateConnectionInstance(connectionType, true);
            // With no platform reported, the connection becomes a PuTTY session on port 22, with
            // ec2-user as both the host user and the PuTTY login name.
            if (awsInstance.Platform == null)
            {
                connection.ConnectionType = ConnectionType.PuttyTool;
                connection.SubMode = (int)ExternalToolsSubMode.Putty;
                connection.HostPort = 22;
                connection.HostUserName = "ec2-user";
                connection.Putty.LoginName = "ec2-user";
            }
            else if (String.Compare(awsInstance.Platform, "windows", StringComparison.OrdinalIgnoreCase) != 0)
            {
                LogManager.LogSilentError("Received unknown platform from AWS EC2");
                return;
            }

            // Candidates are gathered in a fixed order: public DNS, private DNS, public IP,
            // private IP. Null or empty values are skipped, so the list holds zero to four
            // entries, each tagged with its AwsHostType.
            List<KeyValuePair<AwsHostType, string>> allHosts = new List<KeyValuePair<AwsHostType, string>>();

            if (!String.IsNullOrEmpty(awsInstance.PublicDnsName))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PublicDns, awsInstance.PublicDnsName));
            }

            if (!String.IsNullOrEmpty(awsInstance.PrivateDnsName))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateDns,
                        awsInstance.PrivateDnsName));
            }

            if (!String.IsNullOrEmpty(awsInstance.IpAddress))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.IpAddress, awsInstance.IpAddress));
            }

            if (!String.IsNullOrEmpty(awsInstance.PrivateIpAddress))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateIpAddress,
                        awsInstance.PrivateIpAddress));
            }

            string host = String.Empty;
            // With no candidates the host stays empty and the connection is still added; with
            // exactly one it is used without asking. For example, an instance that reports only a
            // private IP yields one entry, and that address becomes the host.
            if (allHosts.Count > 0)
            {
                if (allHosts.Count > 1)
                {
                    // Two or more candidates go to a picker dialog. Canceled ends the whole
                    // method, so nothing is added; otherwise SelectedHost is used.
                    IAwsCreateConnectionOptionsResult result =
                            UIService.ShowAwsCreateConnectionOptions(allHosts);
                    if (result.Canceled)
                    {
                        return;
                    }

                    host = result.SelectedHost;
                }
                else
                {
                    host = allHosts[0].Value;
                }
            }

            connection.Host = host;

            connection.Name = awsInstance.NameOrDnsName;
            connection.OpenEmbedded = true;
            // Reached only when the platform check passed and any host choice was not cancelled.
            ActionService.AddConnection(connection, true, true);
        }

        /// <summary>
        /// Creates an EC2 key pair through the other overload and saves the returned private key
        /// text to fileName. Returns true only after the file has been written and closed. Returns
        /// false when EC2 refused (awsErrorInfo set), when the SDK call failed in another way, or
        /// when writing the file threw. The key pair is created before the write, so a write
        /// failure returns false even though the key pair already exists in EC2.
        /// </summary>
        public static bool CreateKeyPair(AwsApiCallInfo awsApiCallInfo, string keyName, string fileName,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                string keyMaterial;
                // On failure the overload has already set awsErrorInfo, and false is returned
                // without the file being touched.
                if (CreateKeyPair(awsApiCallInfo, keyName, out keyMaterial, out awsErrorInfo))
                {
                    // StreamWriter creates the file or overwrites an existing one. Returning
                    // inside the using still disposes the writer first, which flushes the key text
                    // before true reaches the caller.
                    using (StreamWriter writer = new StreamWriter(fileName))
                    {
                        writer.Write(keyMaterial);
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks EC2 to create a key pair named keyName. On success keyMaterial holds the private
        /// key text from the response and the result is true. On any failure keyMaterial stays null
        /// and the result is false, with awsErrorInfo set only for EC2 errors.
        /// </summary>
        public static bool CreateKeyPair(AwsApiCallInfo awsApiCallInfo, string keyName, out string keyMaterial,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            keyMaterial = null;
            try
            {
                AmazonEC2Client amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                CreateKeyPairRequest createKeyPairRequest = new CreateKeyPairRequest();
                createKeyPairRequest.KeyName = keyName;
                CreateKeyPairResponse createKeyPairResponse = amazonEc2.CreateKeyPairAsync(createKeyPairRequest).GetAwaiter().GetResult();
                // KeyMaterial comes only from this create response, so the caller, or the file
                // overload, must keep it.
                keyMaterial = createKeyPairResponse.KeyPair.KeyMaterial;
                return true;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return false;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return false;
            }
        }

        /// <summary>
        /// Creates a security group in the given VPC and returns its new group ID, or null on
        /// failure. A null result with a null awsErrorInfo means a non-EC2 failure that was only
        /// logged.
        /// </summary>
        public static string CreateSecurityGroup(AwsApiCallInfo awsApiCallInfo, string securityGroupName,
            string securityGroupDescription, string vpcId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                CreateSecurityGroupRequest createSecurityGroupRequest =
                        new CreateSecurityGroupRequest
                        {
                            GroupName = securityGroupName,
                            Description = securityGroupDescription,
                            VpcId = vpcId
                        };

                CreateSecurityGroupResponse createSecurityGroupResponse =
                        amazonEc2.CreateSecurityGroupAsync(createSecurityGroupRequest)
                                .GetAwaiter().GetResult();

                return createSecurityGroupResponse.GroupId;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }
        }

        /// <summary>
        /// Lists the availability zones of the region in awsApiCallInfo. Unlike the other readers,
        /// it catches every exception in one block and passes it to ManageException, which logs it
        /// and fills awsErrorInfo only for EC2 errors. On failure the result is null, not an empty
        /// list, so callers can tell a failure from a region reporting no zones.
        /// </summary>
        public static List<AvailabilityZone> DescribeAvailabilityZones(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<AvailabilityZone> availabilityZoneList = new List<AvailabilityZone>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeAvailabilityZonesRequest describeAvailabilityZonesRequest =
                        new DescribeAvailabilityZonesRequest();
                DescribeAvailabilityZonesResponse describeAvailabilityZonesResponse =
                        amazonEc2.DescribeAvailabilityZonesAsync(describeAvailabilityZonesRequest).GetAwaiter().GetResult();
                availabilityZoneList.AddRange(describeAvailabilityZonesResponse.AvailabilityZones);
                return availabilityZoneList;
            }
            catch (Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
        }

        /// <summary>
        /// Keeps only the low byte of the state code, which lines up with the values of
        /// MyInstanceState. For example, 0x0110 (272) becomes 0x10 (16), the value of Running.
        /// Instance is a class, so the change lands on the object the caller holds.
        /// </summary>
        public static void FixInstanceState(ref Instance instance)
        {
            // Narrowing to ushort drops anything above 16 bits; the mask on the next line clears
            // bits 8 to 15 as well.
            ushort instanceStateCode = (ushort)instance.State.Code;
            instance.State.Code = instanceStateCode & 0x00FF;
        }

        /// <summary>
        /// Returns the Elastic IP addresses EC2 reports for the region, or null on failure.
        /// Exceptions other than EC2 ones go to LogDebug rather than LogSilentError.
        /// </summary>
        public static List<Address> GetAdresses(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<Address> addresses = new List<Address>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeAddressesRequest describeAddressesRequest = new DescribeAddressesRequest();
                DescribeAddressesResponse describeAddressesResponse =
                        amazonEc2.DescribeAddressesAsync(describeAddressesRequest).GetAwaiter().GetResult();
                addresses.AddRange(describeAddressesResponse.Addresses);
                return addresses;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists machine images restricted to the owners in ownerList, which is passed to the
        /// request unchanged. Success returns the images, possibly an empty list; failure returns
        /// null.
        /// </summary>
        public static List<Image> GetAmi(AwsApiCallInfo awsApiCallInfo, List<string> ownerList,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<Image> images = new List<Image>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeImagesRequest describeImagesRequest = new DescribeImagesRequest();
                describeImagesRequest.Owners = ownerList;
                DescribeImagesResponse describeImagesResponse = amazonEc2.DescribeImagesAsync(describeImagesRequest).GetAwaiter().GetResult();
                images.AddRange(describeImagesResponse.Images);
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }

            return images;
        }

        /// <summary>
        /// Lists Route 53 Resolver endpoints whose direction matches the given value, such as
        /// INBOUND or OUTBOUND. AmazonRoute53Exception goes through ManageException; any other
        /// exception is logged at debug level. Both paths return null.
        /// </summary>
        public static List<ResolverEndpoint> GetEndpoints(AwsApiCallInfo awsApiCallInfo, string direction,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<ResolverEndpoint> resolverEndpoints = new List<ResolverEndpoint>();
            try
            {
                IAmazonRoute53Resolver amazonRoute53Resolver =
                        new AmazonRoute53ResolverClient(awsApiCallInfo.AccessKeyId,
                                awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListResolverEndpointsRequest listResolverEndpointsRequest = new ListResolverEndpointsRequest();
                // Service-side filter with Name DIRECTION and the caller's value as its single
                // entry, so only endpoints of that direction come back.
                Amazon.Route53Resolver.Model.Filter filter = new Amazon.Route53Resolver.Model.Filter { Name = "DIRECTION", Values = { direction } };
                listResolverEndpointsRequest.Filters.Add(filter);
                ListResolverEndpointsResponse listResolverEndpointsResponse =
                        amazonRoute53Resolver.ListResolverEndpointsAsync(listResolverEndpointsRequest).GetAwaiter().GetResult();
                resolverEndpoints.AddRange(listResolverEndpointsResponse.ResolverEndpoints);
                return resolverEndpoints;
            }
            catch (AmazonRoute53Exception exception)
            {
                // ManageException logs this Route 53 error but returns false, because it converts
                // only EC2 exceptions, so awsErrorInfo remains null here.
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists the account's hosted zones with one request and returns null on failure.
        /// awsErrorInfo is null in every outcome, since Route 53 errors are not converted.
        /// </summary>
        public static List<HostedZone> GetHostedZones(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<HostedZone> hostedZones = new List<HostedZone>();
            try
            {
                IAmazonRoute53 amazonRoute53 = new AmazonRoute53Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListHostedZonesRequest listHostedZonesRequest = new ListHostedZonesRequest();
                ListHostedZonesResponse listHostedZonesResponse = amazonRoute53.ListHostedZonesAsync(listHostedZonesRequest).GetAwaiter().GetResult();
                hostedZones.AddRange(listHostedZonesResponse.HostedZones);
                return hostedZones;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Collects the record sets of every hosted zone into one list. It first calls
        /// GetHostedZones, then sends one ListResourceRecordSets request per zone with the same
        /// credentials. For example, zones holding 5 and 3 record sets give 8 entries, with nothing
        /// marking which zone each came from.
        /// </summary>
        public static List<ResourceRecordSet> GetResourceRecordSets(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<ResourceRecordSet> resourceRecordSets = new List<ResourceRecordSet>();
            try
            {
                // If GetHostedZones fails it returns null, the foreach below throws, and the
                // general handler logs that at debug level and returns null.
                List<HostedZone> hostedZones = GetHostedZones(awsApiCallInfo, out awsErrorInfo);
                IAmazonRoute53 amazonRoute53 = new AmazonRoute53Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                foreach (HostedZone hostedZone in hostedZones)
                {
                    // Each request is built from the zone's Id. If any zone's request fails, the
                    // records already collected are discarded and null is returned.
                    ListResourceRecordSetsRequest listResourceRecordSetsRequest =
                            new ListResourceRecordSetsRequest(hostedZone.Id);
                    ListResourceRecordSetsResponse listResourceRecordSetsResponse =
                            amazonRoute53.ListResourceRecordSetsAsync(listResourceRecordSetsRequest).GetAwaiter().GetResult();
                    resourceRecordSets.AddRange(listResourceRecordSetsResponse.ResourceRecordSets);
                }

                return resourceRecordSets;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Reads the status of one instance by sending its ID alone and returning the first status
        /// entry of the response.
        /// </summary>
        public static InstanceStatus GetInstanceStatus(AwsApiCallInfo awsApiCallInfo, string instanceId,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeInstanceStatusRequest describeInstanceStatusRequest =
                        new DescribeInstanceStatusRequest();
                describeInstanceStatusRequest.InstanceIds = new List<string> { instanceId };
                DescribeInstanceStatusResponse describeInstanceStatusResponse =
                        amazonEc2.DescribeInstanceStatusAsync(describeInstanceStatusRequest).GetAwaiter().GetResult();
                // If the response lists no status, this index throws. The general handler logs it,
                // and null is returned with awsErrorInfo still null.
                return describeInstanceStatusResponse.InstanceStatuses[0];
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }
        }

        /// <summary>
        /// Lists the key pairs of the region as KeyPairInfo entries; null on failure, with
        /// awsErrorInfo filled only for EC2 errors.
        /// </summary>
        public static List<KeyPairInfo> GetKeyPairs(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<KeyPairInfo> keyPairInfos = new List<KeyPairInfo>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeKeyPairsRequest describeKeyPairsRequest = new DescribeKeyPairsRequest();
                DescribeKeyPairsResponse describeKeyPairsResponse =
                        amazonEc2.DescribeKeyPairsAsync(describeKeyPairsRequest).GetAwaiter().GetResult();
                keyPairInfos.AddRange(describeKeyPairsResponse.KeyPairs);
                return keyPairInfos;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }
        }

        /// <summary>
        /// Lists Route 53 Domains operations for the account through a Route 53 Domains client.
        /// Only AmazonRoute53Exception goes through ManageException; any other exception type
        /// reaches the general handler and is logged at debug level. Both paths return null with
        /// awsErrorInfo unset.
        /// </summary>
        public static List<OperationSummary> GetPendingRequests(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<OperationSummary> operationSummaries = new List<OperationSummary>();
            try
            {
                IAmazonRoute53Domains amazonRoute53Domains = new AmazonRoute53DomainsClient(
                        awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListOperationsRequest listOperationsRequest = new ListOperationsRequest();
                ListOperationsResponse listOperationsResponse =
                        amazonRoute53Domains.ListOperationsAsync(listOperationsRequest).GetAwaiter().GetResult();
                operationSummaries.AddRange(listOperationsResponse.Operations);
                return operationSummaries;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists domains registered through Route 53 Domains, with the same single request and
        /// error handling as GetPendingRequests.
        /// </summary>
        public static List<DomainSummary> GetRegisteredDomains(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<DomainSummary> domainSummaries = new List<DomainSummary>();
            try
            {
                IAmazonRoute53Domains amazonRoute53Domains = new AmazonRoute53DomainsClient(
                        awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListDomainsRequest listDomainsRequest = new ListDomainsRequest();
                ListDomainsResponse listDomainsResponse = amazonRoute53Domains.ListDomainsAsync(listDomainsRequest).GetAwaiter().GetResult();
                domainSummaries.AddRange(listDomainsResponse.Domains);
                return domainSummaries;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists Route 53 Resolver rules with one request; null on failure, and awsErrorInfo is
        /// never filled in this method.
        /// </summary>
        public static List<ResolverRule> GetRules(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<ResolverRule> resolverRules = new List<ResolverRule>();
            try
            {
                IAmazonRoute53Resolver amazonRoute53Resolver =
                        new AmazonRoute53ResolverClient(awsApiCallInfo.AccessKeyId,
                                awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListResolverRulesRequest listResolverRulesRequest = new ListResolverRulesRequest();
                ListResolverRulesResponse listResolverRulesResponse =
                        amazonRoute53Resolver.ListResolverRulesAsync(listResolverRulesRequest).GetAwaiter().GetResult();
                resolverRules.AddRange(listResolverRulesResponse.ResolverRules);
                return resolverRules;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// The request carries no filter, so every instance in the response is returned, whatever
        /// its state, after FixInstanceState and FixPlatform adjust it. Null means one of three
        /// things: an EC2 error (awsErrorInfo set), another logged failure, or a response whose
        /// Reservations is null.
        /// </summary>
        public static List<Instance> GetRunningInstances(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            LogManager.LogDebug("GetRunningInstances - Enter", DebugLevel.Debug);
            awsErrorInfo = null;
            List<Instance> runningInstances = new List<Instance>();
            try
            {
                LogManager.LogDebug("CreateAmazonEC2Client - Before", DebugLevel.Debug);

                IAmazonEC2 amazonEc2 =
                        new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey,
                                awsApiCallInfo.Endpoint);

                LogManager.LogDebug("CreateAmazonEC2Client - After", DebugLevel.Debug);

                // Empty request with no filter or continuation token; the result holds only what
                // this single response carries.
                DescribeInstancesRequest describeInstancesRequest = new DescribeInstancesRequest();

                LogManager.LogDebug("DescribeInstances - Before", DebugLevel.Debug);

                DescribeInstancesResponse describeInstancesResponse =
                        amazonEc2.DescribeInstancesAsync(describeInstancesRequest).GetAwaiter().GetResult();
                // Null Reservations counts as a failure: null is returned while awsErrorInfo stays
                // null.
                if (describeInstancesResponse.Reservations == null)
                {
                    LogManager.LogDebug("DescribeInstances - After : got null reservations", DebugLevel.Debug);
                    return null;
                }
                else
                {
                    LogManager.LogDebug(
                            $"DescribeInstances - After : got {describeInstancesResponse.Reservations.Count} instances",
                            DebugLevel.Debug);
                }

                // Flattens reservations into one instance list; for example, reservations holding
                // 2 and 1 instances give 3 entries.
                runningInstances.AddRange(describeInstancesResponse.Reservations.SelectMany(
                        reservation => reservation.Instances));

                LogManager.LogDebug($"AddRange affected {runningInstances.Count} instances in the resulting list",
                        DebugLevel.Debug);

                // A foreach variable cannot be passed by ref, hence the copy into a local.
                // Instance is a class, so changes made through the local reach the object stored
                // in the list.
                foreach (var runningInstance in runningInstances)
                {
                    var tempRunningInstance = runningInstance;
                    FixInstanceState(ref tempRunningInstance);
                    FixPlatform(ref tempRunningInstance);
                }
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                LogManager.LogDebug("GetRunningInstances - Exit by exception handling block", DebugLevel.Debug);
                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }

            LogManager.LogDebug("GetRunningInstances - Exit normally", DebugLevel.Debug);
            return runningInstances;
        }

        /// <summary>
        /// Wraps each instance from GetRunningInstances in an AwsInstance. A null from that call,
        /// for any reason, is passed on as null together with the awsErrorInfo it set. An account
        /// with no instances gives an empty list, so callers can tell "none" from a failure.
        /// </summary>
        public static List<AwsInstance> GetRunningInstancesWrapped(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            LogManager.LogDebug("GetRunningInstancesWrapped - Enter", DebugLevel.Debug);
            awsErrorInfo = null;
            List<AwsInstance> runningInstancesWrapped = new List<AwsInstance>();
            try
            {
                LogManager.LogDebug("GetRunningInstancesWrapped - about to call GetRunningInstances",
                        DebugLevel.Debug);
                // awsErrorInfo is written straight through the out parameter, so an EC2 error
                // reported inside GetRunningInstances reaches this method's caller.
                var runningInstances = GetRunningInstances(awsApiCallInfo, out awsErrorInfo);
                if (runningInstances == null)
                {
                    LogManager.LogDebug("GetRunningInstancesWrapped - GetRunningInstances returned null",
                            DebugLevel.Debug);
                    return null;
                }

                if (runningInstances.Count > 0)
                {
                    runningInstancesWrapped.AddRange(runningInstances.Select(
                            runningInstance => new AwsInstance(runningInstance)));
                }
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                LogManager.LogDebug("GetRunningInstancesWrapped - Exit from exception catch", DebugLevel.Debug);
                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }

            LogManager.LogDebug("GetRunningInstancesWrapped - Exit normally", DebugLevel.Debug);
            return runningInstancesWrapped;
        }

        /// <summary>
        /// Lists security groups with an empty request and returns every group the single response
        /// carries, or null on failure, with awsErrorInfo only for EC2 errors.
        /// </summary>
        public static List<SecurityGroup> GetSecurityGroups(AwsApiCallInfo awsApiCallInfo, List<string> ownerList,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<SecurityGroup> securityGroups = new List<SecurityGroup>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId, awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeSecurityGroupsRequest describeSecurityGroupsRequest = new DescribeSecurityGroupsRequest();
                DescribeSecurityGroupsResponse describeSecurityGroupsResponse = amazonEc2.DescribeSecurityGroupsAsync(describeSecurityGroupsRequest).GetAwaiter().GetResult();
                securityGroups.AddRange(describeSecurityGroupsResponse.SecurityGroups);
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }

            return securityGroups;
        }

        /// <summary>
        /// Lists EBS snapshots and returns null on failure, logging non-EC2 errors at debug level.
        /// </summary>
        public static List<Snapshot> GetSnapshots(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<Snapshot> snapshotList = new List<Snapshot>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeSnapshotsRequest describeSnapshotsRequest = new DescribeSnapshotsRequest();
                // 'self' limits the query to snapshots owned by the account behind the
                // credentials, leaving out public and shared ones.
                describeSnapshotsRequest.OwnerIds.Add("self");
                DescribeSnapshotsResponse describeSnapshotsResponse = amazonEc2.DescribeSnapshotsAsync(describeSnapshotsRequest).GetAwaiter().GetResult();
                snapshotList.AddRange(describeSnapshotsResponse.Snapshots);
                return snapshotList;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists Route 53 traffic policy summaries with one request; null on failure, and Route 53
        /// errors are logged without filling awsErrorInfo.
        /// </summary>
        public static List<TrafficPolicySummary> GetTrafficPolicies(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<TrafficPolicySummary> trafficPolicySummaries = new List<TrafficPolicySummary>();
            try
            {
                IAmazonRoute53 amazonRoute53 = new AmazonRoute53Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListTrafficPoliciesRequest listTrafficPoliciesRequest = new ListTrafficPoliciesRequest();
                ListTrafficPoliciesResponse listTrafficPoliciesResponse =
                        amazonRoute53.ListTrafficPoliciesAsync(listTrafficPoliciesRequest).GetAwaiter().GetResult();
                trafficPolicySummaries.AddRange(listTrafficPoliciesResponse.TrafficPolicySummaries);
                return trafficPolicySummaries;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists Route 53 traffic policy instances with the same single-request, null-on-failure
        /// pattern as GetTrafficPolicies.
        /// </summary>
        public static List<TrafficPolicyInstance> GetTrafficPolicyInstances(AwsApiCallInfo awsApiCallInfo,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<TrafficPolicyInstance> trafficPolicyInstances = new List<TrafficPolicyInstance>();
            try
            {
                IAmazonRoute53 amazonRoute53 = new AmazonRoute53Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                ListTrafficPolicyInstancesRequest listTrafficPolicyInstancesRequest =
                        new ListTrafficPolicyInstancesRequest();
                ListTrafficPolicyInstancesResponse listTrafficPolicyInstancesResponse =
                        amazonRoute53.ListTrafficPolicyInstancesAsync(listTrafficPolicyInstancesRequest).GetAwaiter().GetResult();
                trafficPolicyInstances.AddRange(listTrafficPolicyInstancesResponse.TrafficPolicyInstances);
                return trafficPolicyInstances;
            }
            catch (AmazonRoute53Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Lists EBS volumes of the region with one request; null on failure, with non-EC2 errors
        /// logged at debug level.
        /// </summary>
        public static List<Volume> GetVolumes(AwsApiCallInfo awsApiCallInfo, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            List<Volume> volumeList = new List<Volume>();
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                DescribeVolumesRequest describeVolumesRequest = new DescribeVolumesRequest();
                DescribeVolumesResponse describeVolumesResponse =
                        amazonEc2.DescribeVolumesAsync(describeVolumesRequest).GetAwaiter().GetResult();
                volumeList.AddRange(describeVolumesResponse.Volumes);
                return volumeList;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogDebug(exception, false);
                return null;
            }
        }

        /// <summary>
        /// Sends the caller's RunInstancesRequest unchanged and returns the Reservation describing
        /// the launched instances. The logging only records what came back; a null Reservation is
        /// still returned unchanged. A null result can therefore come from a failure or from an
        /// empty reply, and only an EC2 error sets awsErrorInfo.
        /// </summary>
        public static Reservation LaunchInstance(AwsApiCallInfo awsApiCallInfo,
            RunInstancesRequest runInstancesRequest, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);

                RunInstancesResponse runInstanceResponse = amazonEc2.RunInstancesAsync(runInstancesRequest).GetAwaiter().GetResult();

                if (runInstanceResponse.Reservation == null)
                {
                    LogManager.LogSilentError(
                            $"AwsManager.LaunchInstance returned RunInstanceResponse with null Reservation");
                }
                else
                {
                    if (runInstanceResponse.Reservation.Instances == null)
                    {
                        LogManager.LogDebug(
                                $"AwsManager.LaunchInstance RunInstanceResponse contains null Instances",
                                DebugLevel.Debug);
                    }
                    else
                    {
                        LogManager.LogDebug(
                                $"AwsManager.LaunchInstance RunInstanceResponse.Instances has {runInstanceResponse.Reservation.Instances.Count} instances, reservationID is {runInstanceResponse.Reservation.ReservationId}",
                                DebugLevel.Debug);
                    }
                }

                return runInstanceResponse.Reservation;
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return null;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return null;
            }
        }

        /// <summary>
        /// Opens a connection to an instance directly through ConnectionService, whereas
        /// CreateConnection adds one through ActionService. Windows platforms get RDPConfigured,
        /// and every other platform, null included, gets PuTTY on port 22. PuTTY sessions first
        /// pass through a quick-connect dialog and open only when it returns OK; RDP sessions open
        /// right away.
        /// </summary>
        public static void QuickConnect(AwsInstance awsInstance)
        {
            ConnectionType connectionType = ConnectionType.PuttyTool;

            // A null platform becomes the empty string before lowercasing, so it selects PuTTY;
            // 'Windows', for example, lowercases to 'windows' and selects RDP.
            if ((awsInstance.Platform ?? string.Empty).ToLowerInvariant() == "windows")
            {
                connectionType = ConnectionType.RDPConfigured;
            }

            Connection connection = ConnectionService.CreateConnectionDynamicInstance(connectionType, true);

            // Only PuTTY gets a sub-mode and port set here; unlike CreateConnection, no user name
            // is filled in.
            if (connectionType == ConnectionType.PuttyTool)
            {
                connection.SubMode = (int)ExternalToolsSubMode.Putty;
                connection.HostPort = 22;
            }

            // Same host gathering as CreateConnection: public DNS, private DNS, public IP, then
            // private IP, skipping empty values, with the picker shown only for two or more.
            List<KeyValuePair<AwsHostType, string>> allHosts = new List<KeyValuePair<AwsHostType, string>>();
            if (!String.IsNullOrEmpty(awsInstance.PublicDnsName))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PublicDns, awsInstance.PublicDnsName));
            }

            if (!String.IsNullOrEmpty(awsInstance.PrivateDnsName))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateDns,
                        awsInstance.PrivateDnsName));
            }

            if (!String.IsNullOrEmpty(awsInstance.IpAddress))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.IpAddress, awsInstance.IpAddress));
            }

            if (!String.IsNullOrEmpty(awsInstance.PrivateIpAddress))
            {
                allHosts.Add(new KeyValuePair<AwsHostType, string>(AwsHostType.PrivateIpAddress,
                        awsInstance.PrivateIpAddress));
            }

            string host = String.Empty;
            if (allHosts.Count > 0)
            {
                if (allHosts.Count > 1)
                {
                    IAwsCreateConnectionOptionsResult result =
                            UIService.ShowAwsCreateConnectionOptions(allHosts);
                    if (result.Canceled)
                    {
                        return;
                    }

                    host = result.SelectedHost;
                }
                else
                {
                    host = allHosts[0].Value;
                }
            }

            connection.Host = host;

            connection.Name = awsInstance.NameOrDnsName;

            // The && skips the dialog for RDP, so the quick-connect dialog appears only for PuTTY.
            // Any result other than OK drops the connection and nothing opens.
            if (connectionType == ConnectionType.PuttyTool &&
                UIService.ShowAwsQuickConnect(awsInstance, connection) != DialogResult.OK)
            {
                connection = null;
            }

            if (connection != null)
            {
                ConnectionService.OpenConnection(connection, OpenConnectionMode.Normal);
            }
        }

        /// <summary>
        /// Requests a reboot of one instance. The reply carries no per-instance list, so success is
        /// judged by a request ID in the response metadata. EC2 errors give false with
        /// awsErrorInfo; other failures give false after logging.
        /// </summary>
        public static bool RebootInstance(AwsApiCallInfo awsApiCallInfo, string instanceId,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);

                RebootInstancesRequest rebootInstancesRequest = new RebootInstancesRequest();
                // Exactly one ID is sent, so each call reboots at most one instance.
                rebootInstancesRequest.InstanceIds.Add(instanceId);

                RebootInstancesResponse rebootInstancesResponse =
                        amazonEc2.RebootInstancesAsync(rebootInstancesRequest).GetAwaiter().GetResult();

                return (!String.IsNullOrEmpty(rebootInstancesResponse.ResponseMetadata.RequestId));
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return false;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return false;
            }
        }

        /// <summary>
        /// Replaces placeholders of the form $PropertyName$ in value with the matching string
        /// property of the instance, ignoring case. For example, with PublicDnsName equal to 'abc',
        /// the text 'ssh $publicdnsname$' becomes 'ssh abc'. Placeholders that match no string
        /// property stay in the text unchanged.
        /// </summary>
        public static string ResolveAWSVariables(AwsInstance instance, string value)
        {
            string result = value;

            // Reflection over the runtime type's public properties, keeping only those typed
            // string. Each is applied in turn to the text produced by the previous replacements.
            foreach (var property in instance.GetType().GetProperties().Where(x =>
                         typeof(String).IsAssignableFrom(x.PropertyType)))
            {
                // A null property value replaces its placeholder with an empty string instead of
                // leaving the placeholder in place.
                string propertyValue = (string)property.GetValue(instance) ?? string.Empty;

                // The name is wrapped in escaped dollar signs, so '$' is matched literally on both
                // sides of the property name.
                result = Regex.Replace(result, @"\$" + property.Name + @"\$", propertyValue, RegexOptions.IgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Removes inbound rules described by the request. It follows the same void pattern as the
        /// authorize methods, reporting only EC2 errors through awsErrorInfo.
        /// </summary>
        public static void RevokeSecurityGroupIngress(AwsApiCallInfo awsApiCallInfo,
            RevokeSecurityGroupIngressRequest revokeSecurityGroupIngressRequest, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);
                amazonEc2.RevokeSecurityGroupIngressAsync(
                        revokeSecurityGroupIngressRequest).GetAwaiter().GetResult();
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
            }
        }

        /// <summary>
        /// Serializes an object to an indented XML string that includes the XML declaration.
        /// theObject must not be null, since GetType is called on it. Serializer errors are not
        /// caught here, so they reach the caller.
        /// </summary>
        public static string SerializeObjectToString(object theObject)
        {
            // The runtime type, not the declared object type, drives the serializer, so the
            // concrete class's public members are written.
            XmlSerializer xmlSerializer = new XmlSerializer(theObject.GetType());
            // UnicodeEncoding(false, false) means little-endian without a byte-order mark; Indent
            // adds line breaks and nesting for readability.
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
            {
                Encoding = new UnicodeEncoding(false, false),
                Indent = true,
                OmitXmlDeclaration = false
            };

            using (var stringWriter = new StringWriter())
            {
                // The inner using disposes the XmlWriter before the string is read, which flushes
                // its buffered output; reading earlier could return incomplete XML.
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    xmlSerializer.Serialize(xmlWriter, theObject);
                }

                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Starts one instance. Success means the response lists at least one starting instance; an
        /// empty list is logged as an error and returns false.
        /// </summary>
        public static bool StartInstance(AwsApiCallInfo awsApiCallInfo, string instanceId,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);

                StartInstancesRequest startInstancesRequest = new StartInstancesRequest();
                startInstancesRequest.InstanceIds.Add(instanceId);

                StartInstancesResponse startInstancesResponse =
                        amazonEc2.StartInstancesAsync(startInstancesRequest).GetAwaiter().GetResult();

                if (startInstancesResponse.StartingInstances.Count == 0)
                {
                    LogManager.LogSilentError($"AwsManager.StartInstance started 0 instances");
                }

                return (startInstancesResponse.StartingInstances.Count > 0);
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return false;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return false;
            }
        }

        /// <summary>
        /// Stops one instance. Success means StoppingInstances is not empty; zero entries is logged
        /// as an error and returns false.
        /// </summary>
        public static bool StopInstance(AwsApiCallInfo awsApiCallInfo, string instanceId, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);

                StopInstancesRequest stopInstancesRequest = new StopInstancesRequest();
                stopInstancesRequest.InstanceIds.Add(instanceId);

                StopInstancesResponse stopInstancesResponse = amazonEc2.StopInstancesAsync(stopInstancesRequest).GetAwaiter().GetResult();

                if (stopInstancesResponse.StoppingInstances.Count == 0)
                {
                    LogManager.LogSilentError($"AwsManager.StopInstance stopped 0 instances");
                }

                return (stopInstancesResponse.StoppingInstances.Count > 0);
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return false;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return false;
            }
        }

        /// <summary>
        /// Terminates one instance, judged the same way as StartInstance and StopInstance. True
        /// only means EC2 listed the instance as terminating, and termination cannot be reversed on
        /// the EC2 side.
        /// </summary>
        public static bool TerminateInstance(AwsApiCallInfo awsApiCallInfo, string instanceId,
            out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;
            try
            {
                IAmazonEC2 amazonEc2 = new AmazonEC2Client(awsApiCallInfo.AccessKeyId,
                        awsApiCallInfo.SecretAccessKey, awsApiCallInfo.Endpoint);

                TerminateInstancesRequest terminateInstancesRequest = new TerminateInstancesRequest();
                terminateInstancesRequest.InstanceIds.Add(instanceId);

                TerminateInstancesResponse terminateInstancesResponse =
                        amazonEc2.TerminateInstancesAsync(terminateInstancesRequest).GetAwaiter().GetResult();
                if (terminateInstancesResponse.TerminatingInstances.Count == 0)
                {
                    LogManager.LogSilentError($"AwsManager.TerminateInstance terminated 0 instances");
                }

                return (terminateInstancesResponse.TerminatingInstances.Count > 0);
            }
            catch (AmazonEC2Exception exception)
            {
                if (ManageException(exception, out AwsErrorInfo awsErrorInfoTmp))
                {
                    awsErrorInfo = awsErrorInfoTmp;
                }

                return false;
            }
            catch (Exception exception)
            {
                LogManager.LogSilentError(exception);
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces an empty platform string with 'linux'; a null platform is left null.
        /// </summary>
        private static void FixPlatform(ref Instance runningInstance)
        {
            if (runningInstance.Platform == string.Empty)
            {
                runningInstance.Platform = "linux";
            }
        }

        /// <summary>
        /// Shared handler for caught exceptions. It logs every exception silently, then converts it
        /// to AwsErrorInfo and returns true only when it is an AmazonEC2Exception. For any other
        /// type it returns false and awsErrorInfo stays null; callers copy the result into their
        /// own out parameter only on true.
        /// </summary>
        private static bool ManageException(Exception exception, out AwsErrorInfo awsErrorInfo)
        {
            awsErrorInfo = null;

            LogManager.LogSilentError(exception);

            // 'as' yields null for any other type, including Route 53 exceptions, which then take
            // the false path.
            AmazonEC2Exception amazonEC2Exception = exception as AmazonEC2Exception;
            if (amazonEC2Exception != null)
            {
                awsErrorInfo = AwsErrorInfo.CreateFromAmazonEC2Exception(amazonEC2Exception);
                return true;
            }

            return false;
        }

        #endregion
    }
}
