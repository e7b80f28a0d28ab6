/*
 * Talks over HTTP to a password vault through its newer REST API and its older web services,
 * turning the JSON replies into account, safe and token objects with Newtonsoft JObject. Login
 * must run first: it picks a logon endpoint from the API version and authentication mode, replaces
 * the shared static CookieContainer and returns the session token. Every later request sends that
 * token as its Authorization header through SetRequestDefaultHeader and attaches the same cookie
 * container. Failures are caught and logged, and the caller gets an empty object, an empty list or
 * null depending on the method. LogInavalidLicenseError writes a licensing message to the
 * connection log, online or offline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;
using HttpUtility = System.Web.HttpUtility;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class CyberArkManager
	{
		public const string LINK_HELP_INVALID_LICENSE = "https://api.vendor.example/Redirection/0bb2db38-23fe-46f8-8490-59368cacf186";
		/// <summary>
		/// Page size that GetAccounts sends as its limit parameter; the caller's offset argument
		/// sets where that page starts.
		/// </summary>
		public const int GET_ACCOUNT_LIST_LIMIT = 500;
		/// <summary>
		/// In every template, {0} is the base url and {1} the virtual application name, and {2},
		/// where present, is an account id or a ready-built query string. The api/API paths serve
		/// the V10 methods, and the WebServices paths serve Login for V9 and the V9 methods.
		/// </summary>
		private const string GET_ACCOUNT = @"{0}/{1}/api/Accounts/{2}";
		private const string GET_ACCOUNT_PASSWORD_V9 = @"{0}/{1}/WebServices/PIMServices.svc/Accounts/{2}/Credentials";
		private const string GET_ACCOUNTS = @"{0}/{1}/api/Accounts?{2}";
		private const string GET_ACCOUNTS_V9 = @"{0}/{1}/WebServices/PIMServices.svc/Accounts?{2}";
		private const string GET_SAFES = @"{0}/{1}/WebServices/PIMServices.svc/Safes";
		private const string LDAP_POST_LOGON = @"{0}/{1}/API/auth/LDAP/Logon";
		private const string POST_ACCOUNT_PASSWORD = @"{0}/{1}/API/Accounts/{2}/Password/Retrieve";
		private const string POST_LOGOFF = @"{0}/{1}/API/Auth/Logoff";
		private const string POST_LOGON = @"{0}/{1}/API/auth/Cyberark/Logon";
		private const string POST_LOGON_V9 = @"{0}/{1}/WebServices/auth/Cyberark/CyberArkAuthenticationService.svc/Logon";
		private const string RADIUS_POST_LOGON = @"{0}/{1}/API/auth/RADIUS/Logon";
		private const string WINDOWS_POST_LOGON = @"{0}/{1}/API/auth/Windows/Logon";

		/// <summary>
		/// -1 marks "not chosen yet"; once set, the same number is reused for every V9 login in the
		/// process.
		/// </summary>
		static int connectionNumber = -1;
		
		/// <summary>
		/// Null until Login first runs, which replaces it with a new container each time; every
		/// other request attaches it so that cookies set at logon travel with later calls.
		/// </summary>
		public static CookieContainer CookieContainer { get; set; }

		/// <summary>
		/// The value is drawn lazily from RandomUtils.Next(10, 100) on first read and then kept.
		/// </summary>
		private static int ConnectionNumber
		{
			get
			{
				if (connectionNumber == -1)
				{
					connectionNumber = RandomUtils.Next(10, 100);
				}
				return connectionNumber;
			}
		}

		/// <summary>
		/// Fetches one account by id from the V10 API and always returns an account object, never
		/// null; on a non-OK status, a missing stream, a reply without "id" or any logged exception
		/// that object stays blank.
		/// </summary>
		public static CyberArkAccountV10 GetAccount(string url, string virtualAppName, string token, string accountID, CyberArkDomainSearchMethod domainSearchMethod, CyberArkDomainField domainField, string domainCustomField)
		{
			CyberArkAccountV10 account = new CyberArkAccountV10();

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(GET_ACCOUNT, url, virtualAppName, accountID));
				SetRequestDefaultHeader(request, token);
				request.Method = "GET";
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return account;
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return account;
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						JObject obj = JObject.Parse(reader.ReadToEnd());

						// Only "id" is checked before reading; the other four properties are read
						// directly from the reply.
						if (obj == null || obj["id"] == null)
						{
							return account;
						}

						account.ID = obj["id"].Value<string>();
						account.Name = obj["name"].Value<string>();
						account.Address = obj["address"].Value<string>();
						account.Username = obj["userName"].Value<string>();
						account.SafeName = obj["safeName"].Value<string>();

						// Domain is filled only for the SpecificField method. Address and
						// DomainOrAddress both read "address", while "Domain", "LogonDomain" and
						// the caller's custom key are looked up with exactly the casing shown. An
						// absent key leaves Domain unset.
						if (domainSearchMethod == CyberArkDomainSearchMethod.SpecificField)
						{
							JToken customDomainToken;

							switch (domainField)
							{
								case CyberArkDomainField.Address:
								case CyberArkDomainField.DomainOrAddress: if (obj.TryGetValue("address", out customDomainToken)) { account.Domain = customDomainToken.Value<string>(); } break;
								case CyberArkDomainField.Domain: if (obj.TryGetValue("Domain", out customDomainToken)) { account.Domain = customDomainToken.Value<string>(); } break;
								case CyberArkDomainField.LogonDomain: if (obj.TryGetValue("LogonDomain", out customDomainToken)) { account.Domain = customDomainToken.Value<string>(); } break;
								case CyberArkDomainField.CustomField: if (obj.TryGetValue(domainCustomField, out customDomainToken)) { account.Domain = customDomainToken.Value<string>(); } break;
							}
						}

						return account;
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}

			return account;
		}

		/// <summary>
		/// Retrieves a password through the V10 retrieve endpoint by POSTing a JSON body with the
		/// reason and ticket details. It returns the unquoted password text, or null on a non-OK
		/// status, a missing stream or an exception.
		/// </summary>
		public static string GetAccountPassword(string url, string virtualAppName, string token, string accountId, string reason, string ticketingSystemName, int ticketId, string machine)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(POST_ACCOUNT_PASSWORD, url, virtualAppName, accountId));
				SetRequestDefaultHeader(request, token);
				request.Method = "POST";
				JObject obj = new JObject();
				obj["reason"] = reason;
				obj["TicketingSystemName"] = ticketingSystemName;
				obj["TicketId"] = ticketId;
				// Version, ActionType and isUse are sent with the same fixed values on every call.
				obj["Version"] = 0;
				obj["ActionType"] = "show";
				obj["isUse"] = false;
				obj["Machine"] = machine;
				// ContentLength is the UTF-8 byte count of the body rather than its character
				// count, and it is set before the request stream is opened and written.
				var data = Encoding.UTF8.GetBytes(obj.ToString());
				request.ContentLength = data.Length;
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						LogManager.LogDebug("CyberArk GetAccountPassword Failed: " + response.StatusCode, DebugLevel.Debug, false);
						return null;
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return null;
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						string result = reader.ReadToEnd();

						// The reply is a JSON string literal, so it is unwrapped by hand. For a
						// raw body "ab\"c\\d", the outer characters are dropped, giving ab\"c\\d,
						// then \" becomes " and \\ becomes \, giving ab"c\d. The first and last
						// characters are dropped whenever any quote appears anywhere in the text.
						if (!String.IsNullOrEmpty(result) && result.Length >= 2 && result.Contains("\""))
						{
							result = result.Substring(1, result.Length - 2);
						}

						if (!String.IsNullOrEmpty(result) && result.Contains(@"\"""))
						{
							result = result.Replace(@"\""", @"""");
						}

						if (!String.IsNullOrEmpty(result) && result.Contains(@"\\"))
						{
							result = result.Replace(@"\\", @"\");
						}

						return result;
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
				return null;
			}
		}

		/// <summary>
		/// Reads a password from the V9 credentials endpoint and returns the body exactly as
		/// received, with no unquoting. It returns null on a non-OK status, a missing stream or an
		/// exception.
		/// </summary>
		public static string GetAccountPasswordV9(string url, string virtualAppName, string token, string accountId)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(GET_ACCOUNT_PASSWORD_V9, url, virtualAppName, accountId));
				SetRequestDefaultHeader(request, token);
				request.Method = "GET";
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return null;
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}

			return null;
		}

		/// <summary>
		/// Lists one page of V10 accounts in a safe, sorted by UserName, and returns an empty list
		/// rather than null on any failure. Unlike GetAccount, it does not fill Domain.
		/// </summary>
		public static List<CyberArkAccountV10> GetAccounts(string url, string virtualAppName, string token, string safeName, int offset)
		{
			try
			{
				// For offset 500 and safe Finance this builds
				// search=&sort=UserName&offset=500&limit=500&filter=safename eq Finance; safeName
				// is appended as given.
				string arguments = "search=&sort=UserName&offset=" + offset + "&limit=" + GET_ACCOUNT_LIST_LIMIT + "&filter=safename eq " + safeName;

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(GET_ACCOUNTS, url, virtualAppName, arguments));
				SetRequestDefaultHeader(request, token);
				request.Method = "GET";
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return new List<CyberArkAccountV10>();
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return new List<CyberArkAccountV10>();
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						JObject obj = JObject.Parse(reader.ReadToEnd());

						if (obj == null || obj["value"] == null)
						{
							return new List<CyberArkAccountV10>();
						}

						List<CyberArkAccountV10> result = new List<CyberArkAccountV10>();

						foreach (JToken childJToken in obj["value"])
						{
							CyberArkAccountV10 account = new CyberArkAccountV10();
							account.ID = childJToken["id"].Value<string>();
							account.Name = childJToken["name"].Value<string>();
							account.Address = childJToken["address"].Value<string>();
							account.Username = childJToken["userName"].Value<string>();
							account.SafeName = childJToken["safeName"].Value<string>();
							result.Add(account);
						}

						return result;
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}

			return new List<CyberArkAccountV10>();
		}

		/// <summary>
		/// Searches a safe through the V9 web service, optionally by keywords. It returns null on
		/// any failure, unlike the empty list from GetAccounts. On success the result holds the
		/// parsed accounts and, when the reply has "Count", that number in AccountCount.
		/// </summary>
		public static CyberArkGetAccountsResult GetAccountsV9(string url, string virtualAppName, string token, string safeName, string keywords, CyberArkDomainSearchMethod domainSearchMethod, CyberArkDomainField domainField, string domainCustomField)
		{
			string arguments = "Safe=" + safeName;

			if (!String.IsNullOrEmpty(keywords))
			{
				// The keywords are URL-encoded before going into the query
				// string.
				arguments += "&Keywords=" + Uri.EscapeDataString(keywords);
			}

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(GET_ACCOUNTS_V9, url, virtualAppName, arguments));
				SetRequestDefaultHeader(request, token);
				request.Method = "GET";
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return null;
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						JObject obj = JObject.Parse(reader.ReadToEnd());

						if (obj == null || obj["accounts"] == null)
						{
							return null;
						}

						// "Count" is optional in the reply; when it is absent, AccountCount keeps
						// its default value.
						if (obj["Count"] != null)
						{
							LogManager.LogDebug("CyberArk GetAccounts count = " + obj["Count"].Value<string>(), DebugLevel.Debug, false);
						}

						List<CyberArkAccount> accountList = new List<CyberArkAccount>();
						CyberArkGetAccountsResult result = new CyberArkGetAccountsResult();

						if (obj["Count"] != null)
						{
							result.AccountCount = obj["Count"].Value<int>();
						}

						foreach (JToken childJToken in obj["accounts"])
						{
							// Entries lacking AccountID or Properties are skipped entirely.
							// Properties come as Key/Value pairs, and each Key is compared with
							// fixed names, so a repeated key overwrites the earlier value.
							if (childJToken["AccountID"] != null && childJToken["Properties"] != null)
							{
								CyberArkAccount account = new CyberArkAccount();
								account.AccountID = childJToken["AccountID"].Value<string>();

								foreach (JToken accountProperty in childJToken["Properties"])
								{
									if (accountProperty["Key"] != null && accountProperty["Value"] != null)
									{
										if (accountProperty["Key"].Value<string>() == "Safe")
										{
											account.Safe = accountProperty["Value"].Value<string>();
										}

										if (accountProperty["Key"].Value<string>() == "Folder")
										{
											account.Folder = accountProperty["Value"].Value<string>();
										}

										if (accountProperty["Key"].Value<string>() == "Name")
										{
											account.Name = accountProperty["Value"].Value<string>();
										}

										if (accountProperty["Key"].Value<string>() == "UserName")
										{
											account.Username = accountProperty["Value"].Value<string>();
										}

										if (accountProperty["Key"].Value<string>() == "PolicyID")
										{
											account.PolicyID = accountProperty["Value"].Value<string>();
										}

										if (accountProperty["Key"].Value<string>() == "DeviceType")
										{
											account.DeviceType = accountProperty["Value"].Value<string>();
										}

										// The domain choice is tested for each property, so Domain
										// takes the value of the matching key. Here Address and
										// DomainOrAddress match the capitalised "Address", unlike
										// the lowercase V10 field. A custom key equal to one of
										// the fixed names, such as "Name", sets both fields.
										if (domainSearchMethod == CyberArkDomainSearchMethod.SpecificField)
										{
											switch (domainField)
											{
												case CyberArkDomainField.Address:
												case CyberArkDomainField.DomainOrAddress: if (accountProperty["Key"].Value<string>() == "Address") { account.Domain = accountProperty["Value"].Value<string>(); } break;
												case CyberArkDomainField.Domain: if (accountProperty["Key"].Value<string>() == "Domain") { account.Domain = accountProperty["Value"].Value<string>(); } break;
												case CyberArkDomainField.LogonDomain: if (accountProperty["Key"].Value<string>() == "LogonDomain") { account.Domain = accountProperty["Value"].Value<string>(); } break;
												case CyberArkDomainField.CustomField: if (accountProperty["Key"].Value<string>() == domainCustomField) { account.Domain = accountProperty["Value"].Value<string>(); } break;
											}
										}
									}
								}

								accountList.Add(account);
							}
						}

						result.Accounts = accountList;
						return result;
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}

			return null;
		}

		/// <summary>
		/// Lists all V9 safes from the "GetSafesResult" array. Entries without SafeName are dropped
		/// and Description is optional. It returns null on failure and may return an empty array
		/// when the safe list is empty.
		/// </summary>
		public static CyberArkSafe[] GetSafes(string url, string virtualAppName, string token)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(GET_SAFES, url, virtualAppName));
				SetRequestDefaultHeader(request, token);
				request.Method = "GET";
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						return null;
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return null;
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						JObject obj = JObject.Parse(reader.ReadToEnd());

						if (obj == null || obj["GetSafesResult"] == null)
						{
							return null;
						}

						List<CyberArkSafe> result = new List<CyberArkSafe>();

						foreach (JToken childJToken in obj["GetSafesResult"])
						{
							if (childJToken["SafeName"] != null)
							{
								CyberArkSafe safe = new CyberArkSafe();
								safe.SafeName = childJToken["SafeName"].Value<string>();

								if (childJToken["Description"] != null)
								{
									safe.Description = childJToken["Description"].Value<string>();
								}

								result.Add(safe);
							}
						}

						return result.ToArray();
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}

			return null;
		}

		/// <summary>
		/// A null connection is ignored. conInfo is built before the try block, so an exception
		/// from its constructor reaches the caller.
		/// </summary>
		public static void LogInavalidLicenseError(Connection connection)
		{
			if (connection == null)
			{
				return;
			}
			
			LogConnectionInformationInfo conInfo = new LogConnectionInformationInfo(connection, ConnectionService.DataSourceID, connection.RepositoryID, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense);
			
			// Offline sessions go straight to OfflineManager. If writing to the online data source
			// log throws, the message falls back to the offline log.
			try
			{
				if (OfflineManager.IsOffline)
				{
					OfflineManager.LogConnectionInformation(connection, ConnectionService.DataSourceID, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense);
				}
				else
				{
					ConnectionService.DataSource.Log.LogConnectionInformation(conInfo);
				}
			}
			catch
			{
				OfflineManager.LogConnectionInformation(connection, ConnectionService.DataSourceID, MsgResources.TheCyberArkIntegrationRequiresAtLeastASiteLicense);
			}
		}

		/// <summary>
		/// Returns the session token that later calls pass to SetRequestDefaultHeader, or null on
		/// failure. Any exception is logged rather than thrown.
		/// </summary>
		public static string Login(string url, string virtualAppName, CyberArkApiVersion apiVersion, CyberArkAuthenticationMode authMode, string username, string password)
		{
			// The V9 logon template is the default, so every V9 login uses it whatever authMode is
			// given. A V10 mode not listed in the switch also keeps this template.
			string uri = POST_LOGON_V9;

			if (apiVersion == CyberArkApiVersion.CyberArkVaultV10)
			{
				switch (authMode)
				{
					case CyberArkAuthenticationMode.CyberArk: uri = POST_LOGON; break;
					case CyberArkAuthenticationMode.Windows: uri = WINDOWS_POST_LOGON; break;
					case CyberArkAuthenticationMode.LDAP: uri = LDAP_POST_LOGON; break;
					case CyberArkAuthenticationMode.Radius: uri = RADIUS_POST_LOGON; break;
				}
			}

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(uri, url, virtualAppName));
				request.Method = "POST";
				JObject obj = new JObject();
				obj["username"] = username;
				obj["password"] = password;

				// Only the V9 body carries useRadiusAuthentication, always false, and the
				// process-wide ConnectionNumber.
				if (apiVersion != CyberArkApiVersion.CyberArkVaultV10)
				{
					obj["useRadiusAuthentication"] = false;
					obj["connectionNumber"] = ConnectionNumber;
				}

				var data = Encoding.UTF8.GetBytes(obj.ToString());
				request.ContentLength = data.Length;
				request.ContentType = "application/json; charset=UTF-8";
				// A fresh container per login drops cookies from any earlier session; this is the
				// instance later requests reuse.
				CookieContainer = new CookieContainer();
				request.CookieContainer = CookieContainer;

				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					// A non-OK status shows an error message but does not stop the method, which
					// still reads the body below.
					if (response.StatusCode != HttpStatusCode.OK)
					{
						UIService.ShowErrorMessage(String.Format(MsgResources.LoginFailedX, response.StatusCode), false);
					}

					Stream stream = response.GetResponseStream();

					if ((stream == null))
					{
						return null;
					}

					using (StreamReader reader = new StreamReader(stream))
					{
						string result = reader.ReadToEnd();

						// A V9 reply wraps the token in an object under CyberArkLogonResult. Any
						// other reply is taken as a bare JSON string, and its surrounding quotes
						// are trimmed, so "abc123" becomes abc123. If the key text appears but the
						// parsed value is missing, the method falls through to null.
						if (result.Contains("CyberArkLogonResult"))
						{
							JObject token = JObject.Parse(result);

							if (token != null && token["CyberArkLogonResult"] != null)
							{
								return token["CyberArkLogonResult"].Value<string>();
							}
						}
						else
						{
							return result.Trim('"');
						}
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}

			return null;
		}

		/// <summary>
		/// Ends a V10 session; for any other API version it returns without sending anything.
		/// Failures are only logged, and CookieContainer is left in place.
		/// </summary>
		public static void Logoff(string url, string virtualAppName, CyberArkApiVersion apiVersion, string token)
		{
			if (apiVersion != CyberArkApiVersion.CyberArkVaultV10)
			{
				return;
			}

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(POST_LOGOFF, url, virtualAppName));
				SetRequestDefaultHeader(request, token);
				request.Method = "POST";
				JObject obj = new JObject();
				// An empty JObject serialises to {}, so the POST carries a two-byte JSON body.
				var data = Encoding.UTF8.GetBytes(obj.ToString());
				request.ContentLength = data.Length;
				request.ContentType = "application/json; charset=UTF-8";
				request.CookieContainer = CookieContainer;

				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(data, 0, data.Length);
				}

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						LogManager.LogDebug(String.Format(MsgResources.LogOutFailedX, response.StatusCode), DebugLevel.Debug, false);
					}
				}
			}
			catch (Exception exception)
			{
				LogManager.LogDebug(exception, false, true);
			}
		}

		/// <summary>
		/// The token is used unchanged as the whole Authorization value, with no scheme prefix.
		/// Every request except Login goes through this.
		/// </summary>
		private static void SetRequestDefaultHeader(HttpWebRequest request, string token)
		{
			request.Headers.Add("Authorization", token);
		}
	}
}
