/*
 * Builds one session's fields from a JSON token returned by a ScreenConnect server, using that
 * server's settings to choose which keys and formats to read. The constructor assigns a group,
 * reads host name, id, name and token, and derives the host and guest connected flags.
 * ServerVersion picks the session name key, while the version parsed from ServerName picks how the
 * token is decoded. A missing host key or launch parameter object makes the constructor throw.
 */
using System;
using Newtonsoft.Json.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect;

namespace Daldevel.RemoteDesktopManager.Business.Helpers.ScreenConnect
{
    public class ScreenConnectSession
    {
        public ScreenConnectSession(ScreenConnectServer server, string collection, JToken session, int overrideGroup = 0)
        {
            this.Server = server;

            // Checks run in order: "All Machines" or override 2 gives Machines, else "All
            // Meetings" or override 1 gives Meetings, else Sessions; so collection "All Machines"
            // with override 1 still yields Machines.
            if (collection == ScreenConnectConsts.CollectionMachines || overrideGroup == 2)
            {
                this.Group = ScreenConnectSessionGroup.Machines;
            }
            else if (collection == ScreenConnectConsts.CollectionMeetings || overrideGroup == 1)  
            { 
                this.Group = ScreenConnectSessionGroup.Meetings;
            }
            else
            {
                this.Group = ScreenConnectSessionGroup.Sessions;
            }

            this.HostName = session[ScreenConnectConsts.Host].ToString();           
            this.SessionID = (string)session[ScreenConnectConsts.LaunchParameter][ScreenConnectConsts.SessionID];

            // ServerVersion below 4, such as the default 2, reads the "t" key; 4 and up reads "i".
            if (server.ServerVersion < 4)
            {
                this.SessionName = (string)session[ScreenConnectConsts.LaunchParameter][ScreenConnectConsts.SessionName];
            }
            else
            {                
                this.SessionName = (string)session[ScreenConnectConsts.LaunchParameter][ScreenConnectConsts.SessionNameV4];
            }
            
            // Expects ServerName like "Product/6.7.1234-x": the part after the first slash, cut at
            // the first dash, is parsed to 6.7.1234; a name without a slash throws
            // IndexOutOfRangeException.
            Version version = System.Version.Parse(server.ServerName.Split('/')[1].Split('-')[0]);

            // From 6.6 on, the token is read as a byte array and re-encoded as base64; older
            // servers send it as a string used directly.
            if ( version >= Version.Parse("6.6"))
            {
                var sessionToken = Convert.ToBase64String(session[ScreenConnectConsts.LaunchParameter][ScreenConnectConsts.SessionToken].ToObject<Byte[]>());
                this.SessionToken = sessionToken;
            }
            else
            {
                this.SessionToken = (string)session[ScreenConnectConsts.LaunchParameter][ScreenConnectConsts.SessionToken];
            }

            // Both keys must be present for this path, and "1" means connected; if either is
            // missing, the flags come from the "acs" list instead.
            if (session[ScreenConnectConsts.HostConnected] != null && session[ScreenConnectConsts.GuestConnected] != null)
            {
                this.HostConnected = session[ScreenConnectConsts.HostConnected].ToString() == "1";
                this.GuestConnected = session[ScreenConnectConsts.GuestConnected].ToString() == "1";
            }
            else
            {
                // Flags start false and are only set true here, so any matching entry is enough: a
                // "pt" of "1" marks the host connected, "2" the guest, and other or empty values
                // are ignored.
                foreach (JToken subSession in session["acs"])
                {
                    var processType = (string)subSession[@"pt"];
                    if (!string.IsNullOrEmpty(processType))
                    {
                        if (processType == "1")
                        {
                            this.HostConnected = true;
                        }
                        if (processType == "2")
                        {
                            this.GuestConnected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not set by the constructor, so it keeps its default until assigned.
        /// </summary>
        public ScreenConnectConnectionType ConnectionType {get;set;}

        public ScreenConnectSessionGroup Group { get; set; }

        public bool GuestConnected { get; set; }

        public bool HostConnected { get; set; }

        public string HostName { get; set; }

        public ScreenConnectServer Server { get; set; }

        public string SessionID { get; set; }

        public string SessionName { get; set; }

        public string SessionToken { get; set; }
    }
}
