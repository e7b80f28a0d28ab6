/*
 * Describes the serial connection type: embedded only, with pre-connect and simple log capture on
 * close. It takes no credentials or credential repository and matches the SERIAL and PORT search
 * keywords.
 */
using Core;

using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSerialConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeSerialConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Serial, ConnectionType.Serial, SvgNames.SerialPort)
        {
            SupportExternal = false;
            SupportEmbedded = true;
            SupportCredentials = false;
            SupportCredentialRepository = false;
            SupportPreConnect = true;
            SupportLogCloseExternal = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.CaptureSimple;

            ConnectionSubCategory = ConnectionRemoteConnectionCategory.Network;
        }

        public override string[] Keywords => new string[] { "SERIAL", "PORT" };
    }
}
