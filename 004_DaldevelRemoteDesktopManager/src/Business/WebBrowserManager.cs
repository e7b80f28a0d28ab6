/*
 * Static helpers for web connections: picking the URL to use, opening it, filling and submitting
 * login forms in an embedded web view, producing one-time-password codes, and simple HTTP reads
 * and writes. Form filling builds small JavaScript snippets from escaped text and runs them
 * through IWebView.EvaluateJavaScript, finding a control by id, then by name, then by an element
 * whose value equals the given ID. OTP secrets come from a data-source credential, a private-vault
 * search or the web connection itself, in that order. Each HTTP helper applies ProxyManager
 * settings to its request before sending it.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    ///     Provides methods to help manage web (HTML) references.
    /// </summary>
    public static class WebBrowserManager
    {
        /// <summary>
        ///     Extracts the URL.
        /// </summary>
        /// <param name="url">Semi-column seperated URLs.</param>
        public static string ExtractUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            //Compatibilty with double and single click on connection
            if (url.StartsWith("+") || url.StartsWith("-"))
            {
                url = url.Substring(1);
            }

            if (!url.Contains(";"))
            {
                return url;
            }

            return url.Split(';').FirstOrDefault();
        }

        /// <summary>
        /// Opens the address, as given, in the user's default web browser.
        /// </summary>
        public static void OpenBrowser(string url)
        {
            // Process.Start throws if xdg-open cannot be launched, and the call returns without
            // waiting for the browser.
            System.Diagnostics.Process.Start("xdg-open", url);
        }

        /// <summary>
        /// Finds the private-vault credential named by the connection's OTP search string. When no
        /// usable ID comes back, the user may pick from the KeePass credential entries instead; res
        /// stays null if the user answers No.
        /// </summary>
        public static Connection FindOTPPrivateVaultSearch(IWebConnection webConnection)
        {
            Connection res = null;

            string searchString = webConnection.OTPPrivateVaultSearchString;
            string cid = PrivateConnectionService.FindConnectionIDByName(searchString, ConnectionType.CredentialEntry)?.GetConnectionID(); //it return null if nothing is find

            //Search Text wasn't specific enough, so now we need to prompt the user to select the correct connection
            if (string.IsNullOrWhiteSpace(cid) || cid == Guid.Empty.ToString())
            {
                string msg = string.Format(MsgResources.UnableToFindThePrivateVaultCredentialXDoYouWantToSelectAnotherCredential, searchString);
                if (UIService.ShowYesNoQuestionMessage(msg) == DialogResult.Yes)
                {
                    // Only credential entries whose credential type is KeePass are offered for
                    // selection.
                    var connections = PrivateConnectionService.Connections.Where(x => x.ConnectionType == ConnectionType.CredentialEntry && x.Credentials.CredentialType == CredentialResolverConnectionType.KeePass).ToArray();
                    res = UIService.ShowSelectEntry(connections);
                }
            }
            else
            {
                //We have found the connection we want
                res = EngineCurrencyManager.PrivateVaultEngine.FindConnection(cid);
            }

            return res;
        }

        /// <summary>
        /// Returns the OTP Result from the web connection
        /// </summary>
        /// <returns>The otp result or null</returns>
        public static OtpResult GetOtpResult(IWebConnection webConnection)
        {
            // The 30-second step and the enum defaults are starting values; every branch that sets
            // a key also overwrites them.
            string secretKey = string.Empty;
            int otpTimeStep = 30;
            OTPHashAlgorithm otpHashAlgorithm = default(OTPHashAlgorithm);
            OTPCodeSize otpCodeSize = default(OTPCodeSize);

            // Only the first configured source is used: a linked data-source credential ID, then a
            // private-vault search string, then a key stored on the web connection. If the linked
            // credential cannot be found, the later sources are not tried and no code is produced.
            if (!string.IsNullOrEmpty(webConnection.OTPCredentialId))
            {
                var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(webConnection.OTPCredentialId);
                if (connection != null)
                {
                    secretKey = connection.Credentials.OTPKey;
                    otpTimeStep = connection.Credentials.OTPTimeStep;
                    otpHashAlgorithm = connection.Credentials.OTPHashAlgorithm;
                    otpCodeSize = connection.Credentials.OTPCodeSize;
                }
            }
            else if (!string.IsNullOrEmpty(webConnection.OTPPrivateVaultSearchString))
            {
                var connection = FindOTPPrivateVaultSearch(webConnection);
                if (connection != null)
                {
                    secretKey = connection.Credentials.OTPKey;
                    otpTimeStep = connection.Credentials.OTPTimeStep;
                    otpHashAlgorithm = connection.Credentials.OTPHashAlgorithm;
                    otpCodeSize = connection.Credentials.OTPCodeSize;
                }
            }
            else if (!string.IsNullOrEmpty(webConnection.OTPKey))
            {
                secretKey = webConnection.OTPKey;
                otpTimeStep = webConnection.OTPTimeStep;
                otpHashAlgorithm = webConnection.OTPHashAlgorithm;
                otpCodeSize = webConnection.OTPCodeSize;
            }

            // No key from any source and a generation status other than Success both give null, so
            // callers cannot tell these cases apart.
            if (!string.IsNullOrEmpty(secretKey))
            {
                OtpResult otp = OtpHelper.Generate(secretKey, otpTimeStep, otpHashAlgorithm, otpCodeSize);
                if (otp.Status == OTPResultStatus.Success)
                {
                    return otp;
                }

                return null;
            }

            return null;
        }

        /// <summary>
        ///     Resolves the HTML form item when they have to be prompted.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public static void ResolveCustomAutoFillSettings(Connection connection)
        {
            if (connection is null)
            {
                return;
            }

            List<WebCustomAutoFillHtmlItem> allItems = new List<WebCustomAutoFillHtmlItem>();
            List<WebCustomAutoFillHtmlItem> promptItems = new List<WebCustomAutoFillHtmlItem>();

            foreach (var item in connection.Web.CustomAutoFillHtmlItems)
            {
                allItems.Add(item);
                if (item.Prompt)
                {
                    promptItems.Add(item);
                }
            }

            if (promptItems.Count > 0)
            {
                var items = UIService.ShowWebCustomAutoFillPrompt(promptItems.ToArray());
                if (items == null)
                {
                    return;
                }

                foreach (WebCustomAutoFillHtmlItem item in allItems)
                {
                    // Name is the matching key: if several answers share a name the first one
                    // wins, and items without an answer keep their values.
                    var promptItem = items.FirstOrDefault(i => i.Name == item.Name);
                    if (promptItem != null)
                    {
                        item.Value = promptItem.Value;
                        item.SecureValue = promptItem.SecureValue;
                    }
                }

                // The connection's collection is replaced by a new array holding every item,
                // prompted or not, in its original order.
                connection.Web.CustomAutoFillHtmlItems = allItems.ToArray();
            }
        }

        /// <summary>
        /// Fills the username, password, domain and custom fields, then may submit the form.
        /// Returns true when the username or password step reported success, and sets submited only
        /// when a submit was issued. Since SetElementValue always returns true, a field counts as
        /// filled whenever its control ID is configured.
        /// </summary>
        public static bool FillAutoLogin(IWebView webBrowser, IWebConnection connection, bool alreadySubmited, out bool submited)
        {
            var webConnection = connection;
            submited = false;

            if (webConnection == null)
                return false;

            //the appearance of this event causes the loading of the username and password fields
            bool usernameFilled = false;
            bool passwordFilled = false;

            if (!string.IsNullOrEmpty(webConnection.UserNameControlId))
                usernameFilled = SetElementValue(webBrowser, webConnection.UserNameControlId, webConnection.WebBrowserUserName, webConnection.FormId);

            if (!string.IsNullOrEmpty(webConnection.PasswordControlId))
                passwordFilled = SetElementValue(webBrowser, webConnection.PasswordControlId, webConnection.WebBrowserPassword, webConnection.FormId);

            // The domain and custom-field results do not affect the return value.
            if (!string.IsNullOrEmpty(webConnection.DomainControlId))
                SetElementValue(webBrowser, webConnection.DomainControlId, webConnection.WebBrowserDomain, webConnection.FormId);

            //custom fields
            if (webConnection.CustomAutoFillHtmlItems != null)
            {
                foreach (var item in webConnection.CustomAutoFillHtmlItems)
                {
                    if (!string.IsNullOrEmpty(item.HtmlControlID))
                    {
                        // Each custom item uses its own FormID, which may differ from the login
                        // form, and GetResolvedValue supplies the text to insert.
                        SetElementValue(webBrowser, item.HtmlControlID, item.GetResolvedValue(), item.FormID);
                    }
                }
            }

            var isFilled = usernameFilled || passwordFilled;

            //Submit event
            if (string.IsNullOrEmpty(webConnection.SubmitControlId))
                return isFilled;

            // Submitting continues only when the username was filled or the connection allows
            // submitting without one, and when the password was filled or no password control is
            // configured.
            if (!(usernameFilled || webConnection.SubmitWithoutUserName))
                return isFilled;

            if (!(passwordFilled || string.IsNullOrEmpty(webConnection.PasswordControlId)))
                return isFilled;

            //Avoid resubmit
            if (!alreadySubmited && connection.AutoSubmit)
            {
                // The special value [ENTER], compared case-insensitively, issues no click, so
                // submited stays false.
                if (webConnection.SubmitControlId.ToUpper() == "[ENTER]")
                {
                    return isFilled;
                }
                else if (ClickElement(webBrowser, webConnection.SubmitControlId, webConnection.FormId))
                {
                    submited = true;
                }
            }

            return isFilled;
        }



        /// <summary>
        /// Without a form ID it clicks the first element found by id, then by name, then the first
        /// element whose value equals the control ID. It returns true whether or not anything was
        /// found or clicked.
        /// </summary>
        private static bool ClickElement(IWebView webView, string controlId, string formId)
        {
            controlId = EscapeJavaScript(controlId);
            formId = EscapeJavaScript(formId);

            // When a form id is provided, the control id is ignored and the form will submit.
            if (!string.IsNullOrEmpty(formId))
            {
                webView.EvaluateJavaScript(@"document.getElementById('" + formId + @"').submit();");
            }
            else if (!string.IsNullOrEmpty(controlId))
            {
                // The control ID sits inside single quotes in the id and name lookups and inside
                // double quotes in the value match, which is why EscapeJavaScript escapes both
                // kinds of quote.
                string script = @"
                    if(document.getElementById('" + controlId + @"') != null) {
                        document.getElementById('" + controlId + @"').click();
                    }
                    else if(document.getElementsByName('" + controlId + @"')[0] != null) {
                        document.getElementsByName('" + controlId + @"')[0].click();
                    }
                    else {
                        var elems = document.body.getElementsByTagName(""*"");
                        var count = elems.length;
                        for(var i = 0; i < count; i++)
                        {
                            if(elems[i].value == """ + controlId + @""")
                            {
                                elems[i].click();
                                break;
                            }
                        }
                    }";

                webView.EvaluateJavaScript(script);
            }

            return true;
        }

        /// <summary>
        /// Writes a value into a field. With a form ID it addresses document.forms[form][control]
        /// directly, and that script fails in the page if either one is missing; otherwise it tries
        /// id, then name, then an element whose current value equals the control ID. Returns true
        /// without checking the outcome.
        /// </summary>
        private static bool SetElementValue(IWebView webView, string controlId, string value, string formId)
        {
            // All three strings are escaped because each one is placed inside a JavaScript string
            // literal.
            controlId = EscapeJavaScript(controlId);
            value = EscapeJavaScript(value);
            formId = EscapeJavaScript(formId);

            if (!string.IsNullOrEmpty(formId))
            {
                webView.EvaluateJavaScript(@"document.forms['" + formId + @"']['" + controlId + @"'].value = '" + value + @"';");
            }
            else
            {
                string script = @"
                    if(document.getElementById('" + controlId + @"') != null) {
                        document.getElementById('" + controlId + @"').value = '" + value + @"';
                    }
                    else if(document.getElementsByName('" + controlId + @"')[0] != null) {
                        document.getElementsByName('" + controlId + @"')[0].value = '" + value + @"';
                    }
                    else {
                        var elems = document.body.getElementsByTagName(""*"");
                        var count = elems.length;
                        for(var i = 0; i < count; i++)
                        {
                            if(elems[i].value == """ + controlId + @""")
                            {
                                elems[i].value = '" + value + @"';
                                break;
                            }
                        }
                    }";

                webView.EvaluateJavaScript(script);
            }

            return true;
        }

        /// <summary>
        /// Backslashes are doubled first so the backslashes added for quotes and line breaks are
        /// not doubled again; "O'Brien" becomes "O\'Brien" and a line break becomes the two
        /// characters \n. Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeJavaScript(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// Returns the web file size.
        /// </summary>
        /// <param name="url">The URL.</param>
        public static int GetWebFileSize(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return 0;
            }

            try
            {
                var request = WebRequest.Create(url);

                ProxyManager.ApplyProxy(request);

                request.Method = "HEAD";
                using (WebResponse response = request.GetResponse())
                {
                    if (int.TryParse(response.Headers.Get("Content-Length"), out int ContentLength))
                        return ContentLength;
                    else
                        return 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return -1;
            }
        }

        /// <summary>
        /// Reads the bytes from web.
        /// </summary>
        /// <param name="url">The URL.</param>
        public static ModifiedSinceResponse ReadBytesFromWebIfModifiedSince(string url, DateTime lastModifiedUtc)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            LogManager.LogDebug("Web request: " + url);

            var response = new ModifiedSinceResponse();

            var httpWebResponse = IsResourceModified(url, lastModifiedUtc);

            if(httpWebResponse == null)
            {
                return null;
            }

            response.StatusCode = httpWebResponse.StatusCode;

            if (httpWebResponse.StatusCode == HttpStatusCode.NotModified || httpWebResponse.StatusCode == HttpStatusCode.NotFound || httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
            {
                httpWebResponse.Close();
                return response;
            }

            response.LastModified = httpWebResponse.LastModified;

            using (var remoteStream = httpWebResponse.GetResponseStream())
            {
                using (var memoryStream = new MemoryStream())
                {
                    // The whole body is buffered in memory before the response is closed.
                    StreamUtils.Copy(remoteStream, memoryStream);
                    response.ByteArray = memoryStream.ToArray();
                }
            }

            httpWebResponse.Close();

            return response;
        }

        /// <summary>
        /// Downloads the URL as text over a connection that is not kept alive. GetResponse throws
        /// on error statuses and network failures, and this method does not catch them.
        /// StreamReader takes the encoding from a byte-order mark and otherwise reads UTF-8.
        /// </summary>
        public static string ReadFileContentFromWeb(string filenameUrl)
        {
            if (string.IsNullOrEmpty(filenameUrl))
            {
                return null;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(filenameUrl));

            request.KeepAlive = false;

            ProxyManager.ApplyProxy(request);

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
            {
                using (Stream stream = httpWebResponse.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }

            return null;
        }

        public static Stream ReadFileStreamFromWeb(string filenameUrl)
        {
            if (string.IsNullOrEmpty(filenameUrl))
            {
                return null;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(filenameUrl));

            request.KeepAlive = false;

            ProxyManager.ApplyProxy(request);

            using (HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse())
            {
                using (Stream receiveStream = httpWebResponse.GetResponseStream())
                {
                    if (receiveStream != null)
                    {
                        // The body is copied into a MemoryStream so the returned stream stays
                        // readable after the response is disposed; its position is reset to 0, and
                        // the caller owns it from here.
                        MemoryStream receiveMemoryStream = new MemoryStream();
                        StreamUtils.Copy(receiveStream, receiveMemoryStream);
                        receiveMemoryStream.Position = 0;
                           
                        return receiveMemoryStream;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uploads the text as UTF-8 with PUT and sends a blob-type header of BlockBlob.
        /// ContentLength has to equal the bytes written, so it is taken from the encoded array: "é"
        /// is one character but two bytes.
        /// </summary>
        public static HttpWebResponse SaveFileStreamToWeb(string url, string content)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
            ProxyManager.ApplyProxy(request);

            Byte[] bitmapData = System.Text.Encoding.UTF8.GetBytes(content);

            request.Method = "PUT";
            request.ContentLength = bitmapData.Length;
            request.Headers.Add("x-ms-blob-type", "BlockBlob");
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bitmapData, 0, bitmapData.Length);
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                return response;
            }
        }



        /// <summary>
        /// Sends a GET, the default method, with If-Modified-Since unless the date is
        /// DateTime.MinValue, which stands for no known date. Errors from GetResponse are caught
        /// below.
        /// </summary>
        private static HttpWebResponse IsResourceModified(string url, DateTime dateTime)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return null;
                }

                LogManager.LogDebug("Web request: " + url);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));

                if(dateTime != DateTime.MinValue)
                {
                    request.IfModifiedSince = dateTime;
                }

                ProxyManager.ApplyProxy(request);

                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // HttpWebRequest raises error statuses, including 304 Not Modified and 404, as a
                // WebException of kind ProtocolError, so that response is handed back for the
                // caller to inspect.
                if(ex.Status == WebExceptionStatus.ProtocolError)
                {
                    return (HttpWebResponse)ex.Response;
                }

                // Other WebExceptions are rethrown to the caller; the general catch below handles
                // only exceptions that are not WebExceptions, logging them and returning null.
                throw;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
                return null;
            }
        }
    }
}
