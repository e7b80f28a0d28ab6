using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Marks a class as part of the core library shared by the editions of the program.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CoreLibClassAttribute : Attribute
    {
    }
}
