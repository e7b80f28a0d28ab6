// Stand-in for AWSSDK.Route53 (not served by NuGet): the hosted zones, record sets and traffic
// policies and policy instances of the local "aws-route53" data (see AwsLocalData). Only the members
// AwsManager calls.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Route53.Model;
using Amazon.Runtime;
using Newtonsoft.Json.Linq;

namespace Amazon.Route53
{
    public class AmazonRoute53Exception : AmazonServiceException
    {
        public AmazonRoute53Exception(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode)
        {
        }
    }

    public interface IAmazonRoute53
    {
        Task<ListHostedZonesResponse> ListHostedZonesAsync(ListHostedZonesRequest request, CancellationToken cancellationToken = default);

        Task<ListResourceRecordSetsResponse> ListResourceRecordSetsAsync(ListResourceRecordSetsRequest request, CancellationToken cancellationToken = default);

        Task<ListTrafficPoliciesResponse> ListTrafficPoliciesAsync(ListTrafficPoliciesRequest request, CancellationToken cancellationToken = default);

        Task<ListTrafficPolicyInstancesResponse> ListTrafficPolicyInstancesAsync(ListTrafficPolicyInstancesRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonRoute53Client : IAmazonRoute53
    {
        private readonly string accessKeyId;
        private readonly string secretAccessKey;

        public AmazonRoute53Client(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            accessKeyId = awsAccessKeyId;
            secretAccessKey = awsSecretAccessKey;
        }

        public Task<ListHostedZonesResponse> ListHostedZonesAsync(ListHostedZonesRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => new ListHostedZonesResponse { HostedZones = AwsLocalData.List<HostedZone>(Account(), "HostedZones") });
        }

        public Task<ListResourceRecordSetsResponse> ListResourceRecordSetsAsync(ListResourceRecordSetsRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                var zone = (Account()["HostedZones"] as JArray)?.FirstOrDefault(z => (string)z["Id"] == request.HostedZoneId);
                if (zone == null)
                {
                    throw new AmazonRoute53Exception("No hosted zone found with ID: " + request.HostedZoneId, ErrorType.Sender, "NoSuchHostedZone", null, HttpStatusCode.NotFound);
                }
                return new ListResourceRecordSetsResponse { ResourceRecordSets = AwsLocalData.List<ResourceRecordSet>(zone, "ResourceRecordSets") };
            });
        }

        public Task<ListTrafficPoliciesResponse> ListTrafficPoliciesAsync(ListTrafficPoliciesRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => new ListTrafficPoliciesResponse { TrafficPolicySummaries = AwsLocalData.List<TrafficPolicySummary>(Account(), "TrafficPolicySummaries") });
        }

        public Task<ListTrafficPolicyInstancesResponse> ListTrafficPolicyInstancesAsync(ListTrafficPolicyInstancesRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => new ListTrafficPolicyInstancesResponse { TrafficPolicyInstances = AwsLocalData.List<TrafficPolicyInstance>(Account(), "TrafficPolicyInstances") });
        }

        private JObject Account()
        {
            return AwsLocalData.Account(accessKeyId, secretAccessKey, (m, t, c, r, s) => new AmazonRoute53Exception(m, t, c, r, s));
        }
    }
}

namespace Amazon.Route53.Model
{
    public class HostedZone
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public long? ResourceRecordSetCount { get; set; }
    }

    public class ResourceRecord
    {
        public string Value { get; set; }
    }

    public class ResourceRecordSet
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public long? TTL { get; set; }

        public List<ResourceRecord> ResourceRecords { get; set; }
    }

    public class TrafficPolicySummary
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public int? LatestVersion { get; set; }
    }

    public class ListHostedZonesRequest
    {
    }

    public class ListHostedZonesResponse
    {
        public List<HostedZone> HostedZones { get; set; }
    }

    public class ListResourceRecordSetsRequest
    {
        public ListResourceRecordSetsRequest(string hostedZoneId)
        {
            HostedZoneId = hostedZoneId;
        }

        public string HostedZoneId { get; set; }
    }

    public class ListResourceRecordSetsResponse
    {
        public List<ResourceRecordSet> ResourceRecordSets { get; set; }
    }

    public class ListTrafficPoliciesRequest
    {
    }

    public class ListTrafficPoliciesResponse
    {
        public List<TrafficPolicySummary> TrafficPolicySummaries { get; set; }
    }

    public class TrafficPolicyInstance
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class ListTrafficPolicyInstancesRequest
    {
    }

    public class ListTrafficPolicyInstancesResponse
    {
        public List<TrafficPolicyInstance> TrafficPolicyInstances { get; set; }
    }
}
