/*
 * Exposes remote desktop helpers, all delegated to the static RDPManager. They include
 * enum-to-integer conversions for authentication level, colour, keyboard hook and sound hook, plus
 * keyboard layout lookups. The rest build credential target names, list plugin DLLs and map a
 * client spec. IsRemoteDesktop60 and RemoteDesktopFileName are constants answered here without
 * asking the manager.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class RDPService : IRDPService
    {
        /// <summary>
        /// A constant false, with no lookup behind it.
        /// </summary>
        public bool IsRemoteDesktop60
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A constant, answered without RDPManager.
        /// </summary>
        public string RemoteDesktopFileName
        {
            get { return ""; }
        }

        public string ServiceName
        {
            get
            {
                return "RDPService";
            }
        }

        public string BuildCredentialTarget(string host)
        {
            return RDPManager.BuildCredentialTarget(host);
        }

        /// <summary>
        /// The public name is spelled GetAuthenticationLevel, but it calls
        /// RDPManager.GetAuthentificationLevel. Together with GetAuthentificationLevelIntValue
        /// below, it converts between the uint form and the AuthentificationLevel enum in both
        /// directions.
        /// </summary>
        public AuthentificationLevel GetAuthenticationLevel(uint authenticationLevel)
        {
            return RDPManager.GetAuthentificationLevel(authenticationLevel);
        }

        public uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel)
        {
            return RDPManager.GetAuthentificationLevelIntValue(authentificationLevel);
        }

        public int GetColorIntValue(ScreenColor color)
        {
            return RDPManager.GetColorIntValue(color);
        }


        public int GetKeyboardHookIntValue(KeyboardHook hook)
        {
            return RDPManager.GetKeyboardHookIntValue(hook);
        }

        /// <summary>
        /// Returns the layout table as a Core.DataTable. The two methods after it take a layoutID
        /// string and return its integer ID or its name.
        /// </summary>
        public Core.DataTable GetKeyboardLayoutDataTable()
        {
            return RDPManager.GetKeyboardLayoutDataTable();
        }

        public int GetKeyboardLayoutId(string layoutID)
        {
            return RDPManager.GetKeyboardLayoutId(layoutID);
        }

        public string GetKeyboardLayoutName(string layoutID)
        {
            return RDPManager.GetKeyboardLayoutName(layoutID);
        }


        public string GetRdpPluginDlls()
        {
            return RDPManager.GetRdpPluginDlls();
        }

        /// <summary>
        /// Pairs with GetSoundHookIntValue: this one turns an int into a SoundHook, the other turns
        /// a SoundHook back into an int.
        /// </summary>
        public SoundHook GetSoundHook(int value)
        {
            return RDPManager.GetSoundHook(value);
        }

        public int GetSoundHookIntValue(SoundHook hook)
        {
            return RDPManager.GetSoundHookIntValue(hook);
        }

        /// <summary>
        /// Converts an RDPClientSpec into the Core.ClientSpec type.
        /// </summary>
        public Core.ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec)
        {
            return RDPManager.ToClientProtocolSpec(clientSpec);
        }
    }
}
