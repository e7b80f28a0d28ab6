/*
 * Works out whether a browser login extension for Chrome, Firefox or Opera is present and whether
 * it is older than the newest published version. Installed versions come from local profile
 * folders. Chrome and Opera use the name of a version subfolder under the extension's folder.
 * Firefox opens the packed .xpi in a *.default profile and reads "version" from its manifest.json.
 * Published versions come from a downloaded text list of name.Property=value lines, kept in a
 * static field after first use. Each PluginState method compares the two, and both sides are
 * normalised by GetVersion before they are compared.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class BrowserExtensionManager
	{
		public const string CHROME_EXTENSION_NAME = "WebLoginChrome";
		public const string FIREFOX_EXTENSION_NAME = "WebLoginFirefox";
		public const string OPERA_EXTENSION_NAME = "WebLoginOpera";
		public const string SAFARI_EXTENSION_NAME = "WebLoginSafari";

		private const string CHROME_EXTENSION_ID = "neimonjjffhehnojilepgfejkneaidmo";
		private const string CHROME_HELP = "https://help.vendor.example/weblogin_installationchrome.htm";
		private const string DEFAULT_CHROME_EXTENSION_PATH = @"~/Library/Application Support/Google/Chrome/Default/Extensions";
		private const string DEFAULT_FIREFOX_EXTENSION_PATH = @"~/Library/Application Support/Firefox/Profiles";
		private const string DEFAULT_OPERA_EXTENSION_PATH = @"~/Library/Application Support/com.operasoftware.Opera/Extensions";
		private const string DEFAULT_SAFARI_EXTENSION_PATH = @"~/Library/Safari/Extensions";
		private const string EXTERNAL_ADDON_MENU = "https://www.vendor.example/Home/BrowserExtensions";
		private const string FIREFOX_EXTENSION_ID = "DWLFirefox@daldevel.net";
		private const string FIREFOX_HELP = "https://help.vendor.example/weblogin_installationfirefox.htm";
		private const string OPERA_EXTENSION_ID = "pbgddncilcopdjinhhijbopkihcnhmed";
		private const string OPERA_HELP = "https://help.vendor.example/weblogin_installationopera.htm";
		private const string SAFARI_EXTENSION_ID = "Daldevel Web Login";

		/// <summary>
		/// Filled lazily by ExternalAddOnLines, and the web list is not fetched again while this
		/// stays non-null.
		/// </summary>
		private static string[] externalAddOnInfos;

		public static string BrowserExtensionWebMenu => EXTERNAL_ADDON_MENU;
		/// <summary>
		/// The extension id folder holds one subfolder per installed version, whose name
		/// GetChromeExtensionVersionInstalled parses.
		/// </summary>
		public static string ChromeExtensionFullPath => FileUtils.Combine(DEFAULT_CHROME_EXTENSION_PATH, CHROME_EXTENSION_ID);
		public static string ChromeExtensionName => CHROME_EXTENSION_NAME;
		public static string ChromeHelpUrl => CHROME_HELP;

		/// <summary>
		/// Contain all external add-on available in an array where for each index you have "{name}.{property}={value}".
		/// </summary>
		public static string[] ExternalAddOnLines
		{
			// The first read downloads the list, and later reads return the cached array.
			get
			{
				if (externalAddOnInfos == null)
				{
					externalAddOnInfos = GetExternalAddOnLines();
				}

				return externalAddOnInfos;
			}
		}
		public static string FirefoxExtensionDefaultPath => DEFAULT_FIREFOX_EXTENSION_PATH;
		public static string FirefoxExtensionName => FIREFOX_EXTENSION_NAME;
		public static string FirefoxHelpUrl => FIREFOX_HELP;
		public static string OperaExtensionFullPath => FileUtils.Combine(DEFAULT_OPERA_EXTENSION_PATH, OPERA_EXTENSION_ID);
		public static string OperaExtensionName => OPERA_EXTENSION_NAME;
		public static string OperaHelpUrl => OPERA_HELP;
		public static string SafariExtensionFullPath => FileUtils.Combine(DEFAULT_SAFARI_EXTENSION_PATH, String.Concat(SAFARI_EXTENSION_ID, ".safariextz"));
		public static string SafariExtensionName => SAFARI_EXTENSION_NAME;

		public static ExtensionStatus ChromePluginState()
		{
			if (!IsChromeExtensionInstalled())
			{
				return ExtensionStatus.NotInstalled;
			}

			var chromeVersion = GetChromeExtensionVersionInstalled();

			if (chromeVersion == null)
			{
				return ExtensionStatus.NotInstalled;
			}

			Version lastVersion = GetLastExtensionVersion(CHROME_EXTENSION_NAME);

			// With no published version known, for example after a failed download, the extension
			// counts as Installed rather than out of date.
			if (lastVersion == null)
			{
				return ExtensionStatus.Installed;
			}

			if (chromeVersion < lastVersion)
			{
				return ExtensionStatus.NeedUpdate;
			}

			return ExtensionStatus.Installed;
		}

		/// <summary>
		/// Scans each profile folder whose name ends in ".default" and returns the first whose
		/// extensions folder holds the add-on's .xpi file. Returns null when the profiles root or
		/// the file is absent, or when the file system throws.
		/// </summary>
		public static string FirefoxExtensionFullPath()
		{
			try
			{
				if (!Directory.Exists(FirefoxExtensionDefaultPath))
				{
					return null;
				}
				foreach (string sDir in Directory.EnumerateDirectories(FirefoxExtensionDefaultPath, "*.default"))
				{
					string extensionDir = FileUtils.Combine(sDir, "extensions");
					extensionDir = FileUtils.Combine(extensionDir, string.Format("{0}.xpi", FIREFOX_EXTENSION_ID));

					if (File.Exists(extensionDir))
					{
						return extensionDir;
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return null;
			}
		}

		/// <summary>
		/// Same decision as ChromePluginState, except that presence depends only on whether a
		/// version could be read from the .xpi manifest.
		/// </summary>
		public static ExtensionStatus FirefoxPluginState()
		{
			var firefoxVersion = GetFirefoxExtensionVersionInstalled();

			if (firefoxVersion == null)
			{
				return ExtensionStatus.NotInstalled;
			}

			Version lastVersion = GetLastExtensionVersion(FIREFOX_EXTENSION_NAME);

			if (lastVersion == null)
			{
				return ExtensionStatus.Installed;
			}

			if (firefoxVersion < lastVersion)
			{
				return ExtensionStatus.NeedUpdate;
			}

			return ExtensionStatus.Installed;
		}

		public static Version GetChromeExtensionVersionInstalled()
		{
			try
			{
				if (!IsChromeExtensionInstalled())
				{
					return null;
				}
				// Only the first subfolder the enumeration yields is parsed, and its name is the
				// version string, for example "3.3.4_0".
				foreach (string extensionDir in Directory.EnumerateDirectories(ChromeExtensionFullPath))
				{
					return GetVersion(Path.GetFileName(extensionDir));
				}
				return null;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return null;
			}
		}

		/// <summary>
		/// Finds the first line starting with "{name}.Url=", compared after upper-casing both
		/// sides, and returns the rest of that line in its original casing. Returns an empty string
		/// when the list is empty or no line matches.
		/// </summary>
		public static string GetExternalAddOnUrl(string name)
		{
			if (ArrayUtils.IsNullOrEmpty(ExternalAddOnLines))
			{
				return string.Empty;
			}

			var key = $"{name}.Url=".ToUpper();

			foreach (var item in ExternalAddOnLines)
			{
				if (item.ToUpper().StartsWith(key))
				{
					return item.Substring(key.Length);
				}
			}

			return string.Empty;
		}

		public static Version GetFirefoxExtensionVersionInstalled()
		{
			try
			{
				var fileName = FirefoxExtensionFullPath();

				if (string.IsNullOrEmpty(fileName))
				{
					return null;
				}

				// The .xpi is read as a zip archive. If "version" is missing, the ToString call
				// throws, and the catch turns that into null.
				var data = ZipHelper.GetFileInZipFile(fileName, "manifest.json");

				if (string.IsNullOrEmpty(data))
				{
					return null;
				}

				JObject json = JObject.Parse(data);

				return GetVersion(json["version"].ToString());
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return null;
			}
		}

		/// <summary>
		/// Same lookup as GetExternalAddOnUrl but on the "{name}.Version=" key, parsed by
		/// GetVersion. Null means an empty list, no matching line, or a value that does not parse.
		/// </summary>
		public static Version GetLastExtensionVersion(string name)
		{
			if (ArrayUtils.IsNullOrEmpty(ExternalAddOnLines))
			{
				return null;
			}

			var key = $"{name}.Version=".ToUpper();

			foreach (var item in ExternalAddOnLines)
			{
				if (item.ToUpper().StartsWith(key))
				{
					return GetVersion(item.Substring(key.Length));
				}
			}

			return null;
		}

		/// <summary>
		/// Mirrors the Chrome lookup against the Opera extension folder.
		/// </summary>
		public static Version GetOperaExtensionVersionInstalled()
		{
			try
			{
				if (!IsOperaExtensionInstalled())
				{
					return null;
				}
				foreach (string extensionDir in Directory.EnumerateDirectories(OperaExtensionFullPath))
				{
					return GetVersion(Path.GetFileName(extensionDir));
				}
				return null;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return null;
			}
		}

		public static bool IsChromeExtensionInstalled()
		{
			try
			{
				if (Directory.Exists(ChromeExtensionFullPath))
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return false;
			}
		}

		public static bool IsOperaExtensionInstalled()
		{
			try
			{
				if (Directory.Exists(OperaExtensionFullPath))
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return false;
			}
		}

		public static bool IsSafariExtensionIntalled()
		{
			try
			{
				if (Directory.Exists(SafariExtensionFullPath))
				{
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
				return false;
			}
		}

		public static bool IsSupported(WebBrowserApplication webBrowserApplication)
		{
			return webBrowserApplication == WebBrowserApplication.GoogleChrome
				|| webBrowserApplication == WebBrowserApplication.MozillaFirefox
				|| webBrowserApplication == WebBrowserApplication.OperaInternet;
		}

		public static ExtensionStatus OperaPluginState()
		{
			var operaVersion = GetOperaExtensionVersionInstalled();

			if (operaVersion == null)
			{
				return ExtensionStatus.NotInstalled;
			}

			Version lastVersion = GetLastExtensionVersion(OPERA_EXTENSION_NAME);

			if (lastVersion == null)
			{
				return ExtensionStatus.Installed;
			}

			if (operaVersion < lastVersion)
			{
				return ExtensionStatus.NeedUpdate;
			}

			return ExtensionStatus.Installed;
		}

		/// <summary>
		/// Each CRLF is replaced by "|" and the text is split on "|". So
		/// "A.Url=x\r\nA.Version=1.2.0" gives two lines, any literal "|" also splits a line, and
		/// LF-only endings do not split. Download errors are logged and give the empty array.
		/// </summary>
		private static string[] GetExternalAddOnLines()
		{
			try
			{
				var content = StreamUtils.ReadFileContentFromWeb("https://www.vendor.example/productInfo.htm");

				if (string.IsNullOrEmpty(content))
				{
					return ArrayUtils.Empty;
				}

				string[] lines = content.Replace("\r\n", "|").Split('|');

				if (ArrayUtils.IsNullOrEmpty(lines))
				{
					return ArrayUtils.Empty;
				}

				return lines;
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex, true);
				return ArrayUtils.Empty;
			}
		}

		private static Version GetVersion(string version)
		{
			try
			{
				if (string.IsNullOrEmpty(version))
				{
					return null;
				}
				if (version.Contains("_") == true) // chrome version number can contain info after "_". Exemple : "3.3.4_0" and "3.3.4"
				{
					version = version.Remove(version.IndexOf("_", StringComparison.Ordinal)).Trim();
				}
				if (version.Length == 5) // 1.3.0 instead of 1.3.0.0
				{
					version += ".0";
				}

				return new Version(version);
			}
			catch (Exception ex)
			{
				LogManager.LogSilentError(ex, true);
				LogManager.LogSilentError("getVersion with version =\"" + version + "\"", true);
				return null;
			}
		}
	}
}
