/*
 * Converts connection settings into the values an RDP client takes and back: string and integer
 * codes for enums, keyboard layout ids found through .NET cultures, and TERMSRV credential
 * targets. It also copies gateway settings from a gateway entry into a connection.
 * ClearCredentialsDelay is shared static state. It starts at -1 and stays there until
 * FlagCredentialsCleanup sets it to DefaultClearCredentialsDelay, and its private setter means
 * only this class can change it.
 */
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Globalization;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Managers
{
    static class RDPManager
    {
        public static readonly int DefaultClearCredentialsDelay = 120;

        static RDPManager()
        {
            ClearCredentialsDelay = -1;
        }

        public static int ClearCredentialsDelay { get; private set; }

        /// <summary>
        /// Prefixes TERMSRV/ to the host after TrimPort; a null or empty host is returned as is.
        /// </summary>
        public static string BuildCredentialTarget(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return host;
            }

            return $@"TERMSRV/{host.TrimPort()}";
        }

        public static void FlagCredentialsCleanup()
        {
            ClearCredentialsDelay = DefaultClearCredentialsDelay;
        }

        /// <summary>
        /// Inverse of GetAuthentificationLevelIntValue for 0 to 2: 1 and 2 map to the stricter
        /// levels, and any other value, 0 included, maps to NoAuthentification.
        /// </summary>
        public static AuthentificationLevel GetAuthentificationLevel(uint authentificationLevel)
        {
            switch (authentificationLevel)
            {
                case 1:
                    return AuthentificationLevel.SSLRequired;

                case 2:
                    return AuthentificationLevel.ServerAuthentificationRequired;

                default:
                    return AuthentificationLevel.NoAuthentification;
            }
        }

        public static string GetAuthentificationLevel(AuthentificationLevel authentificationLevel)
        {
            return GetAuthentificationLevelIntValue(authentificationLevel).ToString();
        }

        public static uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel)
        {
            switch (authentificationLevel)
            {
                case AuthentificationLevel.NoAuthentification:
                    return 0;

                case AuthentificationLevel.SSLRequired:
                    return 1;

                case AuthentificationLevel.ServerAuthentificationRequired:
                    return 2;

                default:
                    // Fail safe
                    return 0;
            }
        }

        public static string GetBooleanValue(DefaultBoolean value)
        {
            if (value == DefaultBoolean.True)
            {
                return "1";
            }

            // Inherit act like False
            return "0";
        }

        public static string GetBooleanValue(bool value)
        {
            if (value)
            {
                return "1";
            }

            return "0";
        }

        /// <summary>
        /// Unlisted colors fall back to 24, the same value as TwentyFourBitColor.
        /// </summary>
        public static Int32 GetColorIntValue(ScreenColor color)
        {
            switch (color)
            {
                case ScreenColor.SixteenColor:
                    return 8;

                case ScreenColor.FifteenBitColor:
                    return 15;

                case ScreenColor.SixteenBitColor:
                    return 16;

                case ScreenColor.TwentyFourBitColor:
                    return 24;

                case ScreenColor.ThirtyTwoBitColor:
                    return 32;

                default:
                    return 24;
            }
        }

        public static string GetColorValue(ScreenColor color)
        {
            return GetColorIntValue(color).ToString();
        }

        public static Int32 GetIntValue(RDPNetworkConnectionType source)
        {
            return (Int32)source;
        }

        public static Int32 GetIntValue(RDPGatewayCredentialsSource source)
        {
            return (Int32)source;
        }

        public static Int32 GetIntValue(RDPGatewayUsageMethod source)
        {
            return (Int32)source;
        }

        public static Int32 GetIntValue(RDPVideoPlaybackMode source)
        {
            return (Int32)source;
        }

        public static Int32 GetIntValue(RDPGatewayProfileUsageMethod source)
        {
            return (Int32)source;
        }

        /// <summary>
        /// Foreground, Local and Remote map to 2, 0 and 1. An unlisted value also gives 2, the same
        /// as Foreground.
        /// </summary>
        public static int GetKeyboardHookIntValue(KeyboardHook hook)
        {
            switch (hook)
            {
                case KeyboardHook.Foreground:
                    return 2;

                case KeyboardHook.Local:
                    return 0;

                case KeyboardHook.Remote:
                    return 1;

                default:
                    return 2;
            }
        }

        public static string GetKeyboardHookValue(KeyboardHook hook)
        {
            return GetKeyboardHookIntValue(hook).ToString();
        }

        /// <summary>
        /// Each culture's keyboard layout id becomes upper-case hex padded to eight characters, so
        /// 1033 is stored as 00000409. GetKeyboardLayoutId and GetKeyboardLayoutName compare
        /// against the same form.
        /// </summary>
        public static DataTable GetKeyboardLayoutDataTable()
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("LayoutCode", typeof(string));
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("Culture", typeof(string));

            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo culture in cultures)
            {
                dataTable.Rows.Add(new object[] { culture.KeyboardLayoutId.ToString("X").PadLeft(8, "0".ToCharArray()[0]), culture.DisplayName, culture.Name });
            }

            return dataTable;
        }

        /// <summary>
        /// Matching is exact string equality against the padded upper-case form, so lower-case or
        /// unpadded input finds nothing. The first culture in enumeration order with that id wins,
        /// and empty or unmatched input yields the invariant culture's layout id.
        /// </summary>
        public static Int32 GetKeyboardLayoutId(string layoutID)
        {
            if (string.IsNullOrEmpty(layoutID))
            {
                return CultureInfo.InvariantCulture.KeyboardLayoutId;
            }

            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo culture in cultures)
            {
                if (culture.KeyboardLayoutId.ToString("X").PadLeft(8, "0".ToCharArray()[0]) == layoutID)
                {
                    return culture.KeyboardLayoutId;
                }
            }

            return CultureInfo.InvariantCulture.KeyboardLayoutId;
        }

        /// <summary>
        /// Same lookup as GetKeyboardLayoutId, but it returns the culture's display name and uses
        /// the default label for empty or unmatched input.
        /// </summary>
        public static string GetKeyboardLayoutName(string layoutID)
        {
            if (string.IsNullOrEmpty(layoutID))
            {
                return Properties.UIResources.lblDefault;
            }

            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo culture in cultures)
            {
                if (culture.KeyboardLayoutId.ToString("X").PadLeft(8, "0".ToCharArray()[0]) == layoutID)
                {
                    return culture.DisplayName;
                }
            }

            return Properties.UIResources.lblDefault;
        }

        public static string GetRdpPluginDlls()
        {
            return string.Empty;
        }

        /// <summary>
        /// Inverse of GetSoundHookIntValue: 1 is Foreground, 2 is Local, and any other value, 0
        /// included, is DoNotPlay.
        /// </summary>
        public static SoundHook GetSoundHook(int value)
        {
            switch (value)
            {
                case 1:
                    return SoundHook.Foreground;

                case 2:
                    return SoundHook.Local;

                default:
                    return SoundHook.DoNotPlay;
            }
        }

        public static int GetSoundHookIntValue(SoundHook hook)
        {
            switch (hook)
            {
                case SoundHook.DoNotPlay:
                    return 0;

                case SoundHook.Foreground:
                    return 1;

                case SoundHook.Local:
                    return 2;

                default:
                    return 0;
            }
        }

        public static string GetSoundHookValue(SoundHook hook)
        {
            return GetSoundHookIntValue(hook).ToString();
        }

        public static string GetWinposstr(Connection connection, OpenConnectionMode openConnectionMode)
        {
            return connection.RDP.Winposstr;
        }

        /// <summary>
        /// Nothing happens when the id is empty, the connection has no RDP settings, or the id does
        /// not resolve to an RDGatewaySettings entry.
        /// </summary>
        public static void InjectGateway(Connection connection, string gatewayId)
        {
            if (string.IsNullOrEmpty(gatewayId) || connection.RDP == null)
            {
                return;
            }

            var gateway = EngineCurrencyManager.DataSourceEngine.FindConnection(gatewayId);
            if (gateway == null || gateway.ConnectionType != ConnectionType.RDGatewaySettings)
            {
                return;
            }

            // The gateway variable is replaced by the prepared copy, so every value copied below
            // comes from it rather than from the stored entry.
            gateway = ConnectionService.Prepare(gateway, true, false, false, true, true, false, CredentialResolveMode.Default);

            connection.RDP.GatewayCredentialConnectionID = gateway.RDP.GatewayCredentialConnectionID;
            connection.RDP.GatewayCredentialsSource = gateway.RDP.GatewayCredentialsSource;
            connection.RDP.GatewayAccessToken = gateway.RDP.GatewayAccessToken;
            connection.RDP.GatewayDomain = gateway.RDP.GatewayDomain;
            connection.RDP.GatewayHostname = gateway.RDP.GatewayHostname;
            connection.RDP.GatewayPassword = gateway.RDP.GatewayPassword;
            connection.RDP.GatewayPersonalConnectionID = gateway.RDP.GatewayPersonalConnectionID;
            connection.RDP.GatewayProfileUsageMethod = gateway.RDP.GatewayProfileUsageMethod;
            connection.RDP.GatewayUsageMethod = gateway.RDP.GatewayUsageMethod;
            connection.RDP.GatewayUserName = gateway.RDP.GatewayUserName;
            // Gateway fields above overwrite the connection's unconditionally. Ping is enabled
            // when the gateway asks for it or when either VPN mode opens a VPN before start.
            connection.RDP.PingForGateway = gateway.RDP.PingForGateway || (connection.VPN.Mode == VPNMode.OpenVPNBeforeStart || connection.VPN.Mode == VPNMode.OpenCiscoAnyconnectSecureMobilityClientVPNBeforeStart);

            // Only with this VPN application and a gateway that prompts once do the gateway
            // credentials also replace the connection's own user name, domain and password.
            if (connection.VPN.Application == VPNApplication.CiscoAnyConnectSecureMobilityClient &&
                gateway.RDP.PromptCredentialOnce)
            {
                connection.RDP.UserName = gateway.RDP.GatewayUserName;
                connection.RDP.Domain = gateway.RDP.GatewayDomain;
                connection.RDP.Password = gateway.RDP.GatewayPassword;
            }

            // The next three fields only fill gaps: the redirection flag can be turned on but
            // never off, and load balance info and workspace id are copied only when the
            // connection's own value is empty.
            if (!connection.RDP.UseRedirectionServerName)
            {
                connection.RDP.UseRedirectionServerName = gateway.RDP.UseRedirectionServerName;
            }

            if (string.IsNullOrEmpty(connection.RDP.LoadBalanceInfo))
            {
                connection.RDP.LoadBalanceInfo = gateway.RDP.LoadBalanceInfo;
            }

            if (string.IsNullOrEmpty(connection.RDP.WorkspaceId))
            {
                connection.RDP.WorkspaceId = gateway.RDP.WorkspaceId;
            }
        }

        /// <summary>
        /// Rdp5_1 and Rdp5_2 have direct matches; every other spec maps to RDP5.
        /// </summary>
        public static ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec)
        {
            switch (clientSpec)
            {
                case RDPClientSpec.Rdp5_1:
                    return ClientSpec.RDP5_1;
                case RDPClientSpec.Rdp5_2:
                    return ClientSpec.RDP5_2;
                default:
                    return ClientSpec.RDP5;
            }
        }

        public class RDPServerInfo
        {
            public string ServerName { get; set; }

            public string UserName { get; set; }
        }
    }
}
