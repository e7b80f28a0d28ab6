/*
 * Rewrites one connection's legacy settings in place and reports whether any field changed. The
 * checks run in a fixed sequence, each setting the shared needUpdate flag, and the result is the
 * flag after all of them. Order matters between some of them. The RDPForTheWeb remap runs before
 * the MicrosoftRemoteDesktop switch, so remapped connections also get the HyperV check. The
 * description mode step runs before the RTF step that clears the exact string below.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers 
{
    public class MigrateLegacyConnectionAction : MigrateConnectionAction
    {
        public override bool Migrate(Connection connection)
        {
            
            bool needUpdate = false;

            // Strips the trailing backslash so the group path matches the form used without one.
            if (connection.Group != null && connection.Group.EndsWith("\\"))
            {
                connection.Group = connection.Group.RemoveTraillingSlash();
                needUpdate = true;
            }
            

            // A shared template is kept only while its parent, when there is one, is also a shared
            // template.
            if (connection.SharedTemplate)
            {
                if (connection.Parent != null && !connection.Parent.SharedTemplate)
                {
                    connection.SharedTemplate = false;
                    needUpdate = true;
                }
            }

            // An empty simple description moves to RTF mode when RTF text exists, else to URL mode
            // when a URL exists; RTF wins when both are set.
            if (String.IsNullOrEmpty(connection.Description))
            {
                if (connection.DescriptionMode == DescriptionMode.Simple)
                {
                    if (!string.IsNullOrEmpty(connection.DescriptionRtf))
                    {
                        connection.DescriptionMode = DescriptionMode.RTF;
                        needUpdate = true;
                    }
                    else if (!string.IsNullOrEmpty(connection.DescriptionUrl))
                    {
                        connection.DescriptionMode = DescriptionMode.Url;
                        needUpdate = true;
                    }
                }
            }

            if (!string.IsNullOrEmpty(connection.DescriptionRtf))
            {
                // Only this exact RTF string is cleared; any other content, even with different
                // whitespace, is kept.
                if (connection.DescriptionRtf == "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang4105{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\n\\viewkind4\\uc1\\pard\\f0\\fs17\\par\n}\n")
                {
                    connection.DescriptionRtf = string.Empty;
                    needUpdate = true;
                }
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.RDPForTheWeb:
                    connection.ConnectionType = ConnectionType.MicrosoftRemoteDesktop;
                    connection.SubMode = 1;
                    needUpdate = true;
                    break;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.MicrosoftRemoteDesktop:
                    if (!string.IsNullOrEmpty(connection.RDP.HyperVInstanceID))
                    {
                        if (connection.RDP.RDPType != RDPType.HyperV)
                        {
                            connection.RDP.RDPType = RDPType.HyperV;
                            needUpdate = true;
                        }
                    }
                    break;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    foreach (var ctInfo in connection.DataEntry.ConnectionTypeInfos)
                    {
                        // Lower-casing makes the match case-insensitive against this lower-case
                        // literal. The replacement happens before the add-on check below, which
                        // therefore sees the new value.
                        if (ctInfo.SubConnectionType.ToLower().Contains("85c04a4d-17d8-4997-a0b2-09c7c49c50f7"))
                        {
                            ctInfo.SubConnectionType = "A067CAF6-848A-4f33-9926-D03F9702AAF5";
                            needUpdate = true;
                        }

                        if (ctInfo.DataEntryConnectionType == DataEntryConnectionType.AddOn)
                        {
                            // The add-on's configuration XML is parsed and its software fields are
                            // copied to the entry, which becomes a Software entry. If several
                            // entries match, the last one's values remain.
                            if (ctInfo.SubConnectionType.ToUpper() == SerialDataEntryAddOn.ADDON_ID.ToString().ToUpper())
                            {
                                SerialDataEntryConfiguration config = SerialDataEntryConfiguration.FromXml(ctInfo.Data);

                                ctInfo.SubConnectionType = string.Empty;
                                ctInfo.DataEntryConnectionType = DataEntryConnectionType.Software;

                                connection.DataEntry.Software = config.Software;
                                connection.DataEntry.SoftwareSerials = config.Serial;
                                connection.DataEntry.SoftwareUserName = config.RegistrationName;
                                connection.DataEntry.SoftwareVersion = config.Version;

                                needUpdate = true;
                            }
                        }
                    }

                    if (connection.SubMode != 0)
                    {
                        connection.SubMode = 0;
                        needUpdate = true;
                    }

                    break;
            }

            // An explicit working directory turns off the default-directory flag so that directory
            // is used.
            if (!string.IsNullOrEmpty(connection.CommandLineWorkingDirectory))
            {
                if (connection.Cmd.UseDefaultWorkingDirectory)
                {
                    connection.Cmd.UseDefaultWorkingDirectory = false;
                    needUpdate = true;
                }
            }

            switch (connection.VPN.Mode)
            {
                case VPNMode.OpenCheckPointVPNBeforeStart:
                    connection.VPN.Mode = VPNMode.OpenVPNBeforeStart;
                    needUpdate = true;
                    break;
            }

            if (connection.VPN.Application == VPNApplication.CheckPointSecure)
            {
                // A non-empty phonebook value stored as a file is reinterpreted as a connection
                // name.
                if (connection.VPN.PhoneBookType == PhonebookTypeList.File)
                {
                    if (!string.IsNullOrEmpty(connection.VPN.Phonebook))
                    {
                        connection.VPN.PhoneBookType = PhonebookTypeList.ConnectionName;
                        needUpdate = true;
                    }
                }
            }

            return needUpdate;
        }
    }
}
