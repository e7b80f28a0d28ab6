/*
 * Static helpers for the business layer. They edit host and address text: adding, reading and
 * removing ports, putting brackets on IPv6 literals, and handling the '%' zone id. They also split
 * backslash paths, work out date-range bounds for a DateFilter, read and write properties by
 * reflection (optionally through a container property), and launch processes, URLs and command
 * lines. All the address helpers share one rule: text with more than two ':' is IPv6, where a port
 * can only follow ']'; otherwise the last ':' starts the port. The property helpers pass the
 * negated verbose debug level as their strictness flag.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Dropbox.Api;
using Google.Apis.Drive.v3;
using Microsoft.Win32;
using Newtonsoft.Json;
using OpenMcdf;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using HttpUtility = System.Web.HttpUtility;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class BusinessHelper
    {
        #region ProductRegistryKey

        /// <summary>
        /// Standard Windows registry path under which installed programs list their uninstall
        /// entries.
        /// </summary>
        private const string ROOT = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        #endregion ProductRegistryKey

        public static int CurrentMemoryUsage
        {
            // GetTotalMemory(false) reads the managed heap size without forcing a collection.
            // Dividing by 1048576 (1024*1024) truncates to whole MiB, so 157,286,400 bytes gives
            // 150.
            get { return (int)(GC.GetTotalMemory(false) / 1048576); }
        }

        /// <summary>
        /// Extension that appends ":port/" to a host. Port 0 means no port, so the host comes back
        /// untouched. A null host with a nonzero port throws NullReferenceException from EndsWith.
        /// </summary>
        public static string AddPortToHost(this string host, int port)
        {
            if (port == 0)
            {
                return host;
            }

            if (host.EndsWith("/"))
            {
                host = host.Substring(0, host.Length - 1);
            }
            host = host + ":" + port + "/";
            return host;
        }

        /// <summary>
        /// build field host either to ServerConnection or others where it's not handled with both field
        /// </summary>
        /// <param name="host">url without host</param>
        /// <param name="port">port separated</param>
        /// <returns>final value of the host</returns>
        public static string BuildHost(string host, int port)
        {
            // Null and empty come back as they are, because TrimPort and the concatenation below
            // have nothing to work on.
            if (string.IsNullOrEmpty(host))
            {
                return host;
            }

            // Removes any port already in the text so it is not doubled. With port 3390,
            // "srv:3389" becomes "srv:3390". Port 0 or a negative port returns the bare host, so
            // "srv:3389" with 0 gives "srv". Unlike AddPortToHost, no trailing slash is added.
            host = BusinessHelper.TrimPort(host);

            if (port > 0)
            {
                host = host + ":" + port;
            }

            return host;
        }

        public static void CreateDesktopShortcut(Connection connection)
        {
            throw new PlatformNotSupportedException();
        }

        public static string ExpandVariables(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return System.Environment.ExpandEnvironmentVariables(value);
        }

        /// <summary>
        /// Returns the IPv6 zone id after '%', but only when it differs from the primary interface
        /// that NetworkService reports; in every other case it returns an empty string. The primary
        /// interface is looked up before the null check, so the lookup runs on every call.
        /// </summary>
        public static string ExtractNetworkInterface(string address)
        {
            string networkInterface = string.Empty;
            string currentInterface = NetworkService.GetPrimaryNetworkInterface();
            if (string.IsNullOrEmpty(address))
            {
                return networkInterface;
            }

            int scopeIdIndex = address.LastIndexOf("%");
            // A '%' with nothing after it (for example "fe80::1%") is not treated as a zone id and
            // yields an empty string.
            if (scopeIdIndex != -1 && address.Length > scopeIdIndex + 1)
            {
                // IPAddress.Parse throws FormatException when the text before '%' is not an
                // address, and that exception reaches the caller. A parsed IPv4 prefix returns an
                // empty string.
                if (System.Net.IPAddress.Parse(address.Substring(0, scopeIdIndex)).AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    return networkInterface;
                }

                string interfaceComponent = address.Substring(scopeIdIndex + 1);
                // A port may trail the zone id. For "fe80::1%eth1:3389" the component is
                // "eth1:3389", cut at ':' to "eth1".
                int portIndex = interfaceComponent.IndexOf(":");
                string interfaceName;
                if (portIndex != -1)
                {
                    interfaceName = interfaceComponent.Substring(0, portIndex);
                }
                else
                {
                    interfaceName = interfaceComponent;
                }

                // When the zone id equals the primary interface, an empty string is returned.
                // Callers thus only see a zone id that departs from the default, the one
                // FormatIPv6 would insert anyway.
                if (interfaceName != currentInterface)
                {
                    return interfaceName;
                }

                return networkInterface;
            }

            return networkInterface;
        }

        /// <summary>
        /// Extension that reads the port from host text and returns defaultValue (-1 unless given)
        /// when there is none.
        /// </summary>
        public static int ExtractPort(this string address, int defaultValue = -1)
        {
            if (string.IsNullOrEmpty(address))
            {
                return defaultValue;
            }

            // More than two ':' matches means an IPv6 literal, whose port only counts when written
            // right after ']'. "[fe80::1]:3389" gives 3389, while unbracketed "fe80::1" gives
            // defaultValue.
            if (StringUtils.IndexOfAll(address, ":").Length > 2)
            {
                int portStart = address.LastIndexOf("]");
                int port;
                if (portStart != -1 && address.Length > portStart + 1 && address[portStart + 1] == ':' && Int32.TryParse(address.Substring(portStart + 2), out port))
                {
                    return port;
                }

                return defaultValue;
            }
            else
            {
                int portStart = address.LastIndexOf(":");

                int port;
                if (portStart >= 0 && Int32.TryParse(address.Substring(portStart + 1), out port))
                {
                    return port;
                }

                return defaultValue;
            }
        }

        /// <summary>
        /// Extension that turns a bracketed IPv6 literal into the bracket-free zone-id form: the
        /// brackets are removed and "%" plus the primary interface is put where ']' was. It is the
        /// reverse of TrimNetworkInterface. Text with two or fewer colons is returned unchanged.
        /// </summary>
        public static string FormatIPv6(this string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return address;
            }

            if (StringUtils.IndexOfAll(address, ":").Length > 2)
            {
                string updatedAddress = address;
                // Only one leading '[' is removed. Without a later ']', the rest of the text is
                // returned as is.
                if (updatedAddress[0] == '[')
                {
                    updatedAddress = updatedAddress.Substring(1);
                }

                int portStart = updatedAddress.LastIndexOf("]");
                if (portStart != -1)
                {
                    // Trace with primary interface "eth0": "[fe80::1]:3389" loses '[' to give
                    // "fe80::1]:3389", then ']' is removed, and "%eth0" is inserted at that index
                    // to give "fe80::1%eth0:3389". With no primary interface, the result is
                    // "fe80::1:3389".
                    updatedAddress = updatedAddress.Remove(portStart, 1);
                    string interfaceName = NetworkService.GetPrimaryNetworkInterface();
                    if (!string.IsNullOrWhiteSpace(interfaceName))
                    {
                        updatedAddress = updatedAddress.Insert(portStart, "%" + interfaceName);
                    }
                }

                return updatedAddress;
            }

            return address;
        }

        public static T[] GetArrayFromWeb<T>(string url)
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Splits only on backslashes; '/' is not a separator here. "C:\\a\\b.exe" gives "C:\\a",
        /// "b.exe" gives an empty string, and a path ending in '\\' is returned whole as already
        /// being a directory.
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\"))
            {
                return path;
            }

            int startIndex = path.LastIndexOf("\\");
            if (startIndex < 0)
            {
                return string.Empty;
            }
            return path.Substring(0, startIndex);
        }

        public static string[] GetDomains()
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Upper bound matching GetStartDate for the same filter, computed from local DateTime.Now.
        /// Every rolling "last N days" filter ends at the end of today, while Yesterday and
        /// LastWeek end at the end of yesterday. For example, on the 20th LastWeek covers the start
        /// of the 12th to the end of the 19th. Custom without a date, and any filter not listed,
        /// give null, which means no bound.
        /// </summary>
        public static DateTime? GetEndDate(DateFilter dateFilter, DateTime? customEndDateTime = null)
        {
            switch (dateFilter)
            {
                case DateFilter.LastMonth:
                    return DateUtils.GetEndOfLastMonth(DateTime.Now);

                case DateFilter.ThisMonth:
                    return DateUtils.GetEndOfMonth(DateTime.Now);

                case DateFilter.LastSevenDays:
                case DateFilter.LastThirtyDays:
                case DateFilter.LastThirtyOneDays:
                case DateFilter.LastSixtyDays:
                case DateFilter.LastNinetyDays:
                    return DateUtils.GetEndOfDay(DateTime.Now);

                case DateFilter.Yesterday:
                    return DateUtils.GetEndOfDay(DateTime.Now.AddDays(-1));

                case DateFilter.Today:
                    return DateUtils.GetEndOfDay(DateTime.Now);

                case DateFilter.LastWeek:
                    return DateUtils.GetEndOfDay(DateTime.Now.AddDays(-1));

                case DateFilter.Custom:
                    if (customEndDateTime == null)
                    {
                        return null;
                    }
                    return DateUtils.GetEndOfDay((DateTime)customEndDateTime);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Counterpart of GetDirectoryName using the same backslash-only split. A path ending in
        /// '\\' has no file name and gives an empty string, and text with no backslash is itself
        /// the file name.
        /// </summary>
        public static string GetFileName(string path)
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\"))
            {
                return string.Empty;
            }

            int startIndex = path.LastIndexOf("\\");
            if (startIndex < 0)
            {
                return path;
            }

            // The length argument takes everything after the last backslash, so "C:\\a\\b.exe"
            // gives "b.exe".
            return path.Substring(startIndex + 1, path.Length - startIndex - 1);

        }

        public static Process GetLatestProcess(string processName)
        {
            return GetLatestProcess(processName, null);
        }

        /// <summary>
        /// Among running processes with the given name (no ".exe"), returns the one with the latest
        /// StartTime. defaultProcess is returned only when none are found. Exceptions from reading
        /// StartTime are not caught here and reach the caller.
        /// </summary>
        public static Process GetLatestProcess(string processName, Process defaultProcess)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            Process latestProcess = defaultProcess;
            if (processes.Length > 0)
            {
                latestProcess = processes[0];

                foreach (Process process in processes)
                {
                    if (process.StartTime > latestProcess.StartTime)
                    {
                        latestProcess = process;
                    }
                }
            }

            return latestProcess;
        }

        /// <summary>
        /// Joins the address parts with commas, skipping empty ones, and fills the map query
        /// template; "t=m" picks the map view. UrlEncode with UTF-8 turns spaces into '+' and
        /// percent-encodes the commas, so the joined address stays a single query value. OpenMap
        /// builds the same URL but opens it instead of returning it.
        /// </summary>
        public static string GetMapUrl(string addressBase, string zipCode, string city)
        {
            string address = addressBase;
            if (!string.IsNullOrEmpty(zipCode))
            {
                address += "," + zipCode;
            }
            if (!string.IsNullOrEmpty(city))
            {
                address += "," + city;
            }
            address = HttpUtility.UrlEncode(address, System.Text.Encoding.UTF8);
            string url = "http://maps.google.com/maps?f=q&hl=en&geocode=&time=&date=&ttype=&q=@ADDR@&ie=UTF8&t=@TYPE@".Replace("@ADDR@", address).Replace("@TYPE@", "m");
            return url;
        }

        public static T GetObjectFromWeb<T>(string url) where T : new()
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Reads propertyName from source, or from the object held in source's containerName
        /// property when a container is named. The container lookup is outside the try, so its
        /// exceptions reach the caller. The final lookup turns any exception into null, so a null
        /// result cannot tell a missing property from a property whose value is null.
        /// </summary>
        public static object GetProperty(object source, string containerName, string propertyName)
        {
            if (source == null)
            {
                return null;
            }

            object currentObject = source;
            if (!string.IsNullOrEmpty(containerName))
            {
                currentObject = ReflectionUtils.GetPropertyValue(source, containerName, !OptionService.IsDebugLevel(DebugLevel.Verbose));
            }

            if (currentObject == null)
            {
                return null;
            }

            try
            {
                return ReflectionUtils.GetPropertyValue(currentObject, propertyName, !OptionService.IsDebugLevel(DebugLevel.Verbose));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same lookup path as GetProperty, but returns the declared type from the PropertyInfo
        /// rather than the runtime type of the value. Any exception during the final lookup yields
        /// null.
        /// </summary>
        public static Type GetPropertyType(object source, string containerName, string propertyName)
        {
            if (source == null)
            {
                return null;
            }

            object currentObject = source;
            if (!string.IsNullOrEmpty(containerName))
            {
                currentObject = ReflectionUtils.GetPropertyValue(source, containerName, !OptionService.IsDebugLevel(DebugLevel.Verbose));
            }

            if (currentObject == null)
            {
                return null;
            }

            try
            {
                return ReflectionUtils.GetPropertyPropertyInfo(currentObject, propertyName).PropertyType;
            }
            catch
            {
                return null;
            }
        }

        public static string GetRegistryInstallPath(string applicationName, string defaultPath)
        {
            // Convenience overload that matches on display name only and not on publisher.
            return BusinessHelper.GetRegistryInstallPath(applicationName, true, false, defaultPath);
        }

        public static string GetRegistryInstallPath(string applicationName, bool checkDisplayName, bool checkPublisher, string defaultPath)
        {
            throw new PlatformNotSupportedException();
        }

        public static string GetRegistryInstallPathWow64(string applicationName, bool checkDisplayName, bool checkPublisher, string defaultPath)
        {
            throw new PlatformNotSupportedException();
        }

        public static string GetRegistryInstallServicePath(string name)
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// do a DNS lookup to determine if we can find a valid IP corresponding to a server name or url
        /// </summary>
        /// <param name="serverNameOrURL">can be ip, fqdn, hostname or an url</param>
        /// <param name="resolvedIPAddress">the ip address that was found, if any</param>
        /// <returns>true if we found a valid IP</returns>
        public static bool GetResolvedConnecionIPAddress(string serverNameOrURL, out IPAddress resolvedIPAddress)
        {
            // rc and linkLayerAddress are only set on success paths. The finally block copies
            // linkLayerAddress into the out parameter on every path, including after an exception.
            bool rc = false;
            IPAddress linkLayerAddress = null;

            try
            {
                // did we get an ip ?
                if (!IPAddress.TryParse(serverNameOrURL, out linkLayerAddress))
                {
                    // do a dns lookup
                    IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(serverNameOrURL);
                    // A literal IP never reaches this DNS branch; it is accepted as is in the else
                    // branch below.
                    if ((hostEntry != null) && (hostEntry.AddressList != null) && (hostEntry.AddressList.Length > 0))
                    {
                        // A single DNS result is taken whatever its address family.
                        if (hostEntry.AddressList.Length == 1)
                        {
                            linkLayerAddress = hostEntry.AddressList[0];
                            rc = true;
                        }
                        else
                        {
                            // prefer IPV4 with 1+ results
                            foreach (IPAddress resAddress in hostEntry.AddressList)
                            {
                                // With several results, only the first IPv4 address is accepted.
                                // If all of them are IPv6, rc stays false and the out value is
                                // null.
                                if (resAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    linkLayerAddress = resAddress;
                                    rc = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    rc = true;
                }
            }
            catch (Exception err)
            {
                // Lookup failures, such as an unknown host or a null name passed to GetHostEntry,
                // are logged without showing the user and reported as false rather than thrown.
                Managers.LogManager.LogSilentError(err, true);
                rc = false;
                linkLayerAddress = null;
            }
            finally
            {
                resolvedIPAddress = linkLayerAddress;
            }
            return rc;
        }

        /// <summary>
        /// Lower bound for a DateFilter, at the start of the day and computed from local
        /// DateTime.Now. Rolling windows count back from today and include today: on the 20th
        /// LastSevenDays starts at the 13th, so with GetEndDate the range spans eight calendar
        /// days. LastWeek starts eight days back. Custom without a date, and any filter not listed,
        /// give null.
        /// </summary>
        public static DateTime? GetStartDate(DateFilter dateFilter, DateTime? customStartDate = null)
        {
            switch (dateFilter)
            {
                case DateFilter.LastMonth:
                    return DateUtils.GetStartOfLastMonth(DateTime.Now);

                case DateFilter.ThisMonth:
                    return DateUtils.GetStartOfMonth(DateTime.Now);

                case DateFilter.LastWeek:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-8));

                case DateFilter.Today:
                    return DateUtils.GetStartOfDay(DateTime.Now);

                case DateFilter.Yesterday:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-1));

                case DateFilter.Custom:
                    if (customStartDate == null)
                    {
                        return null;
                    }
                    return DateUtils.GetStartOfDay((DateTime)customStartDate);

                case DateFilter.LastSevenDays:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-7));

                case DateFilter.LastThirtyDays:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-30));

                case DateFilter.LastThirtyOneDays:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-31));

                case DateFilter.LastSixtyDays:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-60));

                case DateFilter.LastNinetyDays:
                    return DateUtils.GetStartOfDay(DateTime.Now.AddDays(-90));

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the user complete name
        /// </summary>
        /// <param name="domain">the user domain</param>
        /// <param name="username">the user name</param>
        /// <returns>the user complete name</returns>
        public static string GetUserFullName(string domain, string username)
        {
            // No domain means the user name is returned as is, even when it is null or empty.
            if (string.IsNullOrEmpty(domain))
            {
                return username;
            }

            if (string.IsNullOrEmpty(username))
            {
                return string.Empty;
            }

            if (username.Contains("\\"))
            {
                return username;
            }
            else
            {
                return domain + "\\" + username;
            }
        }

        public static string GetXmlStringFromWeb(string url)
        {
            string returnValue;
            // A URL ending in ".zip" is downloaded as an archive. The XML entry read from it is
            // named after the archive, in lower case: ".../List.zip" reads the entry "list.xml". A
            // null URL throws NullReferenceException here.
            if (url.ToLower().EndsWith(".zip"))
            {
                Stream stream = StreamUtils.ReadFileStreamFromWeb(url, true);
                string fileName = url.ToLower().Replace(".zip", ".xml");
                fileName = Path.GetFileName(fileName);
                returnValue = ZipHelper.GetFileInZipStream(stream, fileName);
            }
            else
            {
                returnValue = StreamUtils.ReadFileContentFromWeb(url, true);
            }

            return returnValue;
        }

        public static bool HasExited(Process process)
        {
            // A null process counts as already exited.
            if (process == null)
            {
                return true;
            }

            try
            {
                // The current process is never reported as exited. Any error while reading the Id
                // or HasExited, for example on a process object not tied to a running process, is
                // reported as still running.
                if (process.Id != Process.GetCurrentProcess().Id)
                {
                    return process.HasExited;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsValidWakeOnLanBroadcast(string wakeOnLANBroadcastIPAddress)
        {
            IPAddress address;
            return IsValidWakeOnLanBroadcast(wakeOnLANBroadcastIPAddress, out address);
        }

        /// <summary>
        /// An empty or null broadcast address counts as valid and leaves ipaddress as
        /// IPAddress.None. Otherwise the result is TryParse's, and a failed parse sets ipaddress to
        /// null.
        /// </summary>
        public static bool IsValidWakeOnLanBroadcast(string wakeOnLANBroadcastIPAddress, out IPAddress ipaddress)
        {
            ipaddress = IPAddress.None;
            return string.IsNullOrEmpty(wakeOnLANBroadcastIPAddress) || IPAddress.TryParse(wakeOnLANBroadcastIPAddress, out ipaddress);
        }

        public static void MailTo(string email, string subject, string body)
        {
            string opts = string.Empty;

            // Subject and body become "subject=..." and "body=...", joined by '&'. When both are
            // empty, the URL ends with a bare '?'.
            if (!string.IsNullOrEmpty(subject))
            {
                opts = opts + "subject=" + Uri.EscapeUriString(subject);
            }

            if (!string.IsNullOrEmpty(body))
            {
                if (!string.IsNullOrEmpty(opts))
                {
                    opts += "&";
                }
                opts = opts + "body=" + Uri.EscapeUriString(body);

            }

            string url = "mailto:" + email + "?" + opts;

            // Any failure to hand the mailto URL to the shell, such as no registered mail handler,
            // is swallowed, so the call does nothing visible.
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        public static void OpenMap(string addressBase, string zipCode, string city)
        {
            string address = addressBase;
            if (!string.IsNullOrEmpty(zipCode))
            {
                address += "," + zipCode;
            }
            if (!string.IsNullOrEmpty(city))
            {
                address += "," + city;
            }
            address = HttpUtility.UrlEncode(address, System.Text.Encoding.UTF8);
            string url = "http://maps.google.com/maps?f=q&hl=en&geocode=&time=&date=&ttype=&q=@ADDR@&ie=UTF8&t=@TYPE@".Replace("@ADDR@", address);
            url = url.Replace("@TYPE@", "m");

            // TrackingService.OpenUrl opens the URL, in contrast to GetMapUrl, which only returns
            // it.
            TrackingService.OpenUrl(url);
        }

        /// <summary>
        /// Runs a command line such as "\"C:\\Tools\\x.exe\" -a" and reports failures to the user
        /// instead of throwing. timeout and pause are in seconds. A whitespace-only command line
        /// returns at once without starting anything.
        /// </summary>
        public static void RunCommandLine(string commandLine, bool useDefaultWorkingDirectory, string workingDirectory, bool waitForExit, int timeout, bool runAsAdmin, bool runIn64Bits, bool useShellExecute, int pause, int waitBeforeStart = 0)
        {
            string commandLineFinal = commandLine.NullToEmpty().Trim();
            if (string.IsNullOrEmpty(commandLineFinal))
            {
                return;
            }

            string fileName = commandLineFinal;
            string arguments = null;
            // FileUtils.SplitExecutableAndParams gives the executable first and the whole argument
            // string second. If it gives nothing, the full trimmed text is used as the file name
            // with no arguments.
            string[] separatedCommandLine = FileUtils.SplitExecutableAndParams(commandLineFinal);

            if (separatedCommandLine.Length > 0)
            {
                fileName = separatedCommandLine[0];
            }
            if (separatedCommandLine.Length > 1)
            {
                arguments = VariableManager.ExpandVariables(separatedCommandLine[1]);
            }

            try
            {
                // Expanding variables
                if (arguments != null)
                {
                    arguments = VariableManager.ExpandVariables(arguments);
                }
                // Variables are expanded before quotes are removed. A path starting with '.' is
                // then made absolute against the current directory of this process, not against
                // workingDirectory.
                fileName = VariableManager.ExpandVariables(fileName).RemoveQuotes();

                if (fileName.StartsWith("."))
                {
                    fileName = Path.GetFullPath(fileName);
                }

                // The file name is quoted again after expansion, so paths containing spaces stay
                // one token for ProcessStartInfo.
                fileName = fileName.EnsureQuote(false);

                ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
                startInfo.UseShellExecute = useShellExecute;
                // This comes after UseShellExecute is set because elevation forces UseShellExecute
                // to true, overriding useShellExecute.
                if (runAsAdmin)
                {
                    SetProcessStartInfoForRunAsAdmin(startInfo);
                }

                Process process;

                if (useDefaultWorkingDirectory)
                {
                    // The default working directory is the folder of the resolved executable, with
                    // quotes removed before lookup. If FileUtils.GetFullPath finds nothing, the
                    // working directory is left as inherited.
                    string fullPath = FileUtils.GetFullPath(fileName.RemoveQuotes());
                    if (!string.IsNullOrEmpty(fullPath))
                    {
                        startInfo.WorkingDirectory = Path.GetDirectoryName(fullPath).NullToEmpty();
                    }
                }
                else if (!string.IsNullOrEmpty(workingDirectory))
                {
                    startInfo.WorkingDirectory = workingDirectory.RemoveQuotes();
                }

                process = Process.Start(startInfo);

                if (waitForExit)
                {
                    // WaitForExit takes milliseconds, so timeout 30 waits up to 30,000 ms. On
                    // timeout the process keeps running and the method moves on.
                    process.WaitForExit(timeout * 1000);
                }

                if (pause > 0)
                {
                    // The pause happens after the optional wait. UIService.Sleep handles the
                    // delay.
                    UIService.Sleep(pause * 1000);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged in full, and the user sees the file name and the
                // arguments as they were after expansion.
                LogManager.LogInfo(ex.ToString());
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToExecuteTheCommandLineXWithArgumentYCrLfCrLfZ, fileName, arguments, ex.Message), false);
            }
        }

        public static void SetProcessStartInfoForRunAsAdmin(ProcessStartInfo processStartInfo)
        {
            if (processStartInfo == null)
            {
                return;
            }

            // The "runas" verb is only honoured through the shell, so UseShellExecute must be true
            // for Windows to show the elevation prompt.
            processStartInfo.UseShellExecute = true;
            processStartInfo.Verb = "runas";
        }

        public static bool SetProperty(object source, string propertyName, object value)
        {
            // Overload with no container: the property is set directly on source.
            return SetProperty(source, null, propertyName, value);
        }

        public static bool SetProperty(object source, string containerName, string propertyName, object value)
        {
            if (source == null)
            {
                return false;
            }

            object currentObject = source;
            if (!string.IsNullOrEmpty(containerName))
            {
                // Returns false when source is null or the container property holds null.
                // Otherwise it returns the result of SetPropertyValue, which converts string
                // values. Exceptions from that conversion, such as Enum.Parse on an unknown name,
                // reach the caller.
                currentObject = ReflectionUtils.GetPropertyValue(source, containerName, !OptionService.IsDebugLevel(DebugLevel.Verbose), true);
            }

            if (currentObject == null)
            {
                return false;
            }

            return SetPropertyValue(currentObject, propertyName, value, !OptionService.IsDebugLevel(DebugLevel.Verbose));
        }

        /// <summary>
        /// Like SetProperty, but the value goes to ReflectionUtils.SetPropertyValue without the
        /// string conversion done in SetPropertyValue. Any exception while setting is logged and
        /// reported as false.
        /// </summary>
        public static bool SetPropertyDirect(object source, string containerName, string propertyName, object value)
        {
            if (source == null)
            {
                return false;
            }

            object currentObject = source;
            bool allowNull = true;

            if (OptionService.Options.IsDebugLevel(DebugLevel.Verbose))
            {
                allowNull = false;
            }

            if (!string.IsNullOrEmpty(containerName))
            {
                currentObject = ReflectionUtils.GetPropertyValue(source, containerName, allowNull, true);
            }

            if (currentObject == null)
            {
                return false;
            }

            try
            {
                ReflectionUtils.SetPropertyValue(currentObject, propertyName, value, !OptionService.IsDebugLevel(DebugLevel.Verbose));
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
                return false;
            }

            return true;
        }

        public static void Skype(string skypeID)
        {
            // The id is escaped into a call URI before the try, so a null id throws
            // ArgumentNullException to the caller. Launch failures, such as no handler registered
            // for the scheme, are swallowed.
            string url = string.Format("skype:{0}?call", Uri.EscapeUriString(skypeID));

            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch
            {
            }
        }

        public static bool StartProcess(string fileName)
        {
            // Only an existing file is launched, through its shell association. The result is true
            // when Process.Start did not throw, and launch errors are logged at debug level.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    Process.Start(fileName);
                    return true;
                }
                catch (Exception ex)
                {
                    Managers.LogManager.LogDebug(ex, false, true);
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the settings field by field into the typed properties of the new object. It also
        /// stores the whole source, serialized by SerializationManager, in Settings. A field added
        /// to DataSourceSettings still appears in Settings but needs its own line here to show up
        /// as a typed property. A null source gives a default instance.
        /// </summary>
        public static RDMODataSourceSettings ToRDMODataSourceSettings(DataSourceSettings dataSourceSettings)
        {
            RDMODataSourceSettings rdmoDataSourceSettings = new RDMODataSourceSettings();
            if (dataSourceSettings == null)
            {
                return rdmoDataSourceSettings;
            }

            rdmoDataSourceSettings.DBID = dataSourceSettings.DBID;
            rdmoDataSourceSettings.AllowLogCommentsEditing = dataSourceSettings.AllowLogCommentsEditing;
            rdmoDataSourceSettings.AutoLockOnIdle = dataSourceSettings.AutoLockOnIdle;
            rdmoDataSourceSettings.AutoLockOnMinimize = dataSourceSettings.AutoLockOnMinimize;
            rdmoDataSourceSettings.AutoLockTimeOut = dataSourceSettings.AutoLockTimeOut;
            rdmoDataSourceSettings.ConnectionUnsafePassword = dataSourceSettings.ConnectionUnsafePassword;
            rdmoDataSourceSettings.DisableDragAndDrop = dataSourceSettings.DisableDragAndDrop;
            rdmoDataSourceSettings.DisableToolPassword = dataSourceSettings.DisableToolPassword;
            rdmoDataSourceSettings.DisablePrivateVault = dataSourceSettings.DisablePrivateVault;
            rdmoDataSourceSettings.DisableDataSourcePassword = dataSourceSettings.DisableDataSourcePassword;
            rdmoDataSourceSettings.DisableUserSpecificSettingsPassword = dataSourceSettings.DisableUserSpecificSettingsPassword;
            rdmoDataSourceSettings.ExcludedTypes = dataSourceSettings.ExcludedTypes;
            rdmoDataSourceSettings.HideRegistration = dataSourceSettings.HideRegistration;
            rdmoDataSourceSettings.CheckMinimalVersion = dataSourceSettings.CheckMinimalVersion;
            rdmoDataSourceSettings.Serial = dataSourceSettings.Serial;
            rdmoDataSourceSettings.SystemMessage = dataSourceSettings.SystemMessage;
            rdmoDataSourceSettings.RDMInstallerPath = dataSourceSettings.RDMInstallerPath;
            rdmoDataSourceSettings.RDMMinimalVersion = dataSourceSettings.RDMMinimalVersion;
            rdmoDataSourceSettings.AllowOfflineCaching = dataSourceSettings.AllowOfflineCaching;
            rdmoDataSourceSettings.AllowOfflineMode = dataSourceSettings.AllowOfflineMode;
            rdmoDataSourceSettings.AllowOfflineEdit = dataSourceSettings.AllowOfflineEdit;
            rdmoDataSourceSettings.SecurityProviderName = dataSourceSettings.SecurityProviderName;
            rdmoDataSourceSettings.SecurityProviderSettings = dataSourceSettings.SecurityProviderSettings;
            rdmoDataSourceSettings.AllowAttachments = dataSourceSettings.AllowAttachments;
            rdmoDataSourceSettings.AllowClipboardPassword = dataSourceSettings.AllowClipboardPassword;
            rdmoDataSourceSettings.AllowConnectionLogs = dataSourceSettings.AllowConnectionLogs;
            rdmoDataSourceSettings.AllowLocalSpecificSettings = dataSourceSettings.AllowLocalSpecificSettings;
            rdmoDataSourceSettings.AllowRevealPassword = dataSourceSettings.AllowRevealPassword;
            rdmoDataSourceSettings.AllowSendKeyPassword = dataSourceSettings.AllowSendKeyPassword;
            rdmoDataSourceSettings.AllowUserSpecificSettings = dataSourceSettings.AllowUserSpecificSettings;
            rdmoDataSourceSettings.ForceApplicationPasswordWindows = dataSourceSettings.ForceApplicationPasswordWindows;
            rdmoDataSourceSettings.DisableAutoUpdate = dataSourceSettings.DisableAutoUpdate;
            rdmoDataSourceSettings.DisableSharedFavorites = dataSourceSettings.DisableSharedFavorites;
            rdmoDataSourceSettings.PromptForOfflinePassword = dataSourceSettings.PromptForOfflinePassword;
            rdmoDataSourceSettings.DisableLocalPassword = dataSourceSettings.DisableLocalPassword;
            rdmoDataSourceSettings.DisablePasswordVariable = dataSourceSettings.DisablePasswordVariable;
            rdmoDataSourceSettings.DisableSharedPassword = dataSourceSettings.DisableSharedPassword;
            rdmoDataSourceSettings.OfflineModeExpiration = dataSourceSettings.OfflineModeExpiration;
            rdmoDataSourceSettings.PasswordClipboard = dataSourceSettings.PasswordClipboard;
            rdmoDataSourceSettings.PasswordHistory = dataSourceSettings.PasswordHistory;
            rdmoDataSourceSettings.Settings = SerializationManager.SaveObjectToString(dataSourceSettings);
            return rdmoDataSourceSettings;
        }

        public static string TrimHttp(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            if (url.ToUpper().StartsWith("HTTPS://"))
            {
                return url.Substring(8, url.Length - 8);
            }

            if (url.ToUpper().StartsWith("HTTP://"))
            {
                return url.Substring(7, url.Length - 7);
            }

            return url;
        }

        /// <summary>
        /// Extension that removes an IPv6 zone id and puts brackets around the address, keeping any
        /// port: "fe80::1%eth0:3389" becomes "[fe80::1]:3389" and "fe80::1%eth0" becomes
        /// "[fe80::1]". It is the reverse of FormatIPv6. Text without '%', or with an IPv4 prefix,
        /// is returned unchanged.
        /// </summary>
        public static string TrimNetworkInterface(this string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return address;
            }

            int scopeIdIndex = address.LastIndexOf("%");
            if (scopeIdIndex != -1)
            {
                string addressComponent = address.Substring(0, scopeIdIndex);
                // IPAddress.Parse throws FormatException when the text before '%' is not an
                // address, and that exception reaches the caller.
                if (System.Net.IPAddress.Parse(addressComponent).AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    return address;
                }

                string interfaceComponent = address.Substring(scopeIdIndex + 1);
                // Brackets are added only where missing, so a component that already has one keeps
                // a single bracket.
                string addressPrefix = addressComponent.StartsWith("[") ? string.Empty : "[";
                string addressSuffix = addressComponent.EndsWith("]") ? string.Empty : "]";

                // The port is taken from the first ':' after the zone id, and that ':' stays with
                // it in the output.
                int portIndex = interfaceComponent.IndexOf(":");
                if (portIndex != -1)
                {
                    return addressPrefix + addressComponent + addressSuffix + interfaceComponent.Substring(portIndex);
                }

                return addressPrefix + addressComponent + addressSuffix;
            }

            return address;
        }

        /// <summary>
        /// Extension that removes a port, using the same IPv6 rule as ExtractPort. "[fe80::1]:3389"
        /// gives "[fe80::1]", while unbracketed "fe80::1" is returned whole.
        /// </summary>
        public static string TrimPort(this string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return address;
            }

            if (StringUtils.IndexOfAll(address, ":").Length > 2)
            {
                int portStart = address.LastIndexOf("]");
                if (portStart != -1 && address.Length > portStart + 1 && address[portStart + 1] == ':')
                {
                    return address.Substring(0, portStart + 1);
                }

                return address;
            }
            else
            {
                // Otherwise everything from the last ':' is dropped: "srv:3389" gives "srv".
                int portStart = address.LastIndexOf(":");
                if (portStart >= 0)
                {
                    return address.Substring(0, portStart);
                }

                return address;
            }
        }

        public static Process VerifySpawnedProcess(Process process, string processName)
        {
            throw new PlatformNotSupportedException();
        }

        /// <summary>
        /// Only values ending in '\\' or ".exe", or containing ',' (as in "C:\\App\\app.exe,0"),
        /// are cut to their folder, which gives "C:\\App". Other values are taken to be a folder
        /// already and returned as is.
        /// </summary>
        private static string GetInstallDirectoryName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            if (path.EndsWith("\\") || path.ToUpper().EndsWith(".EXE") || path.Contains(","))
            {
                try
                {
                    // Path.GetDirectoryName can throw on malformed paths. The failure is logged at
                    // verbose level and the original value is returned.
                    return Path.GetDirectoryName(path);
                }
                catch (Exception)
                {
                    LogManager.LogDebug("unable to GetDirectoryName for:" + path, DebugLevel.Verbose);
                }
            }

            return path;
        }

        private static bool SetPropertyValue(object obj, string propertyName, object value, bool allowNull = true)
        {
            if (obj == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(propertyName))
            {
                return false;
            }

            // Non-public instance properties are matched as well as public ones, so callers can
            // set properties that plain public binding would miss.
            PropertyInfo property = obj.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property == null)
            {
                // A missing property gives false in lenient mode. In strict mode (verbose
                // debugging) it throws ArgumentException naming the property and type.
                if (allowNull)
                {
                    return false;
                }
                else
                {
                    throw new ArgumentException(String.Format("Property '{0}' does not exist in the type '{1}'", propertyName, obj.GetType().Name));
                }
            }

            // A PSObject is unwrapped to its BaseObject's ToString text, so it then goes through
            // the string conversion below.
            PSObject psObj = value as PSObject;
            if (psObj != null)
            {
                value = psObj.BaseObject;
                if (value != null)
                {
                    value = value.ToString();
                }
            }

            // Convert string to suitable type
            if (value is string)
            {
                string s = value as string;
                // Empty strings and non-string values are passed to SetValue as is. Only non-empty
                // strings are converted toward the property type.
                if (!string.IsNullOrEmpty(s))
                {
                    if (property.PropertyType.IsEnum)
                    {
                        // Enum.Parse is case-sensitive here and throws on an unknown name. The
                        // exception reaches the caller.
                        value = Enum.Parse(property.PropertyType, s);
                    }
                    else if (property.PropertyType == typeof(Int32))
                    {
                        int ivalue;
                        // The numeric and date TryParse calls use the current culture. A failed
                        // parse keeps the original string, which SetValue then rejects for a
                        // non-string property.
                        if (Int32.TryParse(s, out ivalue))
                        {
                            value = ivalue;
                        }
                    }
                    else if (property.PropertyType == typeof(double))
                    {
                        double dvalue;
                        if (Double.TryParse(s, out dvalue))
                        {
                            value = dvalue;
                        }
                    }
                    else if (property.PropertyType == typeof(decimal))
                    {
                        decimal dvalue;
                        if (Decimal.TryParse(s, out dvalue))
                        {
                            value = dvalue;
                        }
                    }
                    else if (property.PropertyType == typeof(DateTime))
                    {
                        DateTime dtvalue;
                        if (DateTime.TryParse(s, out dtvalue))
                        {
                            value = dtvalue;
                        }
                    }
                    else if (property.PropertyType == typeof(Boolean))
                    {
                        bool bvalue;
                        if (Boolean.TryParse(s, out bvalue))
                        {
                            value = bvalue;
                        }
                        else
                        {
                            // Numeric text also works for booleans: "0" gives false and any other
                            // integer, such as "5", gives true.
                            int ivalue;
                            if (Int32.TryParse(s, out ivalue))
                            {
                                value = ivalue != 0;
                            }
                        }
                    }
                }
            }


            property.SetValue(obj, value, null);
            return true;
        }

        /// <summary>
        /// Plain property bag with no behaviour.
        /// </summary>
        public class RegistryInstallationInformation
        {
            public string DisplayName { get; set; }
            public string Name { get; set; }
            public string ProductName { get; set; }
            public string Publisher { get; set; }
        }
    }
}
