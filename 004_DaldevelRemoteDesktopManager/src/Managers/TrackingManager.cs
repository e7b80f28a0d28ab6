/*
 * Adds tracking query parameters to web addresses and opens them in the desktop's default handler
 * through xdg-open. The parameters are utm_source (the application descriptor's tracking code),
 * utm_medium fixed to native, and utm_campaign (one of the campaign names below). OpenUrl sends
 * the address through CreateUrl before starting the process, and a failure is logged and then
 * reported to the user.
 */
using System;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
	using Daldevel.RemoteDesktopManager.Kernel;
	public static class TrackingManager
	{
		public static readonly string CampaignDefault = "default";
		public static readonly string CampaignAbout = "about";
		public static readonly string CampaignCheckUpdate = "checkupdate";
		public static readonly string CampaignEnterpriseOnly = "enterpriseonly";
		public static readonly string CampaignHelp = "help";
		public static readonly string CampaignInfo = "info";
		public static readonly string CampaignRDMO = "rdmo";
		public static readonly string CampaignRDMS = "rdms";
		public static readonly string CampaignRegistration = "registration";
		public static readonly string CampaignSessionAddOnManager = "addonmanager";
		public static readonly string CampaignSessionScriptToolManager = "sessionscripttoolmanager";
		public static readonly string CampaignTaskbar = "Taskbar";
		
		public static string CreateUrl(string url)
		{
			return CreateUrl(url, CampaignDefault);
		}
		
		public static string CreateUrl(string url, string campaign)
		{
			// A null campaign falls back to the default one, and OpenUrl(url) depends on this
			// because it passes null.
			if (campaign == null)
				campaign = CampaignDefault;

			var anchor = string.Empty;
			var uri = url;
			if (url.Contains("#"))
			{
				var parts = url.Split(new[] {"#"}, StringSplitOptions.None);
				uri = parts[0];
				anchor = "#" + parts[1];
			}

			return string.Format("{0}?utm_source={2}&utm_medium=native&utm_campaign={1}{3}", uri, campaign, ApplicationManager.Descriptor.TrackingCode, anchor);
		}
		
		public static void OpenUrl(string url)
		{
			OpenUrl(url, null);
		}
		
		public static void OpenUrl(string url, string campaign)
		{
			// An empty or null address opens nothing. CreateUrl would throw on a null url at
			// Contains.
			if (string.IsNullOrEmpty(url))
				return;

			url = CreateUrl(url, campaign);

			try
			{
				Process.Start("xdg-open", url);
			}
			catch (Exception ex)
			{
				// The exception is logged before the message box, and the message shows the tagged
				// address.
				LogManager.LogSilentError(ex, true);
				Kernel.UIService.ShowErrorMessage(MsgResources.UnableToOpenTheUrl + url, false);
			}
		}
	}
}
