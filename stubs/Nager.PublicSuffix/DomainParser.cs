// Stands in for the Nager.PublicSuffix library (not served by NuGet here): only the members the program calls.
// DomainParser reads the rules of the Public Suffix List (public_suffix_list.dat, https://publicsuffix.org) and
// finds the registrable domain of a host name by the list's own algorithm (wildcards, exceptions, "*" default).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nager.PublicSuffix
{
    /// <summary>Gives the rules of the Public Suffix List, one per line.</summary>
    public interface ITldRuleProvider
    {
        IEnumerable<string> BuildAsync();
    }

    /// <summary>Reads the rules from a copy of public_suffix_list.dat.</summary>
    public class FileTldRuleProvider : ITldRuleProvider
    {
        private readonly string fileName;

        public FileTldRuleProvider(string fileName)
        {
            this.fileName = fileName;
        }

        public IEnumerable<string> BuildAsync()
        {
            return File.ReadAllLines(this.fileName);
        }
    }

    /// <summary>A host name split by the list: the public suffix, the registrable domain and what is in front.</summary>
    public class DomainInfo
    {
        public string Domain { get; set; }

        public string Hostname { get; set; }

        public string RegistrableDomain { get; set; }

        public string SubDomain { get; set; }

        public string TLD { get; set; }
    }

    public class DomainParser
    {
        private readonly HashSet<string> exceptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> rules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> wildcards = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public DomainParser(ITldRuleProvider ruleProvider)
        {
            foreach (string raw in ruleProvider.BuildAsync())
            {
                string line = raw.Trim();
                int space = line.IndexOfAny(new[] { ' ', '\t' });
                if (space >= 0)
                {
                    line = line.Substring(0, space);
                }

                if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
                {
                    continue;
                }

                if (line.StartsWith("!", StringComparison.Ordinal))
                {
                    this.exceptions.Add(line.Substring(1));
                }
                else if (line.StartsWith("*.", StringComparison.Ordinal))
                {
                    this.wildcards.Add(line.Substring(2));
                }
                else
                {
                    this.rules.Add(line);
                }
            }
        }

        /// <summary>The parts of a host name (a path or port after it is ignored); null for an empty one.</summary>
        public DomainInfo Get(string domain)
        {
            if (string.IsNullOrWhiteSpace(domain))
            {
                return null;
            }

            string host = domain.Trim();
            int cut = host.IndexOfAny(new[] { '/', ':', '?', '#' });
            if (cut >= 0)
            {
                host = host.Substring(0, cut);
            }

            host = host.TrimEnd('.').ToLowerInvariant();
            string[] labels = host.Split('.');
            int suffixLabels = this.SuffixLabelCount(labels);
            var info = new DomainInfo { Hostname = host };
            if (suffixLabels >= labels.Length)
            {
                // The host is a public suffix itself: nothing registrable.
                info.TLD = host;
                return info;
            }

            info.TLD = string.Join(".", labels.Skip(labels.Length - suffixLabels));
            info.Domain = labels[labels.Length - suffixLabels - 1];
            info.RegistrableDomain = info.Domain + "." + info.TLD;
            info.SubDomain = labels.Length - suffixLabels - 1 > 0 ? string.Join(".", labels.Take(labels.Length - suffixLabels - 1)) : null;
            return info;
        }

        private int SuffixLabelCount(string[] labels)
        {
            int best = 1; // the default rule "*"
            for (int start = 0; start < labels.Length; start++)
            {
                string candidate = string.Join(".", labels.Skip(start));
                int count = labels.Length - start;
                if (this.exceptions.Contains(candidate))
                {
                    // An exception rule wins: the suffix is the rule minus its first label.
                    return count - 1;
                }

                if (this.rules.Contains(candidate) && count > best)
                {
                    best = count;
                }

                if (start > 0 && this.wildcards.Contains(candidate) && count + 1 > best)
                {
                    best = count + 1;
                }
            }

            return best;
        }
    }
}
