/*
 * Runs a local HTTP endpoint that a browser extension calls to pair with the application, list
 * stored web logins for a page URL, fetch one entry's full credentials and save new or changed
 * logins. Start launches a background thread whose Run loop waits for one request at a time and
 * hands each to RequestHandler, which routes it by raw URL in DoRequestHandlerV2. Pairing
 * (associate) exchanges public keys and stores a derived mix key under a new login ID. Every other
 * route decrypts the request's "data" field with that stored key and encrypts its JSON reply with
 * the same key. URL lookups go through SearchEntries, which keeps only entries with their
 * browser-extension flag set, then GetMatches and IsUrlMatching, which compare the URL using each
 * entry's own compare type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Core.Graphics;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;
using Nager.PublicSuffix;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    using Utils = Daldevel.Cryptography.Utils;
    /// <summary>
    /// Exposes the IHttpBrowserLinker lookups and also hosts the HTTP listener; deriving from
    /// MarshalByRefObject lets callers in another application domain use an instance by reference
    /// instead of a copy.
    /// </summary>
    public sealed class HttpBrowserLinker : MarshalByRefObject, IHttpBrowserLinker
    {
        public const string ChannelClientName = "PVMLinkerClient";

        public const string ChannelServerName = "PVMLinkerChannel";

        public const string ChannelServerPath = "PVMLinkerRemoteObject";

        private const string HttpPrefix = "http://localhost:";

        private readonly Dictionary<string, RequestHandler> handlers = new Dictionary<string, RequestHandler>();

        /// <summary>
        /// Created lazily on the first PublicDomain comparison from public_suffix_list.dat in the
        /// application directory, then reused for every later comparison.
        /// </summary>
        private DomainParser domainParser;

        /// <summary>
        /// Set only while a listener loop has been started; StartHttp refuses to start again while
        /// it is non-null, and StopHttp resets it to null after aborting the thread.
        /// </summary>
        private Thread httpThread;

        private HttpListener listener;

        /// <summary>
        /// Volatile because StopHttp writes it on the caller's thread while the Run loop and the
        /// request callbacks read it on other threads. It is set only by StopHttp and never cleared
        /// in this class.
        /// </summary>
        private volatile bool stopped;

        /// <summary>
        /// The registration check comes first; after that, readiness is taken from the private
        /// connection manager when it is current and from the main connection manager otherwise.
        /// </summary>
        private bool IsReady
        {
            get
            {
                if (!RegistrationManager.IsReady)
                {
                    return false;
                }
                bool isReady = ConnectionManager.IsReady;
                if (PrivateConnectionManager.IsCurrent)
                {
                    isReady = PrivateConnectionManager.IsReady;
                }
                return isReady;
            }
        }

        /// <summary>
        /// Saves the connection to the current data source at the default destination without any
        /// of the readiness or policy checks that AddEntryHandler applies.
        /// </summary>
        public void AddConnection(Connection connection)
        {
            ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection, null, ConnectionDataSourceDestination.Default, true);
        }

        public IEnumerable<Connection> Find(string url)
        {
            return SearchEntries(url);
        }

        public Connection FindConnection(Guid connectionID)
        {
            return EngineCurrencyManager.DataSourceEngine.FindConnection(connectionID);
        }

        /// <summary>
        /// Returns a two-element array holding the user name and then the password of the single
        /// connection chosen by GetSingleConnection. It returns the empty array when the
        /// application is locked, when nothing matches, or when the user closes the picker without
        /// choosing, so callers must check the length before indexing.
        /// </summary>
        public string[] GetUrlData(string url)
        {
            List<Connection> connections = Find(url).ToList();
            Connection selectedConnection = GetSingleConnection(connections);
            if (selectedConnection == null)
            {
                return ArrayUtils.Empty;
            }
            return new[]
            {
                ConnectionManager.ExtractUserName(selectedConnection, true),
                ConnectionManager.ExtractPassword(selectedConnection, true)
            };
        }

        /// <summary>
        /// Starts from every eligible entry, taken from the main data source plus the private vault
        /// when allowed, and keeps those whose URLs match.
        /// </summary>
        public IEnumerable<Connection> SearchEntries(string url)
        {
            return GetMatches(SearchEntries(), url);
        }

        /// <summary>
        /// The result reports whether HttpListener is supported on this system, not whether the
        /// listener actually started; see StartHttp.
        /// </summary>
        public bool Start()
        {
            return StartHttp();
        }

        public void Stop()
        {
            // Makes a second Stop call a no-op, because StopHttp sets the flag on the first call.
            if (stopped)
            {
                return;
            }
            StopHttp();
        }

        /// <summary>
        /// Handles add-entry with one of two paths. When a uuid is sent, it updates the credentials
        /// of that existing entry after the user confirms. Without a uuid, it creates a new
        /// web-login entry. It returns false only when readiness, offline, permission or
        /// private-vault checks refuse the request. A declined confirmation, or an entry whose
        /// credentials come from another entry, still returns true.
        /// </summary>
        private bool AddEntryHandler(JObject requestData)
        {
            HttpBrowserLinkerRequest request = new HttpBrowserLinkerRequest
            {
                DestinationGroup = requestData["destinationGroup"]?.Value<string>(),
                PrivateVault = requestData["isPrivateVault"]?.Value<bool>() == true,
                Url = requestData["url"]?.Value<string>(),
                Name = requestData["name"]?.Value<string>(),
                Login = requestData["login"]?.Value<string>(),
                Password = requestData["password"]?.Value<string>(),
                Uuid = requestData["uuid"]?.Value<string>()
            };
            // A missing destinationGroup becomes an empty string, so the Group assigned below is
            // never null.
            string group = requestData["destinationGroup"]?.Value<string>() ?? string.Empty;
            // This is true only when the key is present and its value is true; a missing key or
            // false both give false.
            bool isPrivateVault = requestData["isPrivateVault"]?.Value<bool>() == true;
            string url = requestData["url"]?.Value<string>();
            string submitUrl = requestData["submitUrl"]?.Value<string>();
            string name = requestData["name"]?.Value<string>();
            string login = requestData["login"]?.Value<string>();
            string password = requestData["password"]?.Value<string>();
            string uuid = requestData["uuid"]?.Value<string>();
            string favIconData = requestData["faviconData"]?.Value<string>();
            // The default web-login template is built before any checks because the permission
            // test below evaluates CanAdd and the credential policy against it. On the uuid path
            // it is then replaced by the found entry.
            Connection connection = TemplateService.CreateDefaultTypeTemplate(DataEntryConnectionType.WebLoginInformation);
            connection.IsPrivate = isPrivateVault;
            connection.Group = group;
            ConnectionControlStates addValues = new ConnectionControlStates(new VirtualConnectionSource(connection));
            // Refuses the request when the data source is not ready, when the application is
            // offline without writable offline mode, or when the user may not add this kind of
            // entry under the current private vault policy.
            if (!IsReady || !OfflineManager.IsOnlineOrWritableOffline || !addValues.CanAdd || !addValues.IsAllowedByPrivateVaultCredentialPolicy)
            {
                if (OptionManager.Options.IsDebugLevel(DebugLevel.HttpLinker))
                {
                    LogManager.LogDebug("AddEntryHandler: Cancelled", DebugLevel.HttpLinker);
                }
                return false;
            }
            // This matches GetBrowserLinkerCapabilities: when the option disables the linker's
            // private vault, the extension is told the vault is unsupported, and saving there is
            // refused even if every earlier check passed.
            if (isPrivateVault && OptionManager.Options.DisableHttpLinkerPrivateVault)
            {
                if (OptionManager.Options.IsDebugLevel(DebugLevel.HttpLinker))
                {
                    LogManager.LogDebug("AddEntryHandler: Cannot save in the private vault", DebugLevel.HttpLinker);
                }
                return false;
            }
            // The uuid is the hex form written by ToHexString in EntriesV2. The bytes must number
            // exactly 16 (32 hex characters) for the Guid constructor; any other length throws an
            // ArgumentException, which DoRequestHandlerV2 turns into status 500.
            if (uuid != null)
            {
                Guid uuidGuid = new Guid(StringUtils.HexStringToByteArray(uuid));
                connection = FindConnection(uuidGuid);
                // When opening the entry needs a password or token, GetCredentials returns an
                // empty WebCredential whose fields are null, so a submitted login compares as
                // changed.
                WebCredential credentials = GetCredentials(connection);
                string oldLogin = credentials.Username;
                string oldPassword = credentials.Password;
                // Nothing happens when both values equal what is stored; the method still returns
                // true.
                if (oldLogin != login || oldPassword != password)
                {
                    // Entries that take their credentials from another entry through
                    // CredentialConnectionID are not edited here; the user is shown a message
                    // instead.
                    if (string.IsNullOrEmpty(connection.DataEntry.CredentialConnectionID))
                    {
                        if (UIManager.ShowConfirmationMessage(
                            string.Format(MsgResources.DoYouWantToUpdateTheInformationInXY, url, oldLogin)))
                        {
                            // Where the new values go depends on the entry type. Web entries use
                            // their Web fields. Data entries that include web login information
                            // use the WebUserName and WebPassword fields, and other data entries
                            // use the generic fields. Any other type is saved unchanged.
                            switch (connection.ConnectionType)
                            {
                                case ConnectionType.Web:
                                    connection.Web.UserName = login;
                                    connection.Web.Password = password;
                                    break;
                                case ConnectionType.DataEntry:
                                    if (connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.WebLoginInformation))
                                    {
                                        connection.DataEntry.WebUserName = login;
                                        connection.DataEntry.WebPassword = password;
                                    }
                                    else
                                    {
                                        connection.DataEntry.UserName = login;
                                        connection.DataEntry.Password = password;
                                    }
                                    break;
                            }
                            DataEntryConnectionTypeManager.TouchLoginCredentials(connection, null);
                            ConnectionManager.SaveConnection(
                                ConnectionManager.DataSource,
                                connection,
                                null,
                                ConnectionDataSourceDestination.Default,
                                true);
                            // The view is refreshed only after the save, so the edited entry
                            // appears with its new values.
                            RefreshView();
                        }
                    }
                    else
                    {
                        UIManager.ShowMessage(MsgResources.YouCantUpdateThisTypeOfCredentials);
                    }
                }
            }
            else
            {
                // Replaces the template's type list with a single WebLoginInformation item, so the
                // new entry is a web login and the Web* fields set below are the ones in use.
                List<DataEntryConnectionTypeInfo> dataEntryConnectionTypeInfos = new List<DataEntryConnectionTypeInfo>();
                DataEntryConnectionTypeInfo info = new DataEntryConnectionTypeInfo(DataEntryConnectionType.WebLoginInformation, string.Empty);
                dataEntryConnectionTypeInfos.Add(info);
                connection.DataEntry.ConnectionTypeInfos = dataEntryConnectionTypeInfos.ToArray();
                // When no name is sent, the name is built from the URL and the login; for example,
                // url "site/login" and login "user1" give "site/login - user1".
                if (string.IsNullOrEmpty(name))
                {
                    connection.Name = url + " - " + login;
                }
                else
                {
                    connection.Name = name;
                }
                // The favicon arrives as base64 and is converted to an image at size 32 before its
                // bytes are stored. Malformed base64 throws a FormatException, so nothing is saved
                // and DoRequestHandlerV2 answers 500.
                if (!string.IsNullOrEmpty(favIconData))
                {
                    IImage image = BitmapWrapperFactory.Create(Convert.FromBase64String(favIconData), 32);
                    connection.Image = ImageService.GetImageBytes(image);
                }
                // The credential-link and private-vault search fields are cleared so the new entry
                // holds its own login and password rather than pointing at another entry.
                connection.DataEntry.Url = url;
                connection.DataEntry.CredentialConnectionID = string.Empty;
                connection.DataEntry.CredentialConnectionGroup = string.Empty;
                connection.DataEntry.PersonalConnectionID = string.Empty;
                connection.DataEntry.CredentialDynamicValue = string.Empty;
                connection.DataEntry.CredentialDynamicDescription = string.Empty;
                connection.DataEntry.PrivateVaultSearchString = string.Empty;
                connection.DataEntry.WebUserName = login;
                connection.DataEntry.WebPassword = password;
                connection.Group = group;
                connection.DisplayMode = ConnectionDisplayMode.None;
                // A private-vault request saves to the private session; every other request saves
                // to the normal session.
                ConnectionDataSourceDestination destination = isPrivateVault
                    ? ConnectionDataSourceDestination.PrivateSession
                    : ConnectionDataSourceDestination.Session;
                ConnectionManager.SaveConnection(
                    ConnectionManager.DataSource,
                    connection,
                    null,
                    destination,
                    true);
                RefreshView();
            }
            return true;
        }

        private bool AddUserKey(string loginId, byte[] mixKey, string friendlyName)
        {
            return OptionManager.Options.AddDwlKey(loginId, mixKey, friendlyName);
        }

        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);

        /// <summary>
        /// Pairs a new extension client. It returns null for a missing body, or for a login ID that
        /// already has a stored key, so an existing pairing cannot be replaced under the same ID.
        /// Otherwise it asks the user to allow access. On Yes it generates a key pair, mixes its
        /// private key with the client's public key, and stores the result under a fresh GUID. The
        /// new login ID and the public key go back to the client unencrypted.
        /// </summary>
        private ResponseData AssociateV2(RequestData requestData)
        {
            ResponseData responseData = new ResponseData();
            if (requestData == null)
            {
                return null;
            }

            // For a first-time client the login ID is normally unknown, so no key is found and
            // pairing continues.
            byte[] mixKey = GetUserKey(requestData.LoginId);
            if (!ArrayUtils.IsNullOrEmpty(mixKey))
            {
                return null;
            }

            Guid newLoginId = Guid.NewGuid();
            if (ArrayUtils.IsNullOrEmpty(mixKey))
            {
                // The result starts as No, so anything other than an explicit Yes from the
                // question denies the pairing.
                var result = DialogResult.No;
                ThreadManager.Invoke(() =>
                {
                    UIManager.RestoreApplication(UIManager.FrmMain, false);
                    result = UIManager.ShowYesNoQuestionMessage(
                        string.Format(MsgResources.XIsRequestingAccessToYClickAllowIfYouInitiatedItZClientName, UIResources.gbDaldevelWebLoginBrowserExtensions,
                            UIResources.lblRemoteDesktopManager, requestData.FriendlyName));
                }, false);

                if (result != DialogResult.Yes)
                {
                    return null;
                }

                KeyPair keyPair = Managed.GenerateKeyPair();
                // The client's public key arrives as base64. Only the mixed key is kept; the
                // generated private key goes out of scope once this method returns.
                mixKey = Managed.MixKeyExchange(keyPair.PrivateKey, Utils.DecodeFromBase64(requestData.DwlPublicKeyString));
                // The client must send this login ID with every later request; GetUserKey uses it
                // to find the mixed key for decryption and encryption.
                AddUserKey(newLoginId.ToString(), mixKey, requestData.FriendlyName);
                responseData.LoginId = newLoginId.ToString();
                responseData.RdmPublicKey = keyPair.PublicKeyString;
            }
            return responseData;
        }

        /// <summary>
        /// Reverses Encrypt: base64 text is decoded, decrypted with the mixed key and read back as
        /// UTF-8.
        /// </summary>
        private string Decrypt(string input, byte[] mixKey)
        {
            return Utils.ByteArrayToUtf8String(Managed.Decrypt(Utils.DecodeFromBase64(input), mixKey));
        }

        /// <summary>
        /// Returns null for a missing body, an unknown login ID, or data that fails to decrypt or
        /// to parse as a JSON object. The dispatcher turns every null into the same rejection
        /// status.
        /// </summary>
        private JObject DecryptRequest(RequestData requestData)
        {
            if (requestData == null)
            {
                return null;
            }
            byte[] mixKey = GetUserKey(requestData.LoginId);
            if (ArrayUtils.IsNullOrEmpty(mixKey))
            {
                return null;
            }
            JObject requestContent = null;
            try
            {
                requestContent = JsonConvert.DeserializeObject<JObject>(Decrypt(requestData.Data, mixKey));
            }
            catch
            {
                return null;
            }
            return requestContent;
        }

        /// <summary>
        /// Handles one request in a fixed order: the CORS preflight is answered first, then the
        /// body is read, then the optional application key is checked, then the root path, and
        /// finally the route is chosen by exact raw URL. Every path closes the response, which is
        /// what sends the status set along the way.
        /// </summary>
        private void DoRequestHandlerV2(IAsyncResult r)
        {
            // Once stopped, the callback returns without ending the context; StopHttp has already
            // aborted the listener.
            if (stopped)
            {
                return;
            }
            HttpListener l = (HttpListener)r.AsyncState;
            // After the listener is aborted, EndGetContext throws HttpListenerException, which
            // RequestHandler swallows.
            HttpListenerContext ctx = l.EndGetContext(r);
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse resp = ctx.Response;

            try
            {
                // The "OPTION" prefix matches the OPTIONS preflight. It echoes the caller's Origin
                // header back as the allowed origin, allows any header, and never reads the body.
                if (req.HttpMethod.StartsWith("OPTION"))
                {
                    resp.StatusCode = 0xCC;
                    resp.AddHeader("Access-Control-Allow-Origin", req.Headers.GetValues("Origin")?.FirstOrDefault());
                    resp.AddHeader("Access-Control-Allow-Headers", "*");
                    resp.Close();
                    return;
                }

                // This is null when the body is not valid JSON; AssociateV2 and DecryptRequest
                // both treat a null body as a rejection.
                var content = ReadContent<RequestData>(req.InputStream);
                var appKey = OptionManager.OptionExtension.HttpBrowserLinkerApplicationKey;

                if (TerminalServiceDetection() && string.IsNullOrEmpty(appKey))
                {
                    resp.StatusCode = 542;
                    resp.Close();
                    return;
                }

                // When an application key is configured, the request's applicationKey must equal
                // it exactly with case-sensitive comparison, and a missing key also gets
                // Forbidden. With no key configured, this check is skipped.
                if (!string.IsNullOrEmpty(appKey))
                {
                    if (content.ApplicationKey?.Equals(appKey) != true)
                    {
                        resp.StatusCode = (int)HttpStatusCode.Forbidden;
                        resp.Close();
                        return;
                    }
                }

                if (req.RawUrl.Equals("/"))
                {
                    resp.StatusCode = 0x12D;
                    resp.Close();
                    return;
                }

                // Routing uses the whole raw URL, so a query string or a trailing slash makes the
                // request fall through to 404.
                switch (req.RawUrl)
                {
                    case "/api/v2/associate":
                        {
                            ResponseData response = AssociateV2(content);
                            if (response == null)
                            {
                                resp.StatusCode = 0x191;
                                break;
                            }
                            // The associate reply is written in clear because the client has no
                            // shared key until it reads this reply.
                            WriteContentClear(resp, response);
                            break;
                        }
                    case "/api/v2/get-entries":
                        {
                            var requestContent = DecryptRequest(content);
                            if (requestContent == null)
                            {
                                resp.StatusCode = 0x191;
                                break;
                            }
                            ResponseData response = EntriesV2(requestContent);
                            // The reply is encrypted with the same stored key that decrypted the
                            // request, looked up again by the request's login ID.
                            WriteContent(resp, response, GetUserKey(content.LoginId));
                            break;
                        }
                    case "/api/v2/get-password":
                        {
                            var requestContent = DecryptRequest(content);
                            if (requestContent == null)
                            {
                                resp.StatusCode = 0x191;
                                break;
                            }
                            ResponseData response = PasswordV2(requestContent);
                            WriteContent(resp, response, GetUserKey(content.LoginId));
                            break;
                        }
                    case "/api/v2/add-entry":
                        {
                            var requestContent = DecryptRequest(content);
                            if (requestContent == null)
                            {
                                resp.StatusCode = 0x191;
                                break;
                            }
                            // A successful add-entry writes no body and keeps the response's
                            // default status 200; only a false result from AddEntryHandler gives
                            // 500.
                            if (!AddEntryHandler(requestContent))
                            {
                                resp.StatusCode = 500;
                            }
                            break;
                        }
                    case "/api/v2/get-capabilities":
                        {
                            var requestContent = DecryptRequest(content);
                            if (requestContent == null)
                            {
                                resp.StatusCode = 0x191;
                                break;
                            }
                            
                            // The capabilities route accepts only a payload for which IsEmpty is
                            // true; a decrypted object with any content is rejected like a failed
                            // decryption.
                            if (!requestContent.IsEmpty())
                            {
                                resp.StatusCode = 0x191;
                                break;
                            }
                            
                            HttpBrowserLinkerCapabilities response= GetBrowserLinkerCapabilities();
                            WriteContent(resp, response, GetUserKey(content.LoginId));
                            break;
                        }
      
                    default:
                        {
                            resp.StatusCode = 404;
                            break;
                        }

                }

                // A single Close after the switch sends whichever status and body the chosen
                // branch left on the response.
                resp.Close();
            }
            catch (Exception ex)
            {
                // Any exception thrown inside a route ends as status 500 and is logged silently;
                // the exception text is not sent to the client.
                resp.StatusCode = 500;
                resp.Close();
                LogManager.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Text is turned into UTF-8 bytes, encrypted with the mixed key and returned as base64;
        /// Decrypt reverses each step in the opposite order.
        /// </summary>
        private string Encrypt(string input, byte[] mixKey)
        {
            return Utils.EncodeToBase64String(Managed.Encrypt(Utils.StringToUtf8ByteArray(input), mixKey));
        }

        /// <summary>
        /// Lists matching entries without secrets. Each entry is resolved with variables and
        /// reported with its name, icon, login and hex uuid. MustRetrievePassword is true, so the
        /// client must call get-password with that uuid for the rest. If an exception occurs,
        /// Entries stays null and the serializer leaves "entries" out of the reply.
        /// </summary>
        private ResponseData EntriesV2(JObject requestData)
        {
            var responseData = new ResponseData();
            try
            {
                string url = requestData["url"]?.Value<string>();
                // A missing url gives an empty result, because GetMatches returns an empty array
                // for a null or empty URL.
                Connection[] connections = FindMatchingEntries(url);
                List<HttpBrowserLinkerResponseEntry> entries = new List<HttpBrowserLinkerResponseEntry>();
                foreach (Connection connection in connections)
                {
                    Connection resolvedEntry = null;
                    
                    // Variables are resolved through ThreadManager.Invoke; an entry whose
                    // resolution yields null is left out of the list.
                    ThreadManager.Invoke(() =>
                    {
                        resolvedEntry = VariableManager.ApplyVariables(true, false, connection, 0);
                    }, false);

                    if (resolvedEntry != null)
                    {
                        // GetPreCredentials fills only the icon and the user name; the password,
                        // domain, OTP and element names are blank, so this listing carries no
                        // secrets.
                        WebCredential credentials = GetPreCredentials(resolvedEntry);
                        entries.Add(new HttpBrowserLinkerResponseEntry
                        {
                            Name = resolvedEntry.Name,
                            Icon = credentials.Icon,
                            Login = credentials.Username,
                            Password = credentials.Password,
                            Otp = credentials.Otp,
                            Uuid = resolvedEntry.ID.ToHexString(),
                            UsernameHtmlElementName = credentials.UsernameElementName,
                            SubmitHtmlElementName = credentials.SubmitElementName,
                            PasswordHtmlElementName = credentials.PasswordElementName,
                            DomainHtmlElementName = credentials.DomainElementName,
                            OtpHtmlElementName = credentials.OtpHtmlElementName,
                            Domain = credentials.Domain,
                            CustomJavascript = credentials.CustomJavaScript,
                            WebCustomAutoFillHtmlItem = credentials.WebCustomAutoFillHtmlItem,
                            MustRetrievePassword = true
                        });
                    }
                }
                responseData.Entries = entries.ToArray();
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }
            return responseData;
        }

        /// <summary>
        /// Narrows the URL matches to entries that can be offered. It skips shortcuts that are not
        /// a shortcut root and entries whose direct parent is such a shortcut; only one level up is
        /// checked. It keeps only entries the security role allows to execute.
        /// </summary>
        private Connection[] FindMatchingEntries(string url)
        {
            if (OptionManager.Options.IsDebugLevel(DebugLevel.HttpLinker))
            {
                LogManager.LogDebug("FindMatchingEntries", DebugLevel.HttpLinker);
            }
            var connections = SearchEntries(url).ToList();
            var matchingConnections = new List<Connection>();
            foreach (var connection in connections)
            {
                if (connection.IsShortcut && !connection.IsShortcutRoot)
                {
                    continue;
                }
                if (connection.Parent != null && connection.Parent.IsShortcut && !connection.Parent.IsShortcutRoot)
                {
                    continue;
                }
                if (SecurityRoleManager.CanExecute(connection) == CanExecuteResult.AllowedExecution)
                {
                    matchingConnections.Add(connection);
                }
            }
            if (OptionManager.Options.IsDebugLevel(DebugLevel.HttpLinker))
            {
                LogManager.LogDebug($"FindMatchingEntries : Found {matchingConnections.Count} entries", DebugLevel.HttpLinker);
            }
            return matchingConnections.ToArray();
        }

        private HttpBrowserLinkerCapabilities GetBrowserLinkerCapabilities()
        {

            // The JsonProperty on PrivateVaultSupported makes the serializer write false too, even
            // though NewJsonSerializer otherwise leaves out default values.
            var linkerCapabilities = new HttpBrowserLinkerCapabilities{ PrivateVaultSupported = !OptionManager.Options.DisableHttpLinkerPrivateVault && PrivateConnectionManager.IsSupported()};

            return linkerCapabilities;
        }

        /// <summary>
        /// Returns the extra URLs stored for each web-capable type. Only these four types pass
        /// SearchEntries, so the null default is not reached from GetMatches.
        /// </summary>
        private EquivalentUrlItem[] GetConnectionEquivalentUrls(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    return connection.DataEntry.EquivalentUrlItems;
                case ConnectionType.Web:
                    return connection.Web.EquivalentUrlItems;
                case ConnectionType.IDrac:
                    return connection.IDrac.EquivalentUrlItems;
                case ConnectionType.ILO:
                    return connection.ILO.EquivalentUrlItems;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the full credentials used by get-password and by the update check in
        /// AddEntryHandler. If opening the entry needs a password or token, it returns an empty
        /// object with null fields. Otherwise it records that the credentials were supplied,
        /// extracts them and the icon through ThreadManager.Invoke, and then copies the entry
        /// type's HTML element names, custom script, OTP code and resolved autofill items.
        /// </summary>
        private WebCredential GetCredentials(Connection connection)
        {
            bool isPasswordOrTokenRequiredForSave;
            OpenSessionComment browserExtensionComment = ConnectionManager.GetMessageOpenSessionFormBrowserExtension(connection, out isPasswordOrTokenRequiredForSave);
            if (isPasswordOrTokenRequiredForSave)
            {
                return new WebCredential();
            }

            DataEntryConnectionTypeManager.SuppliedLoginCredentials(connection, browserExtensionComment);
            byte[] icon = null;
            CredentialInfo credential = null;

            ThreadManager.Invoke(() =>
            {
                credential = ConnectionManager.ExtractCredentials(connection, true);

                IImage image = ImageService.GetLargeImage(connection);
                icon = ImageService.GetImageBytes(image);
            }, false);

            WebCredential webCredential = new WebCredential();
            if (icon != null)
            {
                webCredential.Icon = Convert.ToBase64String(icon);
            }

            // Null or empty values become empty strings, so the user name, password and domain are
            // never null once this path is taken.
            webCredential.Username = !string.IsNullOrEmpty(credential?.UserName) ? credential.UserName : string.Empty;
            webCredential.Password = !string.IsNullOrEmpty(credential?.Password) ? credential.Password : string.Empty;
            webCredential.Domain = !string.IsNullOrEmpty(credential?.Domain) ? credential.Domain : string.Empty;
            switch (connection.ConnectionType)
            {
                case ConnectionType.Web:
                    webCredential.UsernameElementName = connection.Web.UserNameControlId;
                    webCredential.PasswordElementName = connection.Web.PasswordControlId;
                    webCredential.SubmitElementName = connection.Web.SubmitControlId;
                    webCredential.DomainElementName = connection.Web.DomainControlId;
                    webCredential.CustomJavaScript = connection.Web.CustomJavaScript;
                    webCredential.OtpHtmlElementName = connection.Web.OTPControlId;
                    webCredential.Otp = GetOtpCode(connection.Web);
                    webCredential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.Web.CustomAutoFillHtmlItems);
                    break;

                case ConnectionType.DataEntry:
                    // Data entries that include web login information use the Web* element names
                    // and the web OTP element; other data entries use the generic names and send
                    // no OTP element name.
                    bool isWebBrowser = connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.WebLoginInformation);

                    webCredential.UsernameElementName = isWebBrowser ? connection.DataEntry.WebUsernameHtmlElementName : connection.DataEntry.UsernameHtmlElementName;
                    webCredential.PasswordElementName = isWebBrowser ? connection.DataEntry.WebPasswordHtmlElementName : connection.DataEntry.PasswordHtmlElementName;
                    webCredential.SubmitElementName = isWebBrowser ? connection.DataEntry.WebSubmitHtmlElementName : connection.DataEntry.SubmitHtmlElementName;
                    webCredential.DomainElementName = isWebBrowser ? connection.DataEntry.WebDomainHtmlElementName : connection.DataEntry.DomainHtmlElementName;
                    webCredential.CustomJavaScript = connection.DataEntry.CustomJavaScript;
                    webCredential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.DataEntry.CustomAutoFillHtmlItems);
                    webCredential.OtpHtmlElementName = isWebBrowser ? connection.DataEntry.WebOTPHtmlElementName : string.Empty;
                    webCredential.Otp = GetOtpCode(connection.DataEntry);
                    break;
                case ConnectionType.IDrac:
                    webCredential.UsernameElementName = connection.IDrac.UserNameControlId;
                    webCredential.PasswordElementName = connection.IDrac.PasswordControlId;
                    webCredential.SubmitElementName = connection.IDrac.SubmitControlId;
                    webCredential.DomainElementName = connection.IDrac.DomainControlId;
                    webCredential.CustomJavaScript = connection.IDrac.CustomJavaScript;
                    webCredential.OtpHtmlElementName = connection.IDrac.OTPControlId;
                    webCredential.Otp = GetOtpCode(connection.IDrac);
                    webCredential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.IDrac.CustomAutoFillHtmlItems);
                    break;
                case ConnectionType.ILO:
                    webCredential.UsernameElementName = connection.ILO.UserNameControlId;
                    webCredential.PasswordElementName = connection.ILO.PasswordControlId;
                    webCredential.SubmitElementName = connection.ILO.SubmitControlId;
                    webCredential.DomainElementName = connection.ILO.DomainControlId;
                    webCredential.CustomJavaScript = connection.ILO.CustomJavaScript;
                    webCredential.OtpHtmlElementName = connection.ILO.OTPControlId;
                    webCredential.Otp = GetOtpCode(connection.ILO);
                    webCredential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.ILO.CustomAutoFillHtmlItems);
                    break;
            }
            return webCredential;
        }

        /// <summary>
        /// Returns the host of an absolute URI. Text that does not parse as absolute is returned
        /// whole; for example, "host/path" comes back unchanged, path included, so the path takes
        /// part in host comparisons. When the parsed host type is Unknown, the text before the
        /// first colon is used instead.
        /// </summary>
        private string GetHost(string url)
        {
            Uri.TryCreate(url, UriKind.Absolute, out Uri uri);

            if (uri == null)
            {
                return url;
            }

            if (uri.HostNameType == UriHostNameType.Unknown)
            {
                return url.Split(':')[0];
            }

            return uri.Host;
        }

        /// <summary>
        /// Web entries take their URL from the connection's WebBrowserUrl rather than from the Web
        /// settings object; other types read their own Url field.
        /// </summary>
        private string GetMainUrl(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }
            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    return connection.DataEntry.Url;

                case ConnectionType.Web:
                    return connection.WebBrowserUrl;

                case ConnectionType.IDrac:
                    return connection.IDrac.Url;

                case ConnectionType.ILO:
                    return connection.ILO.Url;
            }
            return string.Empty;
        }

        /// <summary>
        /// For a data entry, the first type in ConnectionTypeInfos decides: Account uses the
        /// account compare type, and any other type uses the web compare type. ConnectionTypeInfos
        /// must therefore hold at least one item. Null and unlisted types fall back to Domain.
        /// </summary>
        private BrowserExtensionLinkerCompareType GetMainUrlCompareType(Connection connection)
        {
            if (connection == null)
            {
                return BrowserExtensionLinkerCompareType.Domain;
            }
            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    if (connection.DataEntry.ConnectionTypeInfos[0].DataEntryConnectionType != DataEntryConnectionType.Account)
                    {
                        return connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb;
                    }
                    return connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount;
                case ConnectionType.Web:
                    return connection.Web.BrowserExtensionLinkerCompareType;
                case ConnectionType.IDrac:
                    return connection.IDrac.BrowserExtensionLinkerCompareType;
                case ConnectionType.ILO:
                    return connection.ILO.BrowserExtensionLinkerCompareType;
            }
            return BrowserExtensionLinkerCompareType.Domain;
        }

        /// <summary>
        /// Selects the regex by the same rule as GetMainUrlCompareType; an empty result lets
        /// IsUrlMatching use the main URL itself as the pattern.
        /// </summary>
        private string GetMainUrlRegex(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }
            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    if (connection.DataEntry.ConnectionTypeInfos[0].DataEntryConnectionType != DataEntryConnectionType.Account)
                    {
                        return connection.DataEntry.WebRegularExpression;
                    }
                    return connection.DataEntry.RegularExpression;
                case ConnectionType.Web:
                    return connection.Web.RegularExpression;
                case ConnectionType.IDrac:
                    return connection.IDrac.RegularExpression;
                case ConnectionType.ILO:
                    return connection.ILO.RegularExpression;
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares the request URL against each entry's main URL first and then its equivalent
        /// URLs. Each entry is resolved with variables before comparing, but the original,
        /// unresolved connection is what gets returned. The whole loop runs inside one
        /// ThreadManager.Invoke call.
        /// </summary>
        private Connection[] GetMatches(Connection[] entries, string url)
        {
            if (OptionManager.Options.IsDebugLevel(DebugLevel.HttpLinker))
            {
                LogManager.LogDebug($"GetMatches: {entries.Length} entries", DebugLevel.HttpLinker);
            }
            if (string.IsNullOrEmpty(url))
            {
                return new Connection[0];
            }
            // Only the request URL is lowercased; stored URLs and patterns are compared exactly as
            // stored.
            url = url.ToLower();

            if (string.IsNullOrEmpty(GetHost(url)))
            {
                return new Connection[0];
            }

            var matchingConnections = new List<Connection>();

            ThreadManager.Invoke(() =>
            {
                foreach (Connection connection in entries)
                {
                    var impersonatedConnection = VariableManager.ApplyVariables(true, false, connection, 0);
             
                    if (IsUrlMatching(url, GetMainUrl(impersonatedConnection), GetMainUrlCompareType(impersonatedConnection), GetMainUrlRegex(impersonatedConnection)))
                    {
                        matchingConnections.Add(connection);
                    }
                    else if (IsEquivalentUrlMatching(url, GetConnectionEquivalentUrls(impersonatedConnection)))
                    {
                        matchingConnections.Add(connection);
                    }
                }
            }, false);

            return matchingConnections.ToArray();
        }

        /// <summary>
        /// A missing OTP result, or any status other than Success, yields an empty string rather
        /// than an error.
        /// </summary>
        private string GetOtpCode(IWebConnection webConnection)
        {
            OtpResult otpResult = OtpHelper.Generate(webConnection);

            if (otpResult == null || otpResult.Status != OTPResultStatus.Success)
            {
                return string.Empty;
            }
            return otpResult.Code;
        }

        private int GetPort(string url)
        {
            Uri.TryCreate(url, UriKind.Absolute, out Uri uri);
            if (uri == null)
            {
                return BusinessManager.HelperService.ExtractPort(url, -1);
            }
            if (uri.HostNameType == UriHostNameType.Unknown)
            {
                return BusinessManager.HelperService.ExtractPort(url, -1);
            }
            if (uri.IsDefaultPort)
            {
                return -1;
            }
            return uri.Port;
        }

        /// <summary>
        /// Builds the secret-free view for get-entries: the icon is fetched through
        /// ThreadManager.Invoke and the processed user name is kept, while every other field is set
        /// to an empty string.
        /// </summary>
        private WebCredential GetPreCredentials(Connection connection)
        {
            WebCredential webCredential = new WebCredential();

            byte[] icon = null;

            ThreadManager.Invoke(() =>
            {
                IImage image = ImageService.GetLargeImage(connection);

                icon = ImageService.GetImageBytes(image);
            }, false);

            if (icon != null)
            {
                webCredential.Icon = Convert.ToBase64String(icon);
            }

            CredentialInfo credential;
            if (connection.ConnectionType == ConnectionType.DataEntry)
            {
                // Data entries take the credentials of their WebLoginInformation part; other types
                // use their default processed credentials.
                credential = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.WebLoginInformation);
            }
            else
            {
                credential = CredentialTypeManager.GetProcessedCredentials(connection);
            }

            webCredential.Username = string.IsNullOrEmpty(credential.UserName) ? string.Empty : credential.UserName;
            webCredential.Password = string.Empty;
            webCredential.Domain = string.Empty;
            webCredential.Otp = string.Empty;
            webCredential.OtpHtmlElementName = string.Empty;
            webCredential.UsernameElementName = string.Empty;
            webCredential.PasswordElementName = string.Empty;
            webCredential.SubmitElementName = string.Empty;
            webCredential.DomainElementName = string.Empty;
            webCredential.CustomJavaScript = string.Empty;

            return webCredential;
        }

        /// <summary>
        /// Returns null when the application is locked or nothing matches. A single match is logged
        /// as sent and returned straight away. Several matches open a picker through
        /// UIService.Invoke, and only a chosen entry is logged.
        /// </summary>
        private Connection GetSingleConnection(IEnumerable<Connection> connections)
        {
            if (LockService.IsLocked)
            {
                return null;
            }

            // The sequence is materialized once so that counting it and passing it to the picker
            // do not enumerate the source query again.
            connections = connections.ToList();
            int count = connections.ToArray().Count();
            if (count == 0)
            {
                return null;
            }

            Connection connection = null;
            if (count == 1)
            {
                connection = connections.First();
                LogManager.LogCredentialsSentToPlugin(connection,true);
                return connection;
            }

            UIService.Invoke(() => connection = UIService.ShowSelectEntry(connections.ToArray(), false));

            if (connection != null)
            {
                LogManager.LogCredentialsSentToPlugin(connection, true);
            }

            return connection;
        }

        private byte[] GetUserKey(string loginId)
        {
            return OptionManager.Options.GetDwlKey(loginId);
        }

        /// <summary>
        /// Creates a temporary web connection only so that ResolveCustomAutoFillSettings can
        /// process the items. It then reads the items back from that connection and copies each
        /// non-null item with its resolved value into the wire type.
        /// </summary>
        private WebCredentialCustomAutoFillHtmlItem[] GetWebCustomAutoFillHtmlItem(
            WebCustomAutoFillHtmlItem[] webCustomAutoFillHtmlItems)
        {
            Connection webConnection = ConnectionManager.CreateConnectionDynamicInstance(ConnectionType.Web, false);
            webConnection.Web.CustomAutoFillHtmlItems = webCustomAutoFillHtmlItems;
            ThreadManager.Invoke(() => { WebBrowserManager.ResolveCustomAutoFillSettings(webConnection); }, false);

            List<WebCredentialCustomAutoFillHtmlItem> webCredentialCustomAutoFills = new List<WebCredentialCustomAutoFillHtmlItem>();
            foreach (WebCustomAutoFillHtmlItem webCustomAutoFill in webConnection.Web.CustomAutoFillHtmlItems)
            {
                if (webCustomAutoFill != null)
                {
                    WebCredentialCustomAutoFillHtmlItem webCredentialCustomAutoFill = new WebCredentialCustomAutoFillHtmlItem();
                    webCredentialCustomAutoFill.FormID = webCustomAutoFill.FormID;
                    webCredentialCustomAutoFill.HtmlControlID = webCustomAutoFill.HtmlControlID;
                    webCredentialCustomAutoFill.InputType = webCustomAutoFill.InputType;
                    webCredentialCustomAutoFill.Name = webCustomAutoFill.Name;
                    webCredentialCustomAutoFill.Value = webCustomAutoFill.GetResolvedValue();
                    webCredentialCustomAutoFills.Add(webCredentialCustomAutoFill);
                }
            }
            return webCredentialCustomAutoFills.ToArray();
        }

        /// <summary>
        /// The first equivalent URL that matches wins. No regex override is passed, so the regex
        /// compare types use the item's own Url as the pattern.
        /// </summary>
        private bool IsEquivalentUrlMatching(string url, EquivalentUrlItem[] equivalentUrlItems)
        {
            foreach (EquivalentUrlItem equivalentUrlItem in equivalentUrlItems)
            {
                if (IsUrlMatching(url, equivalentUrlItem.Url, equivalentUrlItem.CompareType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares one request URL with one stored URL by the given compare type. mainRegex, when
        /// it is not empty, replaces the stored URL as the pattern for the two regex types only. An
        /// unlisted compare type never matches.
        /// </summary>
        private bool IsUrlMatching(string urlRequest, string sessionUrl, BrowserExtensionLinkerCompareType browserExtensionLinkerCompareType, string mainRegex = "")
        {
            switch (browserExtensionLinkerCompareType)
            {
                case BrowserExtensionLinkerCompareType.Domain:
                    var ignoredUrls = sessionUrl.Split(';').Where(url => !url.StartsWith("+") && !url.StartsWith("-")).ToArray();
                    var exactUrls = sessionUrl.Split(';').Where(url => url.StartsWith("+")).Select(c => c.Substring(1)).ToArray();
                    var ignoredParts = sessionUrl.Split(';').Where(url => url.StartsWith("-")).Select(c => c.Substring(1)).ToArray();

                    var requestUrlHostName = GetHost(urlRequest);
                    var requestUrlPort = GetPort(urlRequest);
                    var match = false;

                    foreach (var urlIgnore in ignoredUrls)
                    {
                        // The "+" and "-" rules are checked only once a plain item's host and port
                        // match, so a request matching no plain item returns false whatever the
                        // rules say.
                        if (requestUrlHostName != GetHost(urlIgnore) || requestUrlPort != GetPort(urlIgnore))
                        {
                            continue;
                        }

                        if (exactUrls.Length > 0 && exactUrls.Any(exactPart => !urlRequest.Contains(exactPart)))
                        {
                            return false;
                        }

                        if (ignoredParts.Length > 0 && ignoredParts.Any(urlRequest.Contains))
                        {
                            return false;
                        }

                        match = true;
                    }

                    return match;
                case BrowserExtensionLinkerCompareType.PublicDomain:
                    try
                    {
                        domainParser ??= new DomainParser(new FileTldRuleProvider(FileUtils.Combine(FileManager.ApplicationDirectory, "public_suffix_list.dat")));

                        bool domainMatch = domainParser
                                         .Get(urlRequest?.Replace("http://", string.Empty).Replace("https://",
                                             string.Empty))
                                         .RegistrableDomain ==
                                     domainParser
                                         .Get(sessionUrl?.Replace("http://", string.Empty).Replace("https://",
                                             string.Empty))
                                         .RegistrableDomain;

                        return domainMatch;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                case BrowserExtensionLinkerCompareType.RegularExpressionMatchHost:
                    {
                        string host = GetHost(urlRequest);
                        string regex = sessionUrl;
                        if (!string.IsNullOrEmpty(mainRegex))
                        {
                            regex = mainRegex;
                        }
                        // Regex.IsMatch is not anchored, so the pattern "corp" matches the host
                        // "x.corp.net". An invalid pattern throws ArgumentException, and this
                        // method does not catch it.
                        return Regex.IsMatch(host, regex);
                    }
                case BrowserExtensionLinkerCompareType.RegularExpressionMatchUrl:
                    {
                        string regex = sessionUrl;
                        if (!string.IsNullOrEmpty(mainRegex))
                        {
                            regex = mainRegex;
                        }
                        return Regex.IsMatch(urlRequest, regex);
                    }
                case BrowserExtensionLinkerCompareType.Host:
                    {
                        // Host and port must both be equal, and the path is ignored; GetPort's -1
                        // for a default port makes an explicit :443 equal to no port under https.
                        return GetHost(urlRequest) == GetHost(sessionUrl) && GetPort(urlRequest) == GetPort(sessionUrl);
                    }
                case BrowserExtensionLinkerCompareType.StartWith:
                    {
                        // The single-argument StartsWith compares using the current culture, and
                        // no normalization is done beyond the lowercasing in GetMatches.
                        return urlRequest.StartsWith(sessionUrl);
                    }
                case BrowserExtensionLinkerCompareType.ExactMatch:
                    {
                        // Plain ordinal string equality, so any difference in the path, query or a
                        // trailing slash prevents a match.
                        return sessionUrl == urlRequest;
                    }
                case BrowserExtensionLinkerCompareType.Never:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Serialization leaves out nulls and default values, which keeps replies small; that is
        /// why the capabilities flag needs its own Include override to be sent when false.
        /// </summary>
        private JsonSerializer NewJsonSerializer()
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// Returns one entry with its full credentials for the hex ID sent as entryId. The entry is
        /// checked again for browser-extension eligibility and execute permission, because the
        /// client supplies the ID directly. A missing or refused entry gives an empty array; an
        /// exception is logged and leaves Entries null, so it is left out of the reply.
        /// </summary>
        private ResponseData PasswordV2(JObject requestData)
        {
            ResponseData responseData = new ResponseData();
            if (requestData != null)
            {
               
                try
                {
                    string id = requestData["entryId"]?.Value<string>();
                    // Converts the hex form written by ToHexString back and uses its string form
                    // for the lookup.
                    id = id.FromHexString().ToString();
                    Connection connection = EngineCurrencyManager.DataSourceEngine.FindConnection(id);
                    if (connection == null)
                    {
                        responseData.Entries = new HttpBrowserLinkerResponseEntry[0];
                        return responseData;

                    }

                    if (SearchEntries(connection.ToSingleArray()).Length == 0
                        || SecurityRoleManager.CanExecute(connection) != CanExecuteResult.AllowedExecution)
                    {
                        responseData.Entries = new HttpBrowserLinkerResponseEntry[0];
                        return responseData;
                    }

                    // Variables are applied before the credentials are read, so the name and login
                    // returned are the resolved values.
                    var impersonatedConnection = VariableManager.ApplyVariables(true, false, connection, 0);

                    string name = impersonatedConnection.Name;
                    WebCredential credentials = GetCredentials(impersonatedConnection);
                    string uuid = impersonatedConnection.ID.ToHexString();
                    HttpBrowserLinkerResponseEntry entry = new HttpBrowserLinkerResponseEntry
                    {
                        Name = name,
                        Login = credentials.Username,
                        Password = credentials.Password,
                        Uuid = uuid,
                        UsernameHtmlElementName = credentials.UsernameElementName,
                        SubmitHtmlElementName = credentials.SubmitElementName,
                        PasswordHtmlElementName = credentials.PasswordElementName,
                        DomainHtmlElementName = credentials.DomainElementName,
                        Domain = credentials.Domain,
                        CustomJavascript = credentials.CustomJavaScript
                    };

                    responseData.Entries = entry.ToSingleArray();
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }
            return responseData;
        }

        /// <summary>
        /// Returns default(T), which is null for RequestData, when the body is not valid JSON; the
        /// error is only written to the debug log. Disposing the reader also closes the request's
        /// input stream.
        /// </summary>
        private T ReadContent<T>(Stream inputStream)
        {
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(inputStream)))
            {
                try
                {
                    JsonSerializer serializer = NewJsonSerializer();
                    return (T)serializer.Deserialize(reader, typeof(T));
                }
                catch (Exception ex2)
                {
                    LogManager.LogDebug(ex2);
                }
                return default(T);
            }
        }

        private void RefreshView()
        {
            ThreadManager.Invoke(() =>
            {
                UIManager.RefreshView();
            }, false);
        }

        /// <summary>
        /// Runs as the listener's completion callback. HttpListenerException from an aborted
        /// listener or a dropped client, and ThreadAbortException, end the request silently; any
        /// other failure is shown to the user as an error message.
        /// </summary>
        private void RequestHandler(IAsyncResult r)
        {
            try
            {
                DoRequestHandlerV2(r);
            }
            catch (HttpListenerException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(MsgResources.RequestHandlerFailed + ex);
            }
        }

        /// <summary>
        /// Issues one BeginGetContext at a time and waits on its handle, which is signalled when a
        /// request arrives rather than when it has been handled, so handlers can still be running
        /// when the next wait starts. Errors inside the loop are logged and the loop continues
        /// until stopped is set.
        /// </summary>
        private void Run()
        {
            try
            {
                while (!stopped)
                {
                    try
                    {
                        IAsyncResult result = listener.BeginGetContext(RequestHandler, listener);
                        result.AsyncWaitHandle.WaitOne();
                        result.AsyncWaitHandle.Close();
                    }
                    catch (Exception ex)
                    {
                        // Only listener errors are shown to the user; every error in the loop is
                        // written to the debug log.
                        if (ex is HttpListenerException)
                        {
                            UIManager.ShowErrorMessage(MsgResources.UnableToPprocessRequest + ex);
                        }
                        LogManager.LogDebug(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Uses the same private-vault condition as GetBrowserLinkerCapabilities, so vault entries
        /// are searched only when the extension is told the vault is supported.
        /// </summary>
        private Connection[] SearchEntries()
        {
            var connections = EngineCurrencyManager.DataSourceEngine.ConnectionWithSubConnections.ToList();
            
            if (!OptionManager.Options.DisableHttpLinkerPrivateVault && PrivateConnectionManager.IsSupported())
            {
                connections = connections.Concat(PrivateConnectionManager.ConnectionWithSubConnections).ToList();
            }
            
            return SearchEntries(connections);
        }

        /// <summary>
        /// Keeps five kinds of entries. Data entries with a web login type need
        /// WebEnableWebBrowserExtension, and data entries with an Account type need
        /// EnableWebBrowserExtension. Web, ILO and IDrac entries need their own
        /// EnableWebBrowserExtension flag.
        /// </summary>
        private Connection[] SearchEntries(IEnumerable<Connection> list)
        {
            var entries = list.Where(c =>
            {
                if (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.ConnectionTypes.Any(ct => ct.DataEntryConnectionType == DataEntryConnectionType.WebLoginInformation) && c.DataEntry.WebEnableWebBrowserExtension)
                {
                    return true;
                }
                if (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.ConnectionTypes.Any(ct => ct.DataEntryConnectionType == DataEntryConnectionType.Account) && c.DataEntry.EnableWebBrowserExtension)
                {
                    return true;
                }
                if (c.ConnectionType == ConnectionType.Web && c.Web.EnableWebBrowserExtension)
                {
                    return true;
                }
                if (c.ConnectionType == ConnectionType.ILO && c.ILO.EnableWebBrowserExtension)
                {
                    return true;
                }
                if (c.ConnectionType == ConnectionType.IDrac && c.IDrac.EnableWebBrowserExtension)
                {
                    return true;
                }
                return false;
            });

            return entries.ToArray();
        }

        /// <summary>
        /// Returns false when already started or disabled in the options; otherwise it returns
        /// HttpListener.IsSupported. A failure while starting the listener is logged, except on a
        /// development computer, and still returns true, with no thread running.
        /// </summary>
        private bool StartHttp()
        {
            if (httpThread != null)
            {
                return false;
            }
            if (OptionManager.Options.DisableHttpLinker)
            {
                LogManager.LogDebug(MsgResources.TheNETHttpListenerIsDisabledInYourRDMOptions, DebugLevel.Error);
                return false;
            }
            
            bool supported = HttpListener.IsSupported;
            if (supported)
            {
                try
                {
                    listener = new HttpListener();
                    listener.Prefixes.Add(
                        HttpPrefix
                        + ApplicationManager.Descriptor.HttpBrowserLinkerPort 
                        + "/");
                    listener.Start();
                    LogManager.LogDebug($"HttpListener listing at {listener.Prefixes.FirstOrDefault()}", DebugLevel.HttpLinker, false);
                    // The thread is created only after listener.Start succeeds, so when Start
                    // throws, httpThread stays null and a later StartHttp can try again.
                    httpThread = new Thread(Run);
                    httpThread.Start();
                    LogManager.LogDebug("HttpListener thread started.", DebugLevel.HttpLinker, false);
                }
                catch (Exception ex)
                {
                    if (!SystemManager.IsDevelopmentComputer)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
                return supported;
            }
            LogManager.LogDebug(MsgResources.TheNETHttpListenerIsNotSupportedOnYourOS, DebugLevel.Error);
            return supported;
        }

        /// <summary>
        /// Sets stopped before aborting, so callbacks fired by the abort return at once. Aborting
        /// the listener completes the pending BeginGetContext and so releases Run's wait. The
        /// thread is then aborted and cleared. A ThreadAbortException raised here returns without
        /// being logged.
        /// </summary>
        private void StopHttp()
        {
            try
            {
                handlers.Clear();
                stopped = true;
                if (listener != null)
                {
                    listener.Abort();
                }
                if (httpThread != null)
                {
                    httpThread.Abort();
                    httpThread = null;
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                {
                    return;
                }
                LogManager.LogDebug(ex);
            }
        }

        private bool TerminalServiceDetection()
        {
            return false;
        }

        /// <summary>
        /// Writes the reply in two layers. The object is serialized and encrypted, and the base64
        /// result is wrapped as a JSON object whose only property is "data". ContentLength64 is set
        /// before the body is written. A failure is only logged, and the caller still closes the
        /// response.
        /// </summary>
        private void WriteContent(HttpListenerResponse resp, object content, byte[] key)
        {
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    JsonSerializer serializer = NewJsonSerializer();
                    serializer.Serialize(sw, content);
                    string data = Encrypt(sw.ToString(), key);
                    using (StringWriter sw2 = new StringWriter())
                    {
                        serializer.Serialize(sw2, new { data });
                        byte[] b = Encoding.UTF8.GetBytes(sw2.ToString());
                        resp.ContentLength64 = b.Length;
                        resp.OutputStream.Write(b, 0, b.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Writes the same single-layer JSON without encryption; it is used only for the associate
        /// reply, before any shared key exists.
        /// </summary>
        private void WriteContentClear(HttpListenerResponse resp, object content)
        {
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    JsonSerializer serializer = NewJsonSerializer();
                    serializer.Serialize(sw, content);
                    byte[] b = Encoding.UTF8.GetBytes(sw.ToString());
                    resp.ContentLength64 = b.Length;
                    resp.OutputStream.Write(b, 0, b.Length);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
            }
        }

        /// <summary>
        /// Request body shared by every route. Data holds the encrypted, base64 JSON payload,
        /// DwlPublicKeyString and FriendlyName matter only for associate, and LoginId selects the
        /// stored mixed key.
        /// </summary>
        private class RequestData
        {
            [JsonProperty("applicationKey")]
            public string ApplicationKey { get; set; }

            [JsonProperty("data")]
            public string Data { get; set; }

            [JsonProperty("dwlPublicKey")]
            public string DwlPublicKeyString { get; set; }

            [JsonProperty("friendlyName")]
            public string FriendlyName { get; set; }

            [JsonProperty("loginId")]
            public string LoginId { get; set; }
        }

        /// <summary>
        /// The reply object; null members are left out. Associate fills LoginId and RdmPublicKey,
        /// while get-entries and get-password fill Entries.
        /// </summary>
        private class ResponseData
        {
            [JsonProperty("entries")]
            public HttpBrowserLinkerResponseEntry[] Entries { get; set; }

            [JsonProperty("loginId")]
            public string LoginId { get; set; }

            [JsonProperty("rdmPublicKey")]
            public string RdmPublicKey { get; set; }
        }

        /// <summary>
        /// Internal carrier between GetCredentials or GetPreCredentials and the response entries
        /// and update checks; it is never serialized itself.
        /// </summary>
        private class WebCredential
        {
            public string CustomJavaScript { get; set; }

            public string Domain { get; set; }

            public string DomainElementName { get; set; }

            public string Icon { get; set; }

            public string Otp { get; set; }

            public string OtpHtmlElementName { get; set; }

            public string Password { get; set; }

            public string PasswordElementName { get; set; }

            public string SubmitElementName { get; set; }

            public string Username { get; set; }

            public string UsernameElementName { get; set; }

            public WebCredentialCustomAutoFillHtmlItem[] WebCustomAutoFillHtmlItem { get; set; }
        }
    }

    /// <summary>
    /// Browser Linker capabilities
    /// </summary>
    public class HttpBrowserLinkerCapabilities
    {
        /// <summary>
        /// Include overrides the serializer's DefaultValueHandling.Ignore, so a false value is
        /// still written rather than left out.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool PrivateVaultSupported { get; set; }
    }

    /// <summary>
    /// Browser Linker request
    /// </summary>
    public class HttpBrowserLinkerRequest
    {
        public const string ASSOCIATE = "associate";
        public const string CHANGE_PUBLIC_KEYS = "change-public-keys";
        public const string GET_ALL_LOGINS = "get-all-logins";
        public const string GET_CREDENTIALS = "get-credentials";
        public const string GET_LOGINS = "get-logins";
        public const string GET_LOGINS_COUNT = "get-logins-count";
        public const string GET_WEBLOGINS = "get-weblogins";
        public const string SET_CREDENTIALS_LOG = "set-credentials-log";
        public const string SET_LOGIN = "set-login";
        public const string TEST_ASSOCIATE = "test-associate";

        public string ApplicationKey { get; set; }
        public string DestinationGroup { get; set; }
        public string Id { get; set; }
        public string ImageBytes { get; set; }
        public string Key { get; set; }
        public string Login { get; set; }
        public string LoginId { get; set; }
        public string Message { get; set; }
        public string Name { get; set; }
        public string Nonce { get; set; }
        public string Password { get; set; }
        public bool PrivateVault { get; set; }
        public byte[] PublicKey { get; set; }
        public string PublicKeyString { get; set; }
        public string Realm { get; set; }
        public string RequestType { get; set; }
        public string SubmitUrl { get; set; }
        public string Url { get; set; }
        public string Uuid { get; set; }
        public string Verifier { get; set; }
    }
}
