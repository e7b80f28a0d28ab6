using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core;
using Daldevel.Hub.Core.Authentication;
using Daldevel.Hub.Core.Entities;
using Daldevel.RemoteDesktopManager.Business;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelHubImporterManager
    {
        public static HubClient HubClient;
        private static byte[] hubKey;

        public static Boolean IsLogged { get; set; }

        public static Connection[] ChangeConnectionsIDs(Connection[] connections)
        {
            List<Connection> newConnectionList = new List<Connection>();
            List<KeyValuePair<string, string>> dicIdsToChange = new List<KeyValuePair<string, string>>();

            foreach (var conn in connections)
            {
                // The new IDs are chosen once for the whole batch before any entry is rewritten.
                // Entries that refer to each other therefore end up agreeing on the same new ID.
                dicIdsToChange.Add(new KeyValuePair<string, string>(conn.ID.ToString(), Guid.NewGuid().ToString()));
            }

            int count = 0;
            try
            {
                foreach (var conn in connections)
                {
                    count++;
                    // The wait indicator is shown again for every entry and hidden only once, in
                    // the finally block, even if an entry throws.
                    UIService.ShowWaitProgress(Properties.MsgResources.ChangingConnectionIDs);

                    // The clone is serialized, so the ID rewrite works on a copy and the caller's
                    // connections keep their old IDs.
                    var newConn = conn.Clone(true, true);
                    var connStringAfterChanges = SerializationManager.SaveObjectToString(newConn);
                    foreach (var keyValuePair in dicIdsToChange)
                    {
                        // Each old ID is treated as a regular expression and replaced across the
                        // whole serialized text, so every reference to a copied entry, not only
                        // its own ID field, points at the new ID. A GUID string holds only hex
                        // digits and hyphens, so it matches literally.
                        connStringAfterChanges = Regex.Replace(connStringAfterChanges, keyValuePair.Key, keyValuePair.Value);
                    }

                    var connAfterChangesID = SerializationManager.LoadObjectFromString(connStringAfterChanges, typeof(Connection), true) as Connection;

                    // An entry that does not load back from the rewritten text is left out, so the
                    // result can be shorter than the input.
                    if(connAfterChangesID != null)
                    {
                        newConnectionList.Add(connAfterChangesID);
                    }
                }
            }
            finally
            {
                UIService.HideWaitProgress();
            }
            return newConnectionList.ToArray();
        }

        public static async Task<bool> Connect(string host, string username)
        {
            if (String.IsNullOrEmpty(host))
            {
                return false;
            }

            // A host given without a scheme gets HTTPS. Any value that already starts with "http",
            // in any case, is kept as typed.
            if (!host.ToLowerInvariant().StartsWith("http"))
            {
                host = "https://" + host;
            }

            HubAuthenticationResponse response = await HubAuthenticationManager.ConnectToHub(host, username, OnHandleException);
                        
            if (response.isSuccess)
            {
                DaldevelHubImporterManager.HubClient = response.HubClient;
                // The key is kept together with the client because every later conversion and
                // vault read passes both.
                DaldevelHubImporterManager.hubKey = response.HubKey;
            }
            else
            {
                UIManager.ShowErrorMessage(response.ErrorMessage);
                return false;
            }

            return true;
        }

        public static Vault[] GetVaults()
        {
            var result = HubClientUtils.GetVaults(HubClient);

            // Item2 holds the error. On failure the caller gets null, not an empty array.
            if (result.Item2 != null)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(result.Item2);
                UIManager.ShowErrorMessage(String.Format(Properties.MsgResources.AnErrorOccuredX, result.Item2.Message));
                return null;
            }

            return result.Item1;
        }

        public static Boolean ImportEntry(Connection connection, Guid vaultID)
        {
            try
            {
                var entry = HubClientUtils.ConvertConnectionToEntry(HubClient, connection, vaultID.ToString(), hubKey, false);
                HubClient.PutEntry(vaultID, entry.Id, entry);
                return true;
            }
            catch(Exception e)
            {
                LogManager.LogSilentError(e, true);
            }

            return false;
        }

        /// <summary>
        /// This adds every prefix of a backslash-separated group, for example "A\B\" gives "A" and
        /// "A\B". It skips prefixes already queued or already in the vault, so parents come before
        /// children and none repeat.
        /// </summary>
        private static void AddGroupAndGroupPath(string group, List<string> foldersToCreate, List<string> foldersInHub)
        {
            if (!String.IsNullOrEmpty(group))
            {
                var groups = group.TrimEnd('\\').Split('\\');

                String groupPath = String.Empty;

                foreach (var g in groups)
                {
                    if (!String.IsNullOrEmpty(groupPath))
                    {
                        groupPath = groupPath + "\\" + g;
                    }
                    else
                    {
                        groupPath = g;
                    }

                    if (!foldersToCreate.Contains(groupPath) && !foldersInHub.Contains(groupPath))
                    {
                        foldersToCreate.Add(groupPath);
                    }
                }
            }
        }

        private static void CheckForDuplicateAndCreateMissingFoldersForImport(List<Connection> connectionsToImport, Guid vaultID, List<Connection> failedImportConnections)
        {
            List<string> foldersToCreate = new List<string>();
            List<string> foldersInHub = new List<string>();
            List<Connection> HubConnections = HubClientUtils.GetConnectionsFromHubVault(HubClient, hubKey, vaultID);
            List<Connection> hubRdmConnections = new List<Connection>();

            if (HubConnections != null && HubConnections.Count > 0)
            {
                hubRdmConnections = HubConnections.Where(c => c.ConnectionType == ConnectionType.Group).ToList();
            }

            // The list is walked backward because entries are removed from it during the loop.
            for (int i = connectionsToImport.Count -1; i >= 0; i--)
            {
                var conn = connectionsToImport[i];
                if (HubConnections != null)
                {
                    foreach (var hubConn in hubRdmConnections)
                    {
                        // An entry matching a vault folder entry is dropped from the import, but
                        // it is not added to the failed list.
                        if (conn.CompareTo(hubConn) == 0)
                        {
                            connectionsToImport.Remove(conn);
                        }
                        else
                        {
                            if (!foldersInHub.Contains(hubConn.Group))
                            {
                                foldersInHub.Add(hubConn.Group);
                            }
                        }
                    }

                    foreach (var hubConn in HubConnections)
                    {
                        // An entry whose ID already exists in the vault is reported as failed and
                        // removed, so it is never overwritten.
                        if (conn.ID == hubConn.ID)
                        {
                            LogManager.LogSilentError(String.Format(Properties.MsgResources.FailedToImportEntryXBecauseAnEntryWithTheSameIDAlreadyExistsInYourHub, conn.Name), false);
                            failedImportConnections.Add(conn);
                            connectionsToImport.Remove(conn);
                        }
                        else
                        {
                            AddGroupAndGroupPath(conn.Group, foldersToCreate, foldersInHub);
                        }
                    }

                    // An empty vault list never enters the loop above, so folder paths must be
                    // gathered here too.
                    if (HubConnections.Count == 0)
                    {
                        AddGroupAndGroupPath(conn.Group, foldersToCreate, foldersInHub);
                    }
                }
            }

            // Folder paths that the imported group entries already cover are taken off the
            // creation list.
            foreach (var folder in connectionsToImport.Where(c => c.ConnectionType == ConnectionType.Group))
            {
                if (foldersToCreate.Contains(folder.Group))
                {
                    foldersToCreate.Remove(folder.Group);
                }
            }
        }

        private static void OnHandleException(object sender, Exception e)
        {
            LogManager.LogSilentErrorWithoutErrorHandling(e);
        }
    }
}
