/*
 * Exposes the campaign name strings used for tracked links, and opens URLs with or without a
 * campaign, by reading from and forwarding to TrackingManager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class TrackingService : ITrackingService
    {
        /// <summary>
        /// Each campaign property is read from TrackingManager on every access, so a value changed
        /// there is seen at once.
        /// </summary>
        public string CampaignAbout => TrackingManager.CampaignAbout;

        public string CampaignCheckUpdate => TrackingManager.CampaignCheckUpdate;

        public string CampaignDefault => TrackingManager.CampaignDefault;

        public string CampaignEnterpriseOnly => TrackingManager.CampaignEnterpriseOnly;

        public string CampaignHelp => TrackingManager.CampaignHelp;

        public string CampaignInfo => TrackingManager.CampaignInfo;

        public string CampaignRDMO => TrackingManager.CampaignRDMO;

        public string CampaignRDMS => TrackingManager.CampaignRDMS;

        public string CampaignRegistration => TrackingManager.CampaignRegistration;

        public string CampaignSessionAddOnManager => TrackingManager.CampaignSessionAddOnManager;

        public string CampaignSessionScriptToolManager => TrackingManager.CampaignSessionScriptToolManager;

        public string CampaignTaskbar => TrackingManager.CampaignTaskbar;

        public string ServiceName => "TrackingService";

        public void OpenUrl(string url)
        {
            TrackingManager.OpenUrl(url);
        }

        /// <summary>
        /// This overload passes the campaign along with the URL, while the one-argument form leaves
        /// the campaign choice to TrackingManager.
        /// </summary>
        public void OpenUrl(string url, string campaign)
        {
            TrackingManager.OpenUrl(url, campaign);
        }
    }
}
