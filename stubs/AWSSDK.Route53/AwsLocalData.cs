// Stand-in support for AWSSDK.Route53, AWSSDK.Route53Domains and AWSSDK.Route53Resolver (not
// served by NuGet; the rest of the AWS SDK is): the AWS service is not here, so each access key's
// resources live in the local "aws-route53" data (see Stubs.LocalData): [{ "AccessKeyId",
// "SecretAccessKey", "HostedZones": [{ "Id", "Name", "ResourceRecordSets": [...] }],
// "TrafficPolicySummaries", "Domains", "Operations", "ResolverEndpoints", "ResolverRules" }].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Amazon.Runtime;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Amazon
{
    internal static class AwsLocalData
    {
        /// <summary>
        /// The account of the key pair; else the service's error, made by newException.
        /// </summary>
        internal static JObject Account<TException>(string accessKeyId, string secretAccessKey, Func<string, ErrorType, string, string, HttpStatusCode, TException> newException)
            where TException : AmazonServiceException
        {
            var account = LocalData.Read("aws-route53").OfType<JObject>().FirstOrDefault(a => (string)a["AccessKeyId"] == accessKeyId);
            if (account == null || (string)account["SecretAccessKey"] != secretAccessKey)
            {
                throw newException("The security token included in the request is invalid.", ErrorType.Sender, "InvalidClientTokenId", Guid.NewGuid().ToString(), HttpStatusCode.Forbidden);
            }
            return account;
        }

        internal static List<T> List<T>(JToken parent, string name)
        {
            return parent[name]?.ToObject<List<T>>() ?? new List<T>();
        }
    }
}
