/*
 * Caches one logged-in RDMO web API client per id in a static dictionary. Get returns the cached
 * client, or creates one through RDMOService, logs it in and stores it. Remove drops an entry, and
 * the Guid overloads key by the Guid's string form.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients
{
    public class RDMOWebApiClientRegistry
    {
        /// <summary>
        /// Shared across all callers; an entry lives until Remove is called for its id.
        /// </summary>
        private static readonly Dictionary<string, RDMOWebApiClient> cloudInstances = new Dictionary<string, RDMOWebApiClient>();

        private static RDMOWebApiClient CreateClient()
        {
            // The as cast yields null when the service returns any other client type.
            return RDMOService.CreateCloudClient() as RDMOWebApiClient;
        }

        public static RDMOWebApiClient Get(Guid id)
        {
            return Get(id.ToString());
        }

        public static RDMOWebApiClient Get(String id)
        {
            if (cloudInstances.ContainsKey(id))
            {
                return cloudInstances[id];
            }
            else
            {
                var client = CreateClient();
                // Login runs before the client is stored, so if it throws, nothing is cached and
                // the next Get tries again.
                client.Login(null,null, true, UIResources.lblApplication, "");

                cloudInstances.Add(id, client);

                return client;
            }
        }

        public static void Remove(Guid id)
        {
            Remove(id.ToString());
        }

        public static void Remove(String id)
        {
            // Removing an id that is not cached does nothing.
            cloudInstances.Remove(id);
        }
    }
}
