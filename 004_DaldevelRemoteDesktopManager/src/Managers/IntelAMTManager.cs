/*
 * Sends power-state and boot-device commands to an Intel AMT machine as WS-Management SOAP
 * envelopes, posted over HTTP with Digest credentials. RequestPowerStateChange does its network
 * work inside UIService.ShowWaitProgress. It first splits a combined "power or reset to device"
 * request into a base state plus a PowerOption. It then builds an AmtConfiguration from the host,
 * the connection's credentials and the global TLS option. SetPowerOptions posts three boot-setting
 * requests, and only after that is the power-state request posted. Every request goes through
 * PostData to the "wsman" path, so a failure in any one throws and stops the requests that follow
 * it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class IntelAMTManager
    {
        /// <summary>
        /// Indicates whether Intel AMT is supported
        /// </summary>
        /// <returns></returns>
        public static bool IsIntelAMTSupport()
        {
            // Returns a constant true, so the guard in RequestPowerStateChange lets every call
            // through.
            return true;
        }

        /// <summary>
        /// Change Intel Computer Power State
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="requestedState"></param>
        /// <param name="commandText"></param>
        public static void RequestPowerStateChange(Connection connection, PowerState requestedState, string commandText)
        {
            if (!IsIntelAMTSupport())
            {
                return;
            }

            // The host and the status text are computed before ShowWaitProgress is called.
            // commandText is used only to build the status message.
            string host = ConnectionTypeManager.GetHost(connection, false);
            string statusMessage = string.Format(MsgResources.IntelAMTSendingCommand, commandText);
            
            UIService.ShowWaitProgress(statusMessage, () =>
            {
                // Plain states such as PowerOn or Reset keep options at None and pass through the
                // switch unchanged.
                PowerOption options = PowerOption.None;
                // Each composite state is rewritten to PowerOn or Reset plus a boot option. For
                // example, ResetToPxe becomes Reset with BootToPxe. The lambda assigns to the
                // captured parameter, so the payload below uses the rewritten value.
                switch (requestedState)
                {
                    case PowerState.PowerToBios:
                        requestedState = PowerState.PowerOn;
                        options = PowerOption.BootToBios;
                        break;
                    case PowerState.ResetToBios:
                        requestedState = PowerState.Reset;
                        options = PowerOption.BootToBios;
                        break;
                    case PowerState.PowerToFloppy:
                        requestedState = PowerState.PowerOn;
                        options = PowerOption.BootToFloppy;
                        break;
                    case PowerState.ResetToFloppy:
                        requestedState = PowerState.Reset;
                        options = PowerOption.BootToFloppy;
                        break;
                    case PowerState.PowerToCdRom:
                        requestedState = PowerState.PowerOn;
                        options = PowerOption.BootToCDRom;
                        break;
                    case PowerState.ResetToCdRom:
                        requestedState = PowerState.Reset;
                        options = PowerOption.BootToCDRom;
                        break;
                    case PowerState.PowerToPxe:
                        requestedState = PowerState.PowerOn;
                        options = PowerOption.BootToPxe;
                        break;
                    case PowerState.ResetToPxe:
                        requestedState = PowerState.Reset;
                        options = PowerOption.BootToPxe;
                        break;
                }
                // TLS is chosen by the global AMTWebSecurityType option, not by the connection.
                // That choice decides both the scheme and the port used in every URI built from
                // this configuration.
                AmtConfiguration configuration = new AmtConfiguration(host, connection.Intel.Username, connection.Intel.Password, OptionManager.Options.AMTWebSecurityType == IntelAMTWebSecurityType.TLS);

                // Boot settings are posted even when options is None. A plain PowerOn therefore
                // sends three boot requests (all flags false and an empty ChangeBootOrder),
                // followed by the power request, for four posts in total.
                SetPowerOptions(configuration, options);
                
                // This is a RequestPowerStateChange call on CIM_PowerManagementService. {0} is the
                // wsman URI and {1} is the integer value of requestedState after the mapping
                // above.
                string payload = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:w=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\" xmlns=\"http://www.w3.org/2003/05/soap-envelope\"><Header><a:Action>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_PowerManagementService/RequestPowerStateChange</a:Action><a:To>{0}</a:To><w:ResourceURI>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_PowerManagementService</w:ResourceURI><a:MessageID>542</a:MessageID><a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><w:OperationTimeout>PT60S</w:OperationTimeout></Header><Body><r:RequestPowerStateChange_INPUT xmlns:r=\"http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_PowerManagementService\"><r:PowerState>{1}</r:PowerState><r:ManagedElement><Address xmlns=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">http://schemas.xmlsoap.org/ws/2004/08/addressing</Address><ReferenceParameters xmlns=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"><ResourceURI xmlns=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\">http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_ComputerSystem</ResourceURI><SelectorSet xmlns=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\"><Selector Name=\"CreationClassName\">CIM_ComputerSystem</Selector><Selector Name=\"Name\">ManagedSystem</Selector></SelectorSet></ReferenceParameters></r:ManagedElement></r:RequestPowerStateChange_INPUT></Body></Envelope>",
                    configuration.GetUri("wsman"), (int)requestedState);

                // The response text is discarded. Only an exception changes the outcome.
                PostData(configuration, payload);

            }, null);
        }

        /// <summary>
        /// Post Data
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        private static string PostData(AmtConfiguration configuration, string payload)
        {
            CredentialCache myCache = new CredentialCache();
            Uri uri = configuration.GetUri(string.Empty);
            NetworkCredential myNetworkCredential = new NetworkCredential(configuration.Username, configuration.Password);
            myCache.Add(uri, "Digest", myNetworkCredential);

            HttpWebRequest myWebRequest = (HttpWebRequest)WebRequest.Create(configuration.GetUri("wsman"));
            myWebRequest.Method = "POST";
            myWebRequest.Credentials = myCache;
            myWebRequest.UserAgent = "Openwsman";
            myWebRequest.KeepAlive = true;
            myWebRequest.ContentType = "application/soap+xml;charset=UTF-8";
            // The 10-second timeout applies to obtaining the request stream and to waiting for the
            // response.
            myWebRequest.Timeout = 10000; // 10 seconds

            // The payload is encoded as ASCII, and ContentLength must equal the number of bytes
            // actually written to the stream.
            byte[] content = Encoding.ASCII.GetBytes(payload);
            myWebRequest.ContentLength = content.Length;

            // The body is fully written and the stream closed before GetResponse is called. Errors
            // raised while writing are outside the try below and propagate unchanged.
            Stream stream = myWebRequest.GetRequestStream();
            stream.Write(content, 0, content.Length);
            stream.Close();

            string output = string.Empty;
            try
            {
                StreamReader sr = new StreamReader(myWebRequest.GetResponse().GetResponseStream());
                Char[] buffer = new Char[256];
                StringBuilder sb = new StringBuilder();
                // The response is read in chunks of up to 256 characters until Read returns 0, and
                // each chunk is appended in order.
                int read = sr.Read(buffer, 0, 256);

                while (read > 0)
                {
                    string str = new string(buffer, 0, read);
                    sb.Append(str);
                    read = sr.Read(buffer, 0, 256);
                }
                output = sb.ToString();
            }
            catch (WebException e)
            {
                // The message goes to the console and the same exception is rethrown, so the
                // caller's sequence of posts stops. Other exception types propagate without this
                // write.
                Console.WriteLine(e.Message);
                throw;
            }

            // Returns the whole response body, which is empty only when the server sent no body.
            return output;
        }

        /// <summary>
        /// Sets the boot options
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="options"></param>
        private static void SetPowerOptions(AmtConfiguration configuration, PowerOption options)
        {
            // Three flags are derived from the option. BootToBios sets BIOSSetup; floppy or CD-ROM
            // sets UseIDER; CD-ROM alone gives IDERBootDevice "1", and everything else gives "0".
            // For example, BootToFloppy yields "false", "true" and "0".
            string setBios = options == PowerOption.BootToBios ? "true" : "false";
            string useIder = options == PowerOption.BootToFloppy || options == PowerOption.BootToCDRom ? "true" : "false";
            string iderBootDevice = options == PowerOption.BootToCDRom ? "1" : "0";

            // First request: a Put of AMT_BootSettingData with every other field fixed. The
            // argument order is setBios for {1}, iderBootDevice for {2} and useIder for {3}, which
            // does not match the order of the variables above, so both must be kept aligned when
            // editing.
            var payload = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:w=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\" xmlns=\"http://www.w3.org/2003/05/soap-envelope\"><Header><a:Action>http://schemas.xmlsoap.org/ws/2004/09/transfer/Put</a:Action><a:To>{0}</a:To><w:ResourceURI>http://intel.com/wbem/wscim/1/amt-schema/1/AMT_BootSettingData</w:ResourceURI><a:MessageID>3864</a:MessageID><a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><w:OperationTimeout>PT60.000S</w:OperationTimeout></Header><Body><r:AMT_BootSettingData xmlns:r=\"http://intel.com/wbem/wscim/1/amt-schema/1/AMT_BootSettingData\"><r:BIOSPause>false</r:BIOSPause><r:BIOSSetup>{1}</r:BIOSSetup><r:BootMediaIndex>0</r:BootMediaIndex><r:ConfigurationDataReset>false</r:ConfigurationDataReset><r:ElementName>Intel(r) AMT Boot Configuration Settings</r:ElementName><r:EnforceSecureBoot>false</r:EnforceSecureBoot><r:FirmwareVerbosity>0</r:FirmwareVerbosity><r:ForcedProgressEvents>false</r:ForcedProgressEvents><r:IDERBootDevice>{2}</r:IDERBootDevice><r:InstanceID>Intel(r) AMT:BootSettingData 0</r:InstanceID><r:LockKeyboard>false</r:LockKeyboard><r:LockPowerButton>false</r:LockPowerButton><r:LockResetButton>false</r:LockResetButton><r:LockSleepButton>false</r:LockSleepButton><r:OwningEntity>Intel(r) AMT</r:OwningEntity><r:ReflashBIOS>false</r:ReflashBIOS><r:UseIDER>{3}</r:UseIDER><r:UseSOL>false</r:UseSOL><r:UseSafeMode>false</r:UseSafeMode><r:UserPasswordBypass>false</r:UserPasswordBypass></r:AMT_BootSettingData></Body></Envelope>",
                configuration.GetUri("wsman"), setBios, iderBootDevice, useIder);

            PostData(configuration, payload);

            // Second request: SetBootConfigRole on CIM_BootService, pointing at the AMT boot
            // configuration instance. It is sent for every option, None included.
            payload =
                string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:w=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\" xmlns=\"http://www.w3.org/2003/05/soap-envelope\"><Header><a:Action>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootService/SetBootConfigRole</a:Action><a:To>{0}</a:To><w:ResourceURI>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootService</w:ResourceURI><a:MessageID>751</a:MessageID><a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><w:OperationTimeout>PT60S</w:OperationTimeout></Header><Body><r:SetBootConfigRole_INPUT xmlns:r=\"http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootService\"><r:BootConfigSetting><Address xmlns=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">http://schemas.xmlsoap.org/ws/2004/08/addressing</Address><ReferenceParameters xmlns=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"><ResourceURI xmlns=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\">http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting</ResourceURI><SelectorSet xmlns=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\"><Selector Name=\"InstanceID\">Intel(r) AMT: Boot Configuration 0</Selector></SelectorSet></ReferenceParameters></r:BootConfigSetting><r:Role>1</r:Role></r:SetBootConfigRole_INPUT></Body></Envelope>",
                configuration.GetUri("wsman"));
            PostData(configuration, payload);

            // The third request depends on the option. Only PXE names a boot source, the "Force
            // PXE Boot" instance, in ChangeBootOrder.
            if (options == PowerOption.BootToPxe)
            {
                payload =
                    string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:w=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\" xmlns=\"http://www.w3.org/2003/05/soap-envelope\"><Header><a:Action>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting/ChangeBootOrder</a:Action><a:To>{0}</a:To><w:ResourceURI>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting</w:ResourceURI><a:MessageID>705</a:MessageID><a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><w:OperationTimeout>PT60S</w:OperationTimeout></Header><Body><r:ChangeBootOrder_INPUT xmlns:r=\"http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting\"><r:Source><Address xmlns=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">http://schemas.xmlsoap.org/ws/2004/08/addressing</Address><ReferenceParameters xmlns=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\"><ResourceURI xmlns=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\">http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootSourceSetting</ResourceURI><SelectorSet xmlns=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\"><Selector Name=\"InstanceID\">Intel(r) AMT: Force PXE Boot</Selector></SelectorSet></ReferenceParameters></r:Source></r:ChangeBootOrder_INPUT></Body></Envelope>",
                    configuration.GetUri("wsman"));
                PostData(configuration, payload);
            }
            else
            {
                // For None, BIOS, floppy and CD-ROM, ChangeBootOrder is sent with an empty input
                // element.
                payload =
                    string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\" xmlns:w=\"http://schemas.dmtf.org/wbem/wsman/1/wsman.xsd\" xmlns=\"http://www.w3.org/2003/05/soap-envelope\"><Header><a:Action>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting/ChangeBootOrder</a:Action><a:To>{0}</a:To><w:ResourceURI>http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting</w:ResourceURI><a:MessageID>752</a:MessageID><a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><w:OperationTimeout>PT60S</w:OperationTimeout></Header><Body><r:ChangeBootOrder_INPUT xmlns:r=\"http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_BootConfigSetting\"></r:ChangeBootOrder_INPUT></Body></Envelope>",
                    configuration.GetUri("wsman"));
                PostData(configuration, payload);
            }
        }

        #region Classes

        /// <summary>
        /// Holds the host, the credentials and the TLS flag for one command sequence, and builds
        /// ports and URIs from them. Only the constructor assigns the properties, so the values
        /// stay fixed for the whole sequence.
        /// </summary>
        private class AmtConfiguration
        {
            #region Constants

            /// <summary>
            /// Plain and TLS port pairs for KVM and web. GetPort picks one of them from the port
            /// type and UseTls.
            /// </summary>
            private const int TCP_KVM_PORT  = 16994;
            private const int TCP_WEB_PORT  = 16992;
            private const int TLS_KVM_PORT  = 16995;
            private const int TLS_WEB_PORT  = 16993;

            #endregion

            /// <summary>
            /// Initializes a new instance of the AMT class.
            /// </summary>
            /// <param name="host">AMT host name or IP address.</param>
            /// <param name="username">AMT username.</param>
            /// <param name="password">AMT password.</param>
            /// <param name="useTls">Use TLS or not.</param>
            public AmtConfiguration(string host, string username, string password, bool useTls)
            {
                this.Host = host;
                this.Username = username;
                this.Password = password;
                this.UseTls = useTls;
            }

            /// <summary>
            /// Gets the computer hostname.
            /// </summary>
            public string Host { get; private set; }

            /// <summary>
            /// Gets the AMT password.
            /// </summary>
            public string Password { get; private set; }

            /// <summary>
            /// Gets the AMT username.
            /// </summary>
            public string Username { get; private set; }

            /// <summary>
            /// Gets whether or not the connection must use TLS (HTTPS).
            /// </summary>
            public bool UseTls { get; private set; }

            /// <summary>
            /// Gets the port specified by the AmtConfiguration configuration.
            /// </summary>
            /// <param name="type">Port type: KVM or WEB</param>
            /// <returns>Port number.</returns>
            public int GetPort(PortType type)
            {
                // For example, WEB with TLS gives 16993 and WEB without TLS gives 16992. A type
                // outside the enum gives 0.
                switch (type)
                {
                    case PortType.KVM:
                        return this.UseTls ? TLS_KVM_PORT : TCP_KVM_PORT;
                    case PortType.WEB:
                        return this.UseTls ? TLS_WEB_PORT : TCP_WEB_PORT;
                    default:
                        return 0;
                }
            }

            internal Uri GetUri(string document)
            {
                string scheme = this.UseTls ? "https" : "http";
                // The host is inserted as is, so a value that cannot form a valid URI makes the
                // Uri constructor throw UriFormatException.
                return new Uri(string.Format("{0}://{1}:{2}/{3}", scheme, this.Host, this.GetPort(PortType.WEB), document));
            }
        }

        #endregion

        /// <summary>
        /// Selects which port pair GetPort returns. GetUri always asks for WEB.
        /// </summary>
        private enum PortType : int
        {
            KVM = 0,
            WEB = 1
        }

        /// <summary>
        /// The boot target passed from RequestPowerStateChange to SetPowerOptions. None makes
        /// SetPowerOptions send all flags false and an empty ChangeBootOrder.
        /// </summary>
        private enum PowerOption : int
        {
            None = 0,
            BootToBios = 1,
            BootToFloppy = 2,
            BootToCDRom = 3,
            BootToPxe = 4
        }
    }
}
