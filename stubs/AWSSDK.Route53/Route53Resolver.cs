// Stand-in for AWSSDK.Route53Resolver (not served by NuGet): the resolver endpoints and rules of
// the local "aws-route53" data (see AwsLocalData). Only the members AwsManager calls.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Route53Resolver.Model;
using Amazon.Runtime;

namespace Amazon.Route53Resolver
{
    public class AmazonRoute53ResolverException : AmazonServiceException
    {
        public AmazonRoute53ResolverException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode)
        {
        }
    }

    public interface IAmazonRoute53Resolver
    {
        Task<ListResolverEndpointsResponse> ListResolverEndpointsAsync(ListResolverEndpointsRequest request, CancellationToken cancellationToken = default);

        Task<ListResolverRulesResponse> ListResolverRulesAsync(ListResolverRulesRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonRoute53ResolverClient : IAmazonRoute53Resolver
    {
        private readonly string accessKeyId;
        private readonly string secretAccessKey;

        public AmazonRoute53ResolverClient(string awsAccessKeyId, string awsSecretAccessKey, RegionEndpoint region)
        {
            accessKeyId = awsAccessKeyId;
            secretAccessKey = awsSecretAccessKey;
        }

        /// <summary>
        /// Keeps the endpoints whose fields match every filter (a DIRECTION filter matches Direction).
        /// </summary>
        public Task<ListResolverEndpointsResponse> ListResolverEndpointsAsync(ListResolverEndpointsRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                var endpoints = AwsLocalData.List<ResolverEndpoint>(Account(), "ResolverEndpoints")
                    .Where(e => request.Filters.All(f => f.Name != "DIRECTION" || f.Values.Contains(e.Direction)))
                    .ToList();
                return new ListResolverEndpointsResponse { ResolverEndpoints = endpoints };
            });
        }

        public Task<ListResolverRulesResponse> ListResolverRulesAsync(ListResolverRulesRequest request, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => new ListResolverRulesResponse { ResolverRules = AwsLocalData.List<ResolverRule>(Account(), "ResolverRules") });
        }

        private Newtonsoft.Json.Linq.JObject Account()
        {
            return AwsLocalData.Account(accessKeyId, secretAccessKey, (m, t, c, r, s) => new AmazonRoute53ResolverException(m, t, c, r, s));
        }
    }
}

namespace Amazon.Route53Resolver.Model
{
    public class Filter
    {
        public string Name { get; set; }

        public List<string> Values { get; set; } = new List<string>();
    }

    public class ResolverEndpoint
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Direction { get; set; }

        public string Status { get; set; }

        public int? IpAddressCount { get; set; }
    }

    public class ResolverRule
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DomainName { get; set; }

        public string RuleType { get; set; }

        public string Status { get; set; }
    }

    public class ListResolverEndpointsRequest
    {
        public List<Filter> Filters { get; set; } = new List<Filter>();
    }

    public class ListResolverEndpointsResponse
    {
        public List<ResolverEndpoint> ResolverEndpoints { get; set; }
    }

    public class ListResolverRulesRequest
    {
    }

    public class ListResolverRulesResponse
    {
        public List<ResolverRule> ResolverRules { get; set; }
    }
}
