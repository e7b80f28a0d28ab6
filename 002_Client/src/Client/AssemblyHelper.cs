/*
 * Lists the assemblies loaded in the current application domain, leaving out any whose simple name
 * is System.Configuration, System.Web or System.Windows.Forms.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Client
{
    public static class AssemblyHelper
    {
        private static readonly string[] InvalidAssemblies = { "System.Configuration", "System.Web", "System.Windows.Forms" };

        public static Assembly[] GetSupportedAssemblies()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !InvalidAssemblies.Contains(assembly.GetName().Name)).ToArray();
            return assemblies;
        }
    }
}
