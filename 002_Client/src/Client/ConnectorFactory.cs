/*
 * Creates connectors for connection type descriptors by reflection. TypeCache gathers
 * BaseConnector subclasses from the assemblies already loaded when the class initializes. Each
 * lookup returns an instance of the first cached type whose ConnectorForConnectionTypeDescriptor
 * attribute names the descriptor's exact runtime type with the same Embedded and CustomTag values.
 * It returns null when no type matches.
 */
using System;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Business;
using System.Linq;

namespace Client
{
    public class ConnectorFactory : Core.IConnectorFactory, IService
    {
        /// <summary>
        /// Built once from the assemblies loaded at that moment, so assemblies loaded later are not
        /// searched unless the cache is reassigned.
        /// </summary>
        internal static Type[] TypeCache { get; set; } = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes(), (a, t) => new { a, t }).Where(a => a.t.IsSubclassOf(typeof(Daldevel.RemoteDesktopManager.Business.Connectors.BaseConnector))).Select(a => a.t).ToArray();

        public string ServiceName
        {
            get
            {
                return "ConnectorFactory";
            }
        }

        public Daldevel.RemoteDesktopManager.Business.Connectors.BaseConnector ConnectorForAddOnConnectionTypeDescriptor(AddOnConnectionTypeDescriptor addOnConnectionTypeDescriptor, bool embedded = false, int? customTag = null)
        {

            // CustomTag is compared with ==, so a null customTag matches only attributes created
            // without a tag, and a tag of 2 matches only attributes with tag 2.
            Type type = TypeCache.FirstOrDefault(t => t.GetCustomAttributes(false).Any(x => x.GetType() == typeof(ConnectorForConnectionTypeDescriptorAttribute) && ((ConnectorForConnectionTypeDescriptorAttribute)x).ConnectionTypeDescriptor == addOnConnectionTypeDescriptor.GetType() && ((ConnectorForConnectionTypeDescriptorAttribute)x).Embedded == embedded && ((ConnectorForConnectionTypeDescriptorAttribute)x).CustomTag == customTag));
            // The add-on variant passes SessionAddOn as the single constructor argument, so
            // matching types need a constructor that takes it.
            return type != null ? (Daldevel.RemoteDesktopManager.Business.Connectors.BaseConnector)Activator.CreateInstance(type, addOnConnectionTypeDescriptor.SessionAddOn) : null;
        }

        public Daldevel.RemoteDesktopManager.Business.Connectors.BaseConnector ConnectorForConnectionTypeDescriptor(BaseConnectionTypeDescriptor baseConnectionTypeDescriptor, bool embedded = false, int? customTag = null)
        {
            Type type = TypeCache.FirstOrDefault(t => t.GetCustomAttributes(false).Any(x => x.GetType() == typeof(ConnectorForConnectionTypeDescriptorAttribute) && ((ConnectorForConnectionTypeDescriptorAttribute)x).ConnectionTypeDescriptor == baseConnectionTypeDescriptor.GetType() && ((ConnectorForConnectionTypeDescriptorAttribute)x).Embedded == embedded && ((ConnectorForConnectionTypeDescriptorAttribute)x).CustomTag == customTag));
            // Here the matching type is created through its parameterless constructor.
            return type != null ? (Daldevel.RemoteDesktopManager.Business.Connectors.BaseConnector)Activator.CreateInstance(type) : null;
        }
    }
}
