/*
 * Service contract that holds campaign name strings for many parts of the application and opens a
 * URL with or without a campaign.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITrackingService : IService
    {
        string CampaignAbout { get; }

        string CampaignCheckUpdate { get; }

        string CampaignDefault { get; }

        string CampaignEnterpriseOnly { get; }

        string CampaignHelp { get; }

        string CampaignInfo { get; }

        string CampaignRDMO { get; }

        string CampaignRDMS { get; }

        string CampaignRegistration { get; }

        string CampaignSessionAddOnManager { get; }

        string CampaignSessionScriptToolManager { get; }

        string CampaignTaskbar { get; }

        void OpenUrl(string url);

        /// <summary>
        /// campaign is a plain string, so one of the Campaign properties or any other text can be
        /// passed with the URL.
        /// </summary>
        void OpenUrl(string url, string campaign);
    }
}
