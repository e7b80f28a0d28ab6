/*
 * Service contract that converts RDP settings between enums and their int or uint values, builds a
 * credential target from a host, and provides keyboard layout data, plugin DLLs and a client spec.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Core;
    using Daldevel.RemoteDesktopManager;

    public interface IRDPService : IService
    {
        bool IsRemoteDesktop60 { get; }

        string BuildCredentialTarget(string host);

        /// <summary>
        /// GetAuthenticationLevel and GetAuthentificationLevelIntValue convert in opposite
        /// directions between uint and AuthentificationLevel; GetSoundHook and GetSoundHookIntValue
        /// do the same between int and SoundHook.
        /// </summary>
        AuthentificationLevel GetAuthenticationLevel(uint authenticationLevel);

        uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel);

        int GetColorIntValue(ScreenColor color);

        int GetKeyboardHookIntValue(KeyboardHook hook);

        DataTable GetKeyboardLayoutDataTable();

        /// <summary>
        /// Both keyboard layout calls take the layout id as a string: one returns an int id, the
        /// other a name.
        /// </summary>
        int GetKeyboardLayoutId(string layoutID);

        string GetKeyboardLayoutName(string layoutID);

        string GetRdpPluginDlls();

        SoundHook GetSoundHook(int value);

        int GetSoundHookIntValue(SoundHook hook);

        ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec);
    }
}
