using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PrivateSearchStringResult
    {
        private List<(string, PrivateSearchStringResultType)> instances;
        public PrivateSearchStringResult(List<(string, PrivateSearchStringResultType)> instances)
        {
            Instances = instances;
        }

        public PrivateSearchStringResultType Type { get; set; }

        public List<(string, PrivateSearchStringResultType)> Instances 
        {
            // A null backing list reads as a new list holding one empty Guid marked Invalid; that
            // list is not kept.
            get 
            {
                if (instances == null)
                {
                    var instances = new List<(string, PrivateSearchStringResultType)>
                    {
                        (Guid.Empty.ToString(), PrivateSearchStringResultType.Invalid)
                    };

                    return instances;
                }

                return instances;
            }
            set
            {
                instances = value;
            }
        }

        /// <summary>
        /// Returns the private connection id found or try showing a select list if prompt is set to true.
        /// </summary>
        /// <param name="prompt">Show the selection list if set to true, and if no result was found</param>
        /// <returns></returns>
        public string GetConnectionID(bool prompt = false)
        {
            // An empty list gives the empty Guid. A null list is not caught here, since the
            // comparison is false, and the placeholder from Instances then yields no Valid
            // entries.
            if (instances?.Count < 1)
                return Guid.Empty.ToString();

            var validInstances = Instances.Where(i => i.Item2 == PrivateSearchStringResultType.Valid).Select(s => s.Item1).ToList();

            if (validInstances.Count < 1)
            {
                //No results while the option is open, show list anyway
                if (OptionService.Options.SearchForSimilarCredentialsOnEmptyPrivateVaultSearchResult && prompt)
                {
                    var similarInstances = Instances.Where(i => i.Item2 == PrivateSearchStringResultType.Similar).Select(s => s.Item1).ToList();
                    return PrivateConnectionService.SelectConnectionFromList(similarInstances) ;

                }
                else
                    return Guid.Empty.ToString();
            }

            // One Valid entry, or no prompt, returns the first Valid entry; the list is shown only
            // for two or more when prompting.
            if (validInstances.Count == 1 || (!prompt && validInstances.Count > 0))
            {
                return validInstances[0];
            }

            return PrivateConnectionService.SelectConnectionFromList(validInstances);
        }
    }
}
