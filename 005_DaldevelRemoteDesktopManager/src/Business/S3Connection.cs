using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of s3 entries, kept on the entry.
    /// </summary>
    public class S3Connection
    {
        public string AccessKeyId { get; set; }

        public AmazonRegionEndpoint AmazonRegionEndpoint { get; set; }

        public S3ProviderType S3Provider { get; set; }

        public string SecretAccessKeyID { get; set; }

        public string ServiceURL { get; set; }
    }
}
