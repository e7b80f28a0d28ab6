/*
 * Answers whether hosts are reachable and resolves addresses for connections. Reachability checks
 * use ICMP ping, TCP connects and HTTP requests. IsOnline picks a method per call: IsOnlinePing
 * repeats the private ExecutePing up to PacketCount times and stores the resolved address in the
 * parameters. IsOnlinePortScan takes the port from the host text or the parameters and tries the
 * host name before the resolved IP. The SendPing overloads check their arguments, then run an
 * external ping program and turn its exit code into an IPStatus. Per-connection availability lives
 * in the status table: SetIsOnlineStatus writes it and GetIsOnlineResult reads it, both under a
 * lock on that table. The class also reads IP/MAC pairs from arp output and sends wake-on-LAN
 * packets through a remote command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Threading;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PingManager
    {
        #region struct

        /// <summary>
        /// One IP/MAC pair taken from a single match in arp output.
        /// </summary>
        private struct MacIpPair
        {
            public string MacAddress;
            public string IpAddress;
        }

        #endregion

        /// <summary>
        /// Packet count passed to the ping program as -c.
        /// </summary>
        private const int DefaultCount = 1;

        #region variables

        /// <summary>
        /// Cached local host name, filled on first use of HostName.
        /// </summary>
        private static string hostName;
        /// <summary>
        /// null means not fetched yet; an empty string records a failed fetch and is returned
        /// without retrying.
        /// </summary>
        private static string publicIP;

        private static readonly List<CheckOnlineInfo> checkOnlineInfoList = new List<CheckOnlineInfo>(); // store all ping requests

        /// <summary>
        /// Empty payload used by the two-argument SendPing.
        /// </summary>
        private static readonly byte[] default_buffer = new byte[0];

        /// <summary>
        /// Maps a connection ID to its last ConnectionIsAvailable value; every access locks on this
        /// table.
        /// </summary>
        private static readonly Hashtable status = new Hashtable();

        #endregion

        #region properties

        /// <summary>
        /// Only consulted for connections in the mode between Yes and No (see CanCheckIsOnline).
        /// </summary>
        public static bool CheckForServerAvailability => OptionManager.Options.CheckForServerAvailability;

        public static string HostName
        {
            get
            {
                if (string.IsNullOrEmpty(hostName))
                {
                    hostName = Dns.GetHostName();
                }

                return hostName;
            }
        }

        /// <summary>
        /// Resolved on every read, not cached; returns the first IPv4 address ("InterNetwork" is
        /// the name of AddressFamily.InterNetwork), or an empty string if there is none.
        /// </summary>
        public static string LocalIP
        {
            get
            {
                var ipHostInfo = Dns.GetHostEntry(HostName);

                foreach (var address in ipHostInfo.AddressList)
                {
                    if (address.AddressFamily.ToString() == "InterNetwork")
                    {
                        return address.ToString();
                    }
                }

                return string.Empty;
            }
        }

        public static string PublicIP
        {
            get
            {
                if (publicIP != null)
                {
                    return publicIP;
                }

                // A successful or failed fetch is cached for the rest of the process. Only a null
                // response stream returns early without caching, so that case is retried on the
                // next read.
                try
                {
                    string result;
                
                    // Fetches an HTTP page from a public address-echo service and reads the whole
                    // body.
                    using (WebResponse webResponse = WebRequest.Create("http://checkip.dyndns.org/").GetResponse())
                    {
                        var responseStream = webResponse.GetResponseStream();
                        if (responseStream == null)
                        {
                            return string.Empty;
                        }

                        using (var sr = new System.IO.StreamReader(responseStream))
                        {
                            result = sr.ReadToEnd();
                        }
                    }

                    // extract IP from result
                    var addressStart = result.IndexOf("Address: ") + 9;
                    // Extraction relies on the page body having the form "Address:
                    // x.x.x.x</body>"; the 9 skips the length of "Address: ". If the marker is
                    // missing, IndexOf gives -1 so addressStart becomes 8 and Substring may throw, which
                    // the catch turns into an empty cached value.
                    var bodyEnd = result.LastIndexOf("</body>", StringComparison.Ordinal);
                    publicIP = result.Substring(addressStart, bodyEnd - addressStart);
                }
                catch (Exception e)
                {
                    LogManager.LogDebug(e, false, true);
                    publicIP = string.Empty;
                }

                return publicIP;
            }
        }

        #endregion

        #region public method

        /// <summary>
        /// The connection's own Yes or No setting overrides the global option; any other mode falls
        /// back to the option.
        /// </summary>
        public static bool CanCheckIsOnline(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.PingConnectionMode == PingConnectionMode.Yes)
            {
                return true;
            }

            if (connection.PingConnectionMode == PingConnectionMode.No)
            {
                return false;
            }

            return CheckForServerAvailability; // "Smart" mode, we check based on the option
        }

        public static void CancelCheckIsOnlineAsync() { }

        /// <summary>
        /// Sends pingCount echoes, each with a 32-byte buffer, TTL 128 and fragmentation allowed.
        /// It returns true only if every reply succeeds, and pingCount 0 returns true without
        /// sending. Each success waits PingContinuousWaitTime and then 250 ms more. With pingCount
        /// 3 and a 1000 ms wait time, a fully successful run takes at least 3 × 1250 = 3750 ms plus
        /// round trips.
        /// </summary>
        public static bool ExecutePing(IPAddress ipaddress, int pingTimeout, int pingCount)
        {
            int pingThreadWaitTime = OptionManager.Options.PingContinuousWaitTime; // Time between pings during continuous mode

            try
            {
                var ip = ipaddress;
                var pingTimeoutLocal = pingTimeout;

                var options = new PingOptions(128, false);
                var p = new Ping();

                var buffer = new byte[32];
                var roundTrip = new List<long>();
                for (int i = 0; i < pingCount; i++)
                {
                    PingReply pingReply = p.Send(ip, pingTimeoutLocal, buffer, options);

                    // Any status other than Success, including a missing reply, stops the loop at
                    // once with false.
                    switch (pingReply?.Status)
                    {
                        case null:
                            return false;

                        case IPStatus.Success:
                            roundTrip.Add(pingReply.RoundtripTime);

                            Thread.Sleep(pingThreadWaitTime);
                            break;

                        case IPStatus.TimedOut:
                            return false;

                        default:
                            return false;
                    }

                    Thread.Sleep(250);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// timeout is in seconds, not milliseconds: 5 waits up to five seconds. A connect that
        /// completes but failed throws from EndConnect and returns false.
        /// </summary>
        public static bool ExecutePortScan(string host, int port, int timeout)
        {
            using (var tcpclient = new TcpClient())
            {
                var result = tcpclient.BeginConnect(host, port, null, null);
                var waithandle = result.AsyncWaitHandle;
                try
                {
                    if (!result.AsyncWaitHandle.WaitOne(new TimeSpan(0, 0, timeout), false))
                    {
                        tcpclient.Close();
                        return false;
                    }

                    tcpclient.EndConnect(result);
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    // Closes the wait handle on every path, including the early timeout return.
                    waithandle.Close();
                }

                return true;
            }
        }

        /// <summary>
        /// Waits a fixed 3000 ms. A refused connect surfaces from Wait as an AggregateException,
        /// and an out-of-range port as ArgumentOutOfRangeException; both give false.
        /// </summary>
        public static bool ExecutePortScan(string host, int port)
        {
            var client = new TcpClient();

            try
            {
                if (!client.ConnectAsync(host, port).Wait(3000))
                {
                    client.Close();
                    return false;
                }

                client.GetStream().Close();
                client.Close();
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }
            catch (AggregateException)
            {
                // Wait wraps a refused or failed connect.
                client.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty array rather than null on failure, optionally after showing an error
        /// with the host text.
        /// </summary>
        public static IPAddress[] GetHostIPAddresses(string host, bool showErrorMessage)
        {
            try
            {
                return Dns.GetHostAddresses(host);
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);

                if (showErrorMessage)
                {
                    var message = MsgResources.UnableToResolveHostName + host;
                    UIService.ShowErrorMessage(message);
                }

                return new IPAddress[] { };
            }
        }

        /// <summary>
        /// Gets the host name from a text IP or a hostname. GetHostName with an IP address will return the resolved host name.
        /// This method is compatible with IPV6 address
        /// </summary>
        /// <param name="host">A string containing the IP address o hostname to resolve</param>
        /// <returns>A string containing the netbios name, If the request fail, returns the host variable.</returns>
        public static string GetHostName(string host, bool showErrorMessage)
        {
            try
            {
                IPAddress ip;
                if (IPAddress.TryParse(host, out ip))
                {
                    //Execute a DNS query to get the hostname from the ip
                    host = Dns.GetHostEntry(ip.ToString()).HostName;
                }

                return host;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);

                if (showErrorMessage)
                {
                    var message = MsgResources.UnableToResolveHostName + host;
                    UIService.ShowErrorMessage(message);
                }
                else
                {
                    return host;
                }

                return null;
            }
        }

        /// <summary>
        /// Return the cached availability from the last checkisonline call
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static ConnectionIsAvailable GetIsOnlineResult(Connection connection)
        {
            // Unknown means checking is disabled for this connection. NotSupported covers both a
            // connection type without ping support and a connection with no stored result yet.
            if (connection == null || !CanCheckIsOnline(connection))
            {
                return ConnectionIsAvailable.Unknown;
            }

            if (!ConnectionTypeManager.SupportPing(connection.ConnectionType, connection.ConnectionSubType))
            {
                return ConnectionIsAvailable.NotSupported;
            }

            lock (status)
            {
                if (!status.ContainsKey(connection.ID))
                {
                    return ConnectionIsAvailable.NotSupported;
                }

                return (ConnectionIsAvailable)status[connection.ID];
            }
        }

        /// <summary>
        /// Runs arp on every call. It returns the MAC of the first pair whose IP text equals host
        /// exactly, uppercased, or null, so a host name only matches if arp printed that same text.
        /// </summary>
        public static string GetMACAddress(string host)
        {
            // Dictionary is used to query MAC address only once from system
            // No need to execute arp command for every connection "is online" check.
            var macs = GetAllMacAddressesAndIppairs();
            var index = macs.FindIndex(x => x.IpAddress == host);
            return index >= 0 ? macs[index].MacAddress.ToUpper() : null;
        }

        public static bool IsOnline(IsOnlineParameter parameters)
        {
            switch (parameters.Method)
            {
                case PingConnectionMethod.Ping:
                    return IsOnlinePing(parameters);
                // A host that does not answer the ping is then tried on its port.
                case PingConnectionMethod.PingThenScanCommonPort:
                    return IsOnlinePing(parameters) || IsOnlinePortScan(parameters);
                case PingConnectionMethod.ScanCommonPort:
                    return IsOnlinePortScan(parameters);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Tries each alternate host in order, after variable expansion, and returns the first one
        /// found online, or null if none is.
        /// </summary>
        public static string IsOnlineAlternateHostList(Connection connection, IEnumerable<string> alternateHostList, PingConnectionMethod method)
        {
            // One parameter object is reused for every host; only Host and ResolvedHostIP are
            // changed per attempt.
            var isOnlineParameters = connection.ToIsOnlineParameter();
            isOnlineParameters.Method = method;

            foreach (var alternateHost in alternateHostList)
            {
                var hostNameFormatted = VariableManager.FormatAddhoc(alternateHost, false, connection);

                var progressMessage = MsgResources.PingingHostSpace + hostNameFormatted;
                if (isOnlineParameters.Method == PingConnectionMethod.ScanCommonPort)
                {
                    progressMessage = MsgResources.ScanningPortSpace + hostNameFormatted;
                }

                var returnHostNameFormatted = string.Empty;
                UIService.ShowWaitProgress(progressMessage, () =>
                {
                    isOnlineParameters.Host = hostNameFormatted;
                    // Cleared so the private ExecutePing resolves this host instead of reusing the
                    // previous host's address.
                    isOnlineParameters.ResolvedHostIP = null;

                    if (IsOnline(isOnlineParameters))
                    {
                        returnHostNameFormatted = hostNameFormatted;
                    }
                });

                // The result is read after ShowWaitProgress returns, so it depends on the action
                // having run by then.
                if (!string.IsNullOrEmpty(returnHostNameFormatted))
                {
                    return returnHostNameFormatted;
                }
            }

            return null;
        }

        public static bool IsUrlOnline(string url)
        {
            try
            {
                var http = (HttpWebRequest)WebRequest.Create(url);
                http.Timeout = 2000;

                // Only a 200 response counts as online; redirects followed to another status,
                // errors and the 2 second timeout all give false.
                // The response is closed, or the host's two connections stay taken and the next pings time out.
                using (var response = (HttpWebResponse)http.GetResponse())
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Parse throws for null or malformed text, which the catch turns into false.
        /// </summary>
        public static bool IsValidIP(string fromIp)
        {
            try
            {
                return !string.IsNullOrEmpty(IPAddress.Parse(fromIp).ToString());
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Takes host string that can be IP / Computer name or a full URL and tries to
        /// Resolve Computer Name or IP
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static IPAddress ResolveHostIP(string host, bool throwException = true)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            using (DebugStopwatchManager.Create($"ResolveHostIP {host}", true))
            {
                try
                {
                    return IPAddress.Parse(host);
                }
                catch
                {
                }

                try
                {
                    var hostEntry = Dns.GetHostEntry(BusinessManager.HelperService.TrimPort(host));

                    foreach (var ip in hostEntry.AddressList)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return ip;
                        }
                    }

                    return hostEntry.AddressList[0];
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Tries four sources in order: the connection's value as a literal IP, that value resolved
        /// by DNS (first address), the global option as a literal, and the option resolved by DNS.
        /// If all fail it uses the limited broadcast address. A failed lookup shows an error
        /// message before falling through to the next source.
        /// </summary>
        public static IPAddress ResolveWakeOnLANBroadcastIPAddress(Connection connection)
        {
            var isValid = IPAddress.TryParse(connection.WakeOnLANBroadcastIPAddress, out var ipAddress);

            if (!isValid)
            {
                var ipAddresses = GetHostIPAddresses(connection.WakeOnLANBroadcastIPAddress, true);
                isValid = IPAddress.TryParse(ipAddresses != null && ipAddresses.Any() ? ipAddresses[0].ToString() : string.Empty, out ipAddress);
            }

            if (!isValid)
            {
                isValid = IPAddress.TryParse(OptionManager.Options.WakeOnLANBroadcastIPAddress, out ipAddress);
            }

            if (!isValid)
            {
                var ipAddresses = GetHostIPAddresses(OptionManager.Options.WakeOnLANBroadcastIPAddress, true);
                isValid = IPAddress.TryParse(ipAddresses != null && ipAddresses.Any() ? ipAddresses[0].ToString() : string.Empty, out ipAddress);
            }

            if (!isValid)
            {
                ipAddress = IPAddress.Parse("255.255.255.255");
            }

            return ipAddress;
        }

        public static IPStatus SendPing(IPAddress address, int timeout)
        {
            return SendPing(address, timeout, default_buffer);
        }

        public static IPStatus SendPing(IPAddress address, int timeout, byte[] buffer)
        {
            return SendPing(address, timeout, buffer, new PingOptions());
        }

        /// <summary>
        /// Uses the first DNS address; a lookup with no results or an error throws to the caller.
        /// </summary>
        public static IPStatus SendPing(string hostNameOrAddress, int timeout, byte[] buffer, PingOptions options)
        {
            IPAddress[] addresses = Dns.GetHostAddresses(hostNameOrAddress);
            return SendPing(addresses[0], timeout, buffer, options);
        }

        /// <summary>
        /// Argument checks run before any process starts: a null address or buffer, a negative
        /// timeout, or a buffer over 65500 bytes throws.
        /// </summary>
        public static IPStatus SendPing(IPAddress address, int timeout, byte[] buffer, PingOptions options)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            if (timeout < 0)
                throw new ArgumentOutOfRangeException(nameof(timeout), $"{nameof(timeout)} must be non-negative integer");

            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));

            if (buffer.Length > 65500)
                throw new ArgumentException(nameof(buffer));

           return DoSendPing(address, timeout, buffer, options);
        }

        /// <summary>
        /// A missing MAC returns false without a message. A MAC that can't be converted shows an
        /// error. The port comes from the connection when it is positive, otherwise from the
        /// options.
        /// </summary>
        public static bool WakeUp(Connection connection)
        {
            string macAddress = connection.MetaInformation.MAC;

            if (string.IsNullOrEmpty(macAddress))
            {
                return false;
            }

            if (!Daldevel.Utils.MACAddressUtils.TryConvertToByteArray(macAddress, out byte[] macAddressByte))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.MACAddressMustContain6BytesSeparatedByColonX, macAddress));
                return false;
            }

            var ipAddress = ResolveWakeOnLANBroadcastIPAddress(connection);
            var port = connection.WakeOnLANPort > 0 ? connection.WakeOnLANPort : OptionManager.Options.WakeOnLanPort;

            try
            {
                // Any exception from the remote command is logged with the MAC value and turns
                // into false.
                RemoteCommandManager.Execute<object, WakeOnLANManager.SendMagicPacketParameters>(connection, RemoteCommands.WakeOnLANSendMagicPacket, null, new WakeOnLANManager.SendMagicPacketParameters{MacAddress = macAddressByte, BroadcastIPAddress = ipAddress, Port = port});
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                LogManager.LogDebug("WakeOnLAN failed, macAddress " + macAddress + " may be bad.", DebugLevel.Severe);
            }

            return false;
        }

        /// <summary>
        /// Parse GetIP Host address to resolve server ip address(ComputerNmeme or url)
        /// </summary>
        /// <param name="serverNameOrURL"></param>
        /// <returns></returns>
        public static bool GetResolvedConnetionIPAddress(string serverNameOrURL, out IPAddress resolvedAddress)
        {
            var result = false;
            IPAddress ipAddress = null;

            try
            {
                if (!IPAddress.TryParse(serverNameOrURL, out ipAddress))
                {
                    var hostInfo = Dns.GetHostEntry(serverNameOrURL);
                    if (hostInfo.AddressList != null && hostInfo.AddressList.Length > 0)
                    {
                        if (hostInfo.AddressList.Length == 1)
                        {
                            ipAddress = hostInfo.AddressList[0];
                            result = true;
                        }
                        else
                        {
                            // get the first one IPv4
                            foreach (IPAddress ip in hostInfo.AddressList)
                            {
                                if (ip.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    ipAddress = ip;
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex, true);
                result = false;
                ipAddress = null;
            }
            finally
            {
                // Assigned in finally so the out value is set on every path, including after an
                // exception.
                resolvedAddress = ipAddress;
            }

            return result;
        }

        #endregion

        #region private method

        /// <summary>
        /// The millisecond timeout becomes whole seconds as floor((timeout + 1000) / 1000). For
        /// example 2500 gives floor(3.5) = 3, and 0 gives 1, so the tool always waits at least a
        /// second.
        /// </summary>
        private static string BuildPingArgs(IPAddress address, int timeout, PingOptions options)
        {
            var cult = CultureInfo.InvariantCulture;
            var building = new StringBuilder();
            uint timeoutSeconds = Convert.ToUInt32(Math.Floor((timeout + 1000) / 1000d));
            // Packet count comes from DefaultCount and TTL from options.Ttl; -D is appended only
            // when DontFragment is set, then the address is added last.
            building.AppendFormat(cult, "-q -n -c {0} -t {1} -o -m {2} ", DefaultCount, timeoutSeconds, options.Ttl);

            if (options.DontFragment)
            {
                building.Append("-D ");
            }

            building.Append(address.ToString());

            return building.ToString();
        }

        /// <summary>
        /// The exit code sets the status. A run not finished within timeout milliseconds, or one
        /// exiting with 2, reports TimedOut; exit code 1 reports TtlExpired; anything else reports
        /// Success. A failure to start the process reports Unknown.
        /// </summary>
        private static IPStatus DoSendPing(
            IPAddress address, 
            int timeout, 
            byte[] buffer, 
            PingOptions options)
        {
            var ping = new Process();

            string pingArgs = BuildPingArgs(address, timeout, options);

            ping.StartInfo.FileName = "/sbin/ping";
            ping.StartInfo.Arguments = pingArgs;
            ping.StartInfo.CreateNoWindow = true;
            ping.StartInfo.UseShellExecute = false;
            ping.StartInfo.RedirectStandardOutput = true;
            ping.StartInfo.RedirectStandardError = true;
            try
            {
                ping.Start();
                // Both output streams are drained before waiting, so the tool doesn't block on
                // full output buffers.
                ping.StandardOutput.ReadToEnd();
                ping.StandardError.ReadToEnd();

                if (!ping.WaitForExit(timeout) || (ping.HasExited && ping.ExitCode == 2))
                {
                    // ping tool returns 2 if host couldnt be resolved, but we already resolved the address.
                    // in that condition 'ping' tool will not set the IPAddress field and break .net ping api
                    return IPStatus.TimedOut;
                }

                if (ping.ExitCode == 1)
                {
                    return IPStatus.TtlExpired;
                }
            }
            catch (Exception)
            {
                return IPStatus.Unknown;
            }
            finally
            {
                // Kills a still-running ping before disposing, so a timed-out check leaves no
                // process behind.
                if (ping != null)
                {
                    if (!ping.HasExited)
                    {
                        ping.Kill();
                    }
                    ping.Dispose();
                }
            }
            
            return IPStatus.Success;
        }
        /// <summary>
        /// An empty host after trimming the port gives NotSupported.
        /// </summary>
        private static ConnectionIsAvailable ExecutePing(IsOnlineParameter parameters)
        {
            var host = parameters.Host.TrimPort();
            if (string.IsNullOrEmpty(host))
            {
                return ConnectionIsAvailable.NotSupported;
            }

            IPAddress ip;

            try
            {
                // The resolved address is stored in the parameters, so repeated attempts from
                // IsOnlinePing resolve only once. An unresolved address is stored as null, and
                // Send then throws, which gives Offline.
                if (parameters.ResolvedHostIP == null)
                {
                    parameters.ResolvedHostIP = ResolveHostIP(host);
                }
                ip = parameters.ResolvedHostIP;
            }
            catch (Exception)
            {
                return ConnectionIsAvailable.Offline;
            }

            try
            {
                var ping = new Ping();

                var reply = ping.Send(ip, parameters.PingTimeout);

                // A missing reply gives NotSupported; any status other than Success gives Offline.
                switch (reply?.Status)
                {
                    case null:
                        return ConnectionIsAvailable.NotSupported;
                    case IPStatus.Success:
                        return ConnectionIsAvailable.Online;
                    default:
                        return ConnectionIsAvailable.Offline;
                }
            }
            catch (Exception)
            {
                return ConnectionIsAvailable.Offline;
            }
        }

        /// <summary>
        /// Uses Host unchanged with Port through the 3-second overload.
        /// </summary>
        private static ConnectionIsAvailable ExecutePortScan(IsOnlineParameter parameters) 
        {
            if (string.IsNullOrEmpty(parameters.Host))
            {
                return ConnectionIsAvailable.NotSupported;
            }

            if (ExecutePortScan(parameters.Host, parameters.Port))
            {
                return ConnectionIsAvailable.Online;
            }

            return ConnectionIsAvailable.Offline;
        }

        /// <summary>
        /// Connects without a timeout. Only SocketException is caught here; other exceptions, such
        /// as one for a null address, propagate to the caller.
        /// </summary>
        private static bool ExecutePortScan(IPAddress address, int port)
        {
            var client = new TcpClient();

            try
            {
                client.Connect(address, port);
                client.GetStream().Close();
                client.Close();
            }
            catch (SocketException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites each colon-separated hex group as two uppercase digits: "a:b:c" becomes
        /// "0A:0B:0C" after the trailing colon is dropped.
        /// </summary>
        private static string FormatMACAddress(string mac)
        {
            var digits = mac.Split(':');
            string formattedMAC = string.Empty;
            digits.ForEach(digit =>
            {
                formattedMAC += $"{Convert.ToInt32(digit, 16):X2}:";
            });

            return formattedMAC.Substring(0, formattedMAC.Length - 1);
        }

        private static List<MacIpPair> GetAllMacAddressesAndIppairs()
        {
            var ret = new List<MacIpPair>();
            var pProcess = new Process
            {
                StartInfo = { FileName = "arp", Arguments = "-a ", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }
            };
            pProcess.Start();
            string cmdOutput = pProcess.StandardOutput.ReadToEnd();
            // The ip group matches four groups of 1–3 digits with optional dots. The mac group
            // matches six pairs of hex digits with optional colons, ignoring case. Because . stops
            // at a newline and .* is greedy, each match stays on one line and mac takes the last
            // such sequence on it.
            string pattern = @"(?<ip>([0-9]{1,3}\.?){4}).*(?<mac>([a-f0-9]{2}:?){6})";

            foreach (Match m in Regex.Matches(cmdOutput, pattern, RegexOptions.IgnoreCase))
            {
                ret.Add(new MacIpPair()
                {
                    MacAddress = m.Groups["mac"].Value,
                    IpAddress = m.Groups["ip"].Value
                });
            }

            return ret;
        }

        /// <summary>
        /// Check if the host answers a ping, trying up to the configured packet count.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static bool IsOnlinePing(IsOnlineParameter parameters)
        {
            for (var i = 0; i < parameters.PacketCount; i++)
            {
                if (ExecutePing(parameters) == ConnectionIsAvailable.Online)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if the port is available for the given host by open socked and connect to it.
        /// </summary>
        private static bool IsOnlinePortScan(IsOnlineParameter parameters)
        {
            // A port written in the host text wins over parameters.Port; if neither is at least 1,
            // no scan is made.
            var port = parameters.Host.ExtractPort();
            
            if (port < 1)
            {
                port = parameters.Port;
            }

            if (port < 1)
            {
                return false;
            }

            var host = parameters.Host.TrimPort();

            try
            {
                return ExecutePortScan(host, port);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false, true);
            }

            // This second attempt, by resolved IP, runs only when the host-name attempt threw
            // instead of returning false.
            try
            {
                return ExecutePortScan(ResolveHostIP(host), port);
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false, true);
                return false;
            }
        }

        /// <summary>
        /// A null info is ignored; otherwise the entry for that ID is overwritten under the table
        /// lock.
        /// </summary>
        private static void SetIsOnlineStatus(CheckOnlineInfo checkOnlineInfo)
        {
            if (checkOnlineInfo == null)
            {
                return;
            }

            lock (status)
            {
                status[checkOnlineInfo.ID] = checkOnlineInfo.ConnectionIsAvailable;
            }
        }

        #endregion
    }
}
