/*
 * Holds the fixed list of third-party open-source components and their licenses. A static
 * constructor calls Initialize once, and Initialize builds the entries from object initializers
 * and stores them as an array in OpenSourceLicenses. License names and license file names are kept
 * as constants, so entries that share a license use identical text. No code here changes the list
 * after it is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Data.Plugin;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Being static, the list is built on first use of the type and shared by all callers.
	/// </summary>
	public static class OpenSourceManager
	{
		/// <summary>
		/// The private setter means only Initialize assigns this, and every read returns the same
		/// array.
		/// </summary>
		public static OpenSourceLicense[] OpenSourceLicenses { get; private set; }

        /// <summary>
        /// Display names of licenses; APACHE_20 is shared by four entries and MIT by two.
        /// </summary>
        const string APACHE_20 = "Apache License v2.0";
        const string CPOL = "Code Project Open License 1.02 (CPOL)";
        const string MIT = "MIT License";
        const string MIT_LGPLV2_GPLV2 = "MIT, LGPLv2 and GPLv2 License";
        const string BSD_3_CLAUSE = "BSD 3-Clause License";
        const string HWACI = "Hwaci";

        /// <summary>
        /// License file names, each used by exactly one entry; nine entries carry a file and the
        /// tenth has none.
        /// </summary>
        const string REST_SHARP_LICENSE = "RestSharp - License.txt";
        const string MM_TAB_BAR_LICENSE = "MMTabBarView - License.htm";
        const string MONO_LICENSE = "Mono - License.txt";
        const string ITENSO_LICENSE = "CPOL.htm";
        const string JSON_NET_LICENSE = "Json.NET - License.txt";
        const string AWS_LICENSE = "Apache-2.0.txt";
        const string DROPNET_LICENSE = "DropNet - License.txt";
        const string SPARKLE_LICENSE = "Sparkle - License.txt";
        const string DIFFPLEX_LICENSE = "DiffPlex - License.txt";

        static OpenSourceManager()
		{
			// Running Initialize from the static constructor ensures OpenSourceLicenses is filled
			// before any code can read it.
			Initialize();
		}

        private static void Initialize()
        {
            // The entries are gathered in a List and converted with ToArray, so the property holds
            // a fixed-length array of ten items.
            OpenSourceLicenses = new List<OpenSourceLicense>
            {
                new OpenSourceLicense
                {
                    // Each entry pairs a component name and version with its license name,
                    // website, source link and, where one exists, its license file name; the
                    // SQLite entry sets no license file name and uses the HWACI license name.
                    Name = "Amazon Web Services SDK",
                        Version = "1.5",
                        LicenseName = APACHE_20,
                        Website = "http://aws.amazon.com/sdkfornet",
                        SourceLink = "https://github.com/aws/aws-sdk-net",
                        LicenseFileName = AWS_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "Diffplex",
                        Version = "1.2",
                        LicenseName = APACHE_20,
                        Website = "https://diffplex.codeplex.com/",
                        SourceLink = "https://github.com/mmanela/diffplex",
                        LicenseFileName = DIFFPLEX_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "DropNet",
                        Version = "1.0",
                        LicenseName = APACHE_20,
                        Website = "http://dkdevelopment.net/what-im-doing/dropnet/",
                        SourceLink = "https://github.com/DropNet/DropNet",
                        LicenseFileName = DROPNET_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "Itenso",
                    Version = "1.3",
                    LicenseName = CPOL,
                    Website = "http://www.codeproject.com/Articles/27431/Writing-Your-Own-RTF-Converter",
                    SourceLink = "https://github.com/Shereef/RTF-to-HTML-Converter-Class-Library-DLL",
                    LicenseFileName = ITENSO_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "JSON.Net",
                    Version = "5.0",
                    LicenseName = MIT,
                    Website = "http://www.newtonsoft.com/json",
                    SourceLink = "https://github.com/JamesNK/Newtonsoft.Json",
                    LicenseFileName = JSON_NET_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "Mono",
                    Version = "4.4",
                    LicenseName = MIT_LGPLV2_GPLV2,
                    Website = "http://www.mono-project.com/",
                    SourceLink = "https://github.com/mono/mono",
                    LicenseFileName = MONO_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "MMTabBarView",
                    Version = "1.0",
                    LicenseName = BSD_3_CLAUSE,
                    Website = "http://mimo42.github.io/MMTabBarView/",
                    SourceLink = "https://github.com/MiMo42/MMTabBarView",
                    LicenseFileName = MM_TAB_BAR_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "RestSharp",
                    Version = "104.4",
                    LicenseName = APACHE_20,
                    Website = "http://restsharp.org/",
                    SourceLink = "https://github.com/restsharp/RestSharp",
                    LicenseFileName = REST_SHARP_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "Sparkle",
                    Version = "1.6",
                    LicenseName = MIT,
                    Website = "https://sparkle-project.org",
                    SourceLink = "https://github.com/sparkle-project/Sparkle",
                    LicenseFileName = SPARKLE_LICENSE
                },
                new OpenSourceLicense
                {
                    Name = "SQLite .NET",
                    LicenseName = HWACI,
                    Version = "1.0",
                    Website = "https://www.sqlite.org/",
                    SourceLink = "https://system.data.sqlite.org/index.html/dir?ci=trunk"
                }
            }.ToArray();
        }
    }
}
