/*
 * Creates VPN openers by reflection. OpenerForVPNTypeDescriptor attributes tie an opener class to
 * a VPN descriptor type. TypeCache collects VPNOpener subclasses from the loaded assemblies that
 * AssemblyHelper does not exclude. Each lookup creates the first class whose attribute names the
 * descriptor's exact runtime type, and returns null when none does.
 */
using System;
using System.Linq;
using GLib;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;

namespace Client
{
    /// <summary>
    /// A class can serve several descriptor types through repeated attributes, and subclasses do
    /// not inherit them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class OpenerForVPNTypeDescriptorAttribute : Attribute
    {
        public Type VPNTypeDescriptor { get; private set; }
        public OpenerForVPNTypeDescriptorAttribute(Type vpnTypeDescriptor)
        {
            this.VPNTypeDescriptor = vpnTypeDescriptor;
        }
    }

    public class VPNOpenerFactory : Core.IVPNOpenerFactory, IService
    {
        /// <summary>
        /// Filled once when the class is first used, so assemblies loaded afterwards are not
        /// included.
        /// </summary>
        internal static Type[] TypeCache { get; set; } = AssemblyHelper.GetSupportedAssemblies().SelectMany(a => a.GetTypes(), (a, t) => new { a, t }).Where(a => a.t.IsSubclassOf(typeof(Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener))).Select(a => a.t).ToArray();
        public string ServiceName
        {
            get
            {
                return "VPNOpenerFactory";
            }
        }

        public Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener OpenerForAddOnVPNTypeDescriptor(AddOnVPNTypeDescriptor addOnVPNTypeDescriptor)
        {

            Type type = TypeCache.FirstOrDefault(t => t.GetCustomAttributes(false).Any(x => x.GetType() == typeof(OpenerForVPNTypeDescriptorAttribute) && ((OpenerForVPNTypeDescriptorAttribute)x).VPNTypeDescriptor == addOnVPNTypeDescriptor.GetType()));
            // Add-on openers are created with the descriptor's AddOn as the single constructor
            // argument.
            return type != null ? (Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener)Activator.CreateInstance(type, new object[] { addOnVPNTypeDescriptor.AddOn }) : null;
        }
        public Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener OpenerForVPNTypeDescriptor(VPNTypeDescriptor vpnTypeDescriptor)
        {
            // The comparison uses exact type equality, so an opener declared for a base descriptor
            // type does not match a derived descriptor.
            Type type = TypeCache.FirstOrDefault(t => t.GetCustomAttributes(false).Any(x => x.GetType() == typeof(OpenerForVPNTypeDescriptorAttribute) && ((OpenerForVPNTypeDescriptorAttribute)x).VPNTypeDescriptor == vpnTypeDescriptor.GetType()));
            // The matching opener is created through its parameterless constructor.
            return type != null ? (Daldevel.RemoteDesktopManager.Business.VPNOpeners.VPNOpener)Activator.CreateInstance(type) : null;
        }
    }
}
