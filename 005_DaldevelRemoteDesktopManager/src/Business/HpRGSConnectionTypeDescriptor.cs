/*
 * Declares the deprecated HpRGS connection type, with its receiver executable, display name and
 * process name as public constants. The constructor sets no flag other than IsDeprecated and
 * overrides no accessors.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class HpRGSConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string APPLICATION_EXECUTABLE = "rgreceiver.exe";
        public const string APPLICATION_NAME = "HP Remote Graphics Receiver";
        public const string PROCESS_NAME = "rgreceiver";
        private const string DEFAULT_PATH = @"Hewlett-Packard\Remote Graphics Receiver";

        public HpRGSConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_HpRgs, ConnectionType.HpRGS, SvgNames.HpRGS)
        {
            this.IsDeprecated = true;
        }
    }
}
