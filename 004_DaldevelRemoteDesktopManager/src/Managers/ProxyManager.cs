/*
 * Applies the proxy chosen in the application's options to WebRequest, WebClient and SOAP web
 * service clients. Each ApplyProxy overload switches on ProxySettingType to use the system proxy
 * or one built from the custom address, port and bypass settings. Credentials come from the
 * options or the process defaults. ApplyProxy logs and swallows errors, while GetWebProxy lets
 * them propagate.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;
using System.Net;
using System.Web.Services.Protocols;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class ProxyManager
	{
		public static void ApplyProxy(WebRequest request)
		{
			if (request == null)
				return;
			try
			{
				// Values other than the three below change nothing. None leaves Proxy untouched
				// and only turns on default credentials, while Custom leaves UseDefaultCredentials
				// as it was.
				switch (OptionManager.Options.DefaultProxy.ProxySettingType)
				{
					case ProxySettingType.Default:
						request.Proxy = ProxyManager.GetDefaultWebProxy();
						request.UseDefaultCredentials = true;
						break;
					case ProxySettingType.None:
						request.UseDefaultCredentials = true;
						break;
					case ProxySettingType.Custom:
						request.Proxy = ProxyManager.GetCustomWebProxy();
						break;
				}
			}
			catch (Exception ex)
			{
				// A failure, such as a malformed custom address, is logged at debug level and the
				// request keeps whatever was set before the throw.
				LogManager.LogDebug(ex, false, true);
			}
		}
		
		public static void ApplyProxy(WebClient client)
		{
			if (client == null)
				return;
			try
			{
				switch (OptionManager.Options.DefaultProxy.ProxySettingType)
				{
					case ProxySettingType.Default:
						client.Proxy = ProxyManager.GetDefaultWebProxy();
						client.UseDefaultCredentials = true;
						break;
					case ProxySettingType.None:
						client.UseDefaultCredentials = true;
						break;
					case ProxySettingType.Custom:
						client.Proxy = ProxyManager.GetCustomWebProxy();
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}
		}
		
		public static void ApplyProxy(HttpWebClientProtocol webServices)
		{
			if (webServices == null)
				return;
			try
			{
				// No credential flag exists on this type, so None leaves the client as it was.
				switch (OptionManager.Options.DefaultProxy.ProxySettingType)
				{
					case ProxySettingType.Default:
						webServices.Proxy = ProxyManager.GetDefaultWebProxy();
						break;
					case ProxySettingType.Custom:
						webServices.Proxy = ProxyManager.GetCustomWebProxy();
						break;
				}
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}
		}

		public static IWebProxy GetCustomWebProxy()
		{
			string address = BusinessHelper.AddPortToHost(OptionManager.Options.DefaultProxy.Address, OptionManager.Options.DefaultProxy.Port);
			IWebProxy proxy;
			if (!string.IsNullOrEmpty(OptionManager.Options.DefaultProxy.BypassList))
			{
				// Entries are split on ";" with empty entries dropped, so a trailing ";" adds no
				// bypass pattern.
				string[] strArray = OptionManager.Options.DefaultProxy.BypassList.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
				// WebProxy treats each bypass entry as a regular expression matched against the
				// request address.
				proxy = new WebProxy(address, OptionManager.Options.DefaultProxy.BypassOnLocal, strArray);
			}
			else
				proxy = new WebProxy(address, OptionManager.Options.DefaultProxy.BypassOnLocal);
			proxy.Credentials = ProxyManager.GetProxyNetworkCredential();
			return proxy;
		}

		public static IWebProxy GetDefaultWebProxy()
		{
			// Reads the operating system's proxy configuration; its Credentials are overwritten on
			// each call.
			IWebProxy defaultWebProxy = WebRequest.GetSystemWebProxy();
			defaultWebProxy.Credentials = ProxyManager.GetProxyNetworkCredential();
			return defaultWebProxy;
		}

		public static IWebProxy GetWebProxy()
		{
			switch (OptionManager.Options.DefaultProxy.ProxySettingType)
			{
				case ProxySettingType.Default:
					return ProxyManager.GetDefaultWebProxy();
				case ProxySettingType.Custom:
					return ProxyManager.GetCustomWebProxy();
				default:
					// None and any other value give null rather than an exception.
					return null;
			}
		}
		
		private static NetworkCredential GetProxyNetworkCredential()
		{
			NetworkCredential networkCredential;
			// A new credential is built from the stored domain, user name and password on each
			// call; otherwise the process's default network credentials are used.
			if (OptionManager.Options.DefaultProxy.UseSpecificCredential)
			{
				networkCredential = new NetworkCredential();
				networkCredential.Domain = OptionManager.Options.DefaultProxy.Domain;
				networkCredential.UserName = OptionManager.Options.DefaultProxy.UserName;
				networkCredential.Password = OptionManager.Options.DefaultProxy.Password;
			}
			else
				networkCredential = CredentialCache.DefaultNetworkCredentials;
			return networkCredential;
		}
	}
}
