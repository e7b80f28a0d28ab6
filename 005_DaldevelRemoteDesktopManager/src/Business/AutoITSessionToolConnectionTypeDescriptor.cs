/*
 * Describes the AutoIt session-tool type and registers one installation-path entry for
 * AutoIt3.exe. CreateRunner yields null, so no runner comes from this type.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business;

public class AutoITSessionToolConnectionTypeDescriptor : SessionToolConnectionTypeDescriptor
{
    public AutoITSessionToolConnectionTypeDescriptor() : base(BusinessResources.SessionToolConnectionType_AutoIT, SessionToolConnectionType.AutoIt, SvgNames.AutoIT)
    {
        // The default folder is the Program Files path with \AutoIt3 appended. The entry is
        // identified by AutoIt3InstallationPath, and its display name differs from
        // APPLICATION_NAME.
        InstallationPathInfoList.Add(new InstallationPathInfo(string.Empty, APPLICATION_NAME, Daldevel.RemoteDesktopManager.ConnectionType.SessionTool,
                                                              "AutoIt3InstallationPath", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\AutoIt3", APPLICATION_FILE_NAME, "AutoIt v3", string.Empty, "http://www.autoitscript.com/site/autoit/",
                                                              SvgNames.AutoIT, false, false, false, null));
    }

    public const string APPLICATION_FILE_NAME = "AutoIt3.exe";
    public const string APPLICATION_NAME = "AutoIt3";


    public override BaseSessionToolRunner CreateRunner()
    {
        return null;
    }
}
