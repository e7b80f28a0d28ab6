// Stand-in for Nager.PublicSuffix (not served by NuGet): DomainParser, FileTldRuleProvider and
// DomainInfo as HttpBrowserLinker calls them. It reads a public suffix list file (one rule a line,
// "//" comments, "*." wildcards, "!" exceptions) and finds the registrable domain of a host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nager.PublicSuffix
{
    public interface ITldRuleProvider
    {
        IEnumerable<string> BuildRules();
    }

    public class FileTldRuleProvider : ITldRuleProvider
    {
        private readonly string fileName;

        public FileTldRuleProvider(string fileName)
        {
            this.fileName = fileName;
        }

        public IEnumerable<string> BuildRules()
        {
            return File.ReadAllLines(fileName)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("//"))
                .Select(line => line.Split(' ', '\t')[0].ToLowerInvariant());
        }
    }

    public class DomainInfo
    {
        public string Domain { get; set; }

        public string TLD { get; set; }

        public string SubDomain { get; set; }

        public string RegistrableDomain { get; set; }

        public string Hostname { get; set; }
    }

    public class DomainParser
    {
        private readonly HashSet<string> rules;

        public DomainParser(ITldRuleProvider ruleProvider)
        {
            rules = new HashSet<string>(ruleProvider.BuildRules());
        }

        public DomainInfo Get(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("Domain is empty", nameof(domain));
            }

            var host = domain.Split('/', '?', '#')[0].Split(':')[0].Trim().TrimEnd('.').ToLowerInvariant();
            var labels = host.Split('.');
            if (labels.Any(string.IsNullOrEmpty))
            {
                throw new ArgumentException("Invalid domain " + domain, nameof(domain));
            }

            // The longest matching rule wins; an exception rule takes one label off; no rule means "*".
            int suffixLength = 1;
            for (int i = labels.Length; i >= 1; i--)
            {
                var candidate = string.Join(".", labels.Skip(labels.Length - i));
                var wildcard = "*." + string.Join(".", labels.Skip(labels.Length - i + 1));
                if (rules.Contains("!" + candidate))
                {
                    suffixLength = i - 1;
                    break;
                }
                if (rules.Contains(candidate) || (i > 1 && rules.Contains(wildcard)))
                {
                    suffixLength = i;
                    break;
                }
            }

            var info = new DomainInfo { Hostname = host, TLD = string.Join(".", labels.Skip(labels.Length - suffixLength)) };
            if (labels.Length > suffixLength)
            {
                info.Domain = labels[labels.Length - suffixLength - 1];
                info.RegistrableDomain = info.Domain + "." + info.TLD;
                info.SubDomain = labels.Length > suffixLength + 1 ? string.Join(".", labels.Take(labels.Length - suffixLength - 1)) : null;
            }
            return info;
        }
    }
}
