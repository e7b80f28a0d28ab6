using Core.Graphics;
using Daldevel.Drawing;
using Image = Daldevel.Drawing.Image;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the type lists, the add-entry window and the image caches read from any entry type
    /// descriptor (session, data entry, credential, VPN, sync, ...).
    /// </summary>
    public interface IConnectionTypeDescriptor : ITypeDescriptor
    {
        string[] ConnectionSubTypeValues { get; }
        Daldevel.Drawing.Image DefaultLargeImage { get; }
        Daldevel.Drawing.Image DefaultSmallImage { get; }
        Managers.ImagePaletteType ImagePaletteType { get; }
        /// <summary>
        /// Where the programs the type opens are installed; empty when it opens none.
        /// </summary>
        InstallationPathInfo[] InstallationPathInfos { get; }
        bool IsAddOn { get; }
        bool IsDeprecated { get; }
        bool IsExcludedFromFree { get; }
        bool IsGeneral { get; }
        bool IsMisc { get; }
        bool IsSupported { get; }
        bool IsSystem { get; }
        string[] Keywords { get; }
        string Name { get; }
        string SvgName { get; }
        string TypeID { get; }
        Image GetLargeImage(string connectionSubType);
        Image GetSmallImage(string connectionSubType);
        /// <summary>
        /// connectionType is the boxed type enum of the entry (ConnectionType, DataEntryConnectionType, ...).
        /// </summary>
        bool IsOfType(object connectionType, string connectionSubType);
    }
}
