/*
 * Keeps a process-wide, in-memory list of HttpBrowserLinkerInfo entries keyed by Id, created
 * lazily on first use, and lookups consume the entry, so each added item can be fetched only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public static class HttpBrowserLinkerInfoManager
    {
        private static List<HttpBrowserLinkerInfo> httpBrowserLinkerInfos { get; set; }
        private static List<HttpBrowserLinkerInfo> HttpBrowserLinkerInfos
        {
            get
            {
                if(httpBrowserLinkerInfos == null)
                {
                    httpBrowserLinkerInfos = new List<HttpBrowserLinkerInfo>();
                }

                return httpBrowserLinkerInfos;
            }
        }

        public static void AddHttpBrowserLinkerInfo(HttpBrowserLinkerInfo httpBrowserLinkerInfo)
        {
            HttpBrowserLinkerInfos.Add(httpBrowserLinkerInfo);
        }

        public static void DeleteHttpBrowserLinkerInfo(Guid id)
        {
            // Removes every entry with the id, since Add does not prevent duplicates.
            HttpBrowserLinkerInfos.RemoveAll(s => s.Id == id);
        }

        public static HttpBrowserLinkerInfo GetHttpBrowserLinkerInfo(Guid id)
        {
            var httpBrowserLinkerInfo = HttpBrowserLinkerInfos.FirstOrDefault(i => i.Id == id);
            // Removing right after the read makes the lookup one-shot: a second call with the same
            // id returns null, and any duplicates are dropped too.
            DeleteHttpBrowserLinkerInfo(id);
            return httpBrowserLinkerInfo;
        }
    }
}
