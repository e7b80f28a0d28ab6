/*
 * Describes the AutoHotKey session-tool type. Besides its name, type value and icon, it registers
 * one installation-path entry for AutoHotKey.exe so the executable can be located, and it supplies
 * no runner.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class AutoHotKeySessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public AutoHotKeySessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_AutoHotKey, SessionToolConnectionType.AutoHotKey, SvgNames.AutoHotKey)
    {
        // The default folder is the Program Files path with \AutoHotKey appended, e.g. C:\Program
        // Files\AutoHotKey. The entry is identified by AutoHotKeyInstallationPath.
        InstallationPathInfoList.Add(new InstallationPathInfo(string.Empty, APPLICATION_NAME, Daldevel.RemoteDesktopManager.ConnectionType.SessionTool,
                                                              "AutoHotKeyInstallationPath", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\AutoHotKey", APPLICATION_FILE_NAME, APPLICATION_NAME, string.Empty, "http://www.autohotkey.com/",
                                                              SvgNames.AutoHotKey, false, false, false, null));
    }

    public const string APPLICATION_FILE_NAME = "AutoHotKey.exe";
    public const string APPLICATION_NAME = "AutoHotKey";


    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
