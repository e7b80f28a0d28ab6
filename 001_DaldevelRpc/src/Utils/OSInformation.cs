/*
 * Exposes whether the operating system is 64-bit, as reported by Environment.
 */
using System;

namespace Daldevel.Rpc.Utils
{
	internal static class OSInformation
	{
		public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;
	}
}
