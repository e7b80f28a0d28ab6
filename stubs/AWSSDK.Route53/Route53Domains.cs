// Stand-in for AWSSDK.Route53Domains (not served by NuGet): the registered domains and pending
// operations of the local "aws-route53" data (see AwsLocalData). Only the members AwsManager calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Route53Domains.Model;
using Amazon.Runtime;

namespace Amazon.Route53Domains
{
    public class AmazonRoute53DomainsException : AmazonServiceException
    {
        public AmazonRoute53DomainsException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode)
        {
        }
    }

    public interface IAmazonRoute53Domains
    {
        Task<ListDomainsResponse> ListDomainsAsync(ListDomainsRequest request, CancellationToken cancellationToken = default);

        Task<ListOperationsResponse> ListOperationsAsync(ListOperationsRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonRoute53DomainsClient : IAmazonRoute53Domains
    {
        private readonly string accessKeyId;
        private readonly string secretAccessKey;

        public AmazonRoute53DomainsClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            accessKeyId = awsAccessKeyId;
            secretAccessKey = awsSecretAccessKey;
        }

        public Task<ListDomainsResponse> ListDomainsAsync(ListDomainsRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => new ListDomainsResponse { Domains = AwsLocalData.List<DomainSummary>(Account(), "Domains") });
        }

        public Task<ListOperationsResponse> ListOperationsAsync(ListOperationsRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => new ListOperationsResponse { Operations = AwsLocalData.List<OperationSummary>(Account(), "Operations") });
        }

        private Newtonsoft.Json.Linq.JObject Account()
        {
            return AwsLocalData.Account(accessKeyId, secretAccessKey, (m, t, c, r, s) => new AmazonRoute53DomainsException(m, t, c, r, s));
        }
    }
}

namespace Amazon.Route53Domains.Model
{
    public class DomainSummary
    {
        public string DomainName { get; set; }

        public bool? AutoRenew { get; set; }

        public DateTime? Expiry { get; set; }

        public bool? TransferLock { get; set; }
    }

    public class OperationSummary
    {
        public string OperationId { get; set; }

        public string Status { get; set; }

        public string Type { get; set; }

        public DateTime? SubmittedDate { get; set; }
    }

    public class ListDomainsRequest
    {
    }

    public class ListDomainsResponse
    {
        public List<DomainSummary> Domains { get; set; }
    }

    public class ListOperationsRequest
    {
    }

    public class ListOperationsResponse
    {
        public List<OperationSummary> Operations { get; set; }
    }
}
