/*
 * Exposes the runtime's operating system description through a static property.
 */
using System;

namespace Client
{
    public static class SystemHelper
    {
        public static OperatingSystem OSVersion { get => Environment.OSVersion; }
    }
}
