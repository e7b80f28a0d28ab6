/*
 * Finds where external applications used by connections are installed and checks that they are
 * present there. Each read of Paths flattens the definitions of all connection type descriptors,
 * and Find looks one up by exact name. A configured path lives in one of two stores: a named
 * property on the global options, read and written by reflection, or a name-keyed entry in the
 * options' custom installation path list. When nothing is configured, GetPaths falls back to the
 * first existing default directory. EnsureConfigured joins these paths to CheckFileNameIsValid,
 * which tests for a check file or an executable override on disk.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class InstallationPathManager
    {
        public const string APPLICATION_THINSTUFF_FILE_NAME = "tstsc.exe";
        public const string APPLICATION_THINSTUFF_NAME = "Thinstuff TSX Connection Client";
        public const string CHOCLATEY_APPLICATION_FILE_NAME = "chocolatey.bat";
        public const string CHOCLATEY_APPLICATION_NAME = "Chocolatey";
        public const string CHOCLATEY_APPLICATION_PATH = "%ChocolateyInstall%\\bin";
        public const string CHOCLATEY_APPLICATION_PATH_2 = "C:\\Chocolatey\\bin";
        public const string PROCESS_THINSTUFF_NAME = "tstsc";
        public const string SKYPE_APPLICATION_FILE_NAME = "skype.exe";
        public const string SKYPE_APPLICATION_NAME = "Skype";
        /// <summary>
        /// Succeeds when no check files are defined or any of them exists under the expanded base
        /// path. Otherwise a stored override for this name decides the result alone, and the
        /// caller's override is used only when none is stored. Example: base C:\App, check file
        /// a.exe absent, stored override b.exe: the result is whether C:\App\b.exe exists, whatever
        /// customExecutableOverride holds.
        /// </summary>
        public static bool CheckFileNameIsValid(string basePath, InstallationPathInfo installationPathInfo, string customExecutableOverride)
        {
            basePath = VariableManager.ExpandVariables(basePath);

            // With nothing to check, any base path is accepted without touching the disk, even one
            // that does not exist.
            if (ArrayUtils.IsNullOrEmpty(installationPathInfo.CheckFileNames))
            {
                return true;
            }

            foreach (string fileName in installationPathInfo.CheckFileNames)
            {
                // Each check file name is looked up relative to the expanded base path, and the
                // override checks below are reached only when none of them exists.
                if (System.IO.File.Exists(CombinePath(basePath, fileName)))
                {
                    return true;
                }
            }
            string executableOverride = GetExecutableOverride(installationPathInfo.Name);
            if (!string.IsNullOrEmpty(executableOverride))
            {
                return System.IO.File.Exists(CombinePath(basePath, executableOverride));
            }

            return !string.IsNullOrEmpty(customExecutableOverride) && System.IO.File.Exists(CombinePath(basePath, customExecutableOverride));
        }

        /// <summary>
        /// Builds a fresh array on every read, in descriptor order, so Find pays this cost on each
        /// call and sees descriptor changes at once.
        /// </summary>
        public static InstallationPathInfo[] Paths
        {
            get
            {
                List<InstallationPathInfo> result = new List<InstallationPathInfo>();
                foreach (var cfg in ApplicationManager.ConnectionTypeDescriptors)
                {
                    foreach (var ipi in cfg.InstallationPathInfos)
                    {
                        result.Add(ipi);
                    }
                }
                return result.ToArray();
            }
        }

        public static bool CheckFileNameIsValid(string basePath, InstallationPathInfo installationPathInfo)
        {
            return CheckFileNameIsValid(basePath, installationPathInfo, null);
        }

        public static bool EnsureConfigured(string name)
        {
            return EnsureConfigured(name, true);
        }

        /// <summary>
        /// Returns false for an unknown name. A non-empty expanded path value naming an existing
        /// directory that passes CheckFileNameIsValid succeeds at once. Default paths are tried
        /// only for a value that expands to empty, so a configured directory that is missing never
        /// falls back to them.
        /// </summary>
        public static bool EnsureConfigured(string name, bool prompt)
        {
            InstallationPathInfo installationPathInfo = Find(name);

            if (installationPathInfo == null)
            {
                return false;
            }

            foreach (string pathValue in installationPathInfo.PathValue)
            {
                // NullToEmpty lets null entries reach the empty-value branch below instead of
                // failing in the expansion.
                string basePath = StringUtils.NullToEmpty(pathValue).ExpandVariables().TrimIllegalPathChars();
                if (!string.IsNullOrEmpty(basePath) && System.IO.Directory.Exists(basePath) && CheckFileNameIsValid(basePath, installationPathInfo))
                {
                    return true;
                }

                if (string.IsNullOrEmpty(basePath) && installationPathInfo.DefaultPaths != null)
                {
                    foreach (string defaultPath in installationPathInfo.DefaultPaths)
                    {
                        string defaultBasePath = defaultPath.ExpandVariables().TrimIllegalPathChars();
                        if (System.IO.Directory.Exists(defaultBasePath) && CheckFileNameIsValid(defaultBasePath, installationPathInfo))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares with == (ordinal, case-sensitive), so when two descriptors share a name the
        /// first in Paths order wins; null on no match.
        /// </summary>
        public static InstallationPathInfo Find(string name)
        {
            foreach (var p in Paths)
            {
                if (p.Name == name)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the Path of the first override whose Name equals applicationName, or null;
        /// callers treat null and empty alike.
        /// </summary>
        public static string GetExecutableOverride(string applicationName)
        {
            foreach (var customInstallationPath in OptionManager.Options.ExecutableOverrideArray)
            {
                if (customInstallationPath.Name == applicationName)
                {
                    return customInstallationPath.Path;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives null for an unknown name, an empty string when GetPaths yields no entries, and the
        /// first path when there is one or select is false. With several paths and select true the
        /// result is the same null as for an unknown name.
        /// </summary>
        public static string GetPath(string name, bool fullPath, bool withDefault, bool select)
        {
            InstallationPathInfo installationPathInfo = Find(name);

            if (installationPathInfo == null)
            {
                return null;
            }

            string[] result = GetPaths(installationPathInfo, fullPath, withDefault);
            if (result.Length == 0)
            {
                return string.Empty;
            }
            if (result.Length == 1 || !select)
            {
                return result[0];
            }

            return null;
        }

        public static string[] GetPaths(string name, bool fullPath, bool withDefault)
        {
            InstallationPathInfo installationPathInfo = Find(name);

            if (installationPathInfo == null)
            {
                return null;
            }

            return GetPaths(installationPathInfo, fullPath, withDefault);
        }

        /// <summary>
        /// A non-empty configured value is split by SplitPath. With an empty or missing value and
        /// withDefault set, the result is the first default that exists as a directory after
        /// expansion, returned in expanded form. Otherwise it is a one-element array holding an
        /// empty string, so callers can read index 0.
        /// </summary>
        public static string[] GetPaths(InstallationPathInfo installationPathInfo, bool fullPath, bool withDefault)
        {
            if (installationPathInfo == null)
            {
                return null;
            }

            if (installationPathInfo.OptionPropertyName == null)
            {
                foreach (var customInstallationPath in OptionManager.Options.CustomInstallationPathArray)
                {
                    // A matching entry ends the search even when its Path is empty, so later
                    // entries with the same name are ignored.
                    if (customInstallationPath.Name == installationPathInfo.Name)
                    {
                        if (string.IsNullOrEmpty(customInstallationPath.Path))
                        {
                            if (withDefault && installationPathInfo.DefaultPaths != null)
                            {
                                // As in the option-property branch below, defaults here are
                                // expanded before they are tested.
                                string defaultPath = installationPathInfo.DefaultPaths.Select(VariableManager.ExpandVariables).FirstOrDefault(System.IO.Directory.Exists);
                                if (!string.IsNullOrEmpty(defaultPath))
                                {
                                    return new[] { defaultPath };
                                }
                            }

                            return new[] { string.Empty };
                        }
                        return SplitPath(customInstallationPath.Path, fullPath);
                    }
                }

                if (withDefault && installationPathInfo.DefaultPaths != null)
                {
                    string defaultPath = installationPathInfo.DefaultPaths.Select(VariableManager.ExpandVariables).FirstOrDefault(System.IO.Directory.Exists);
                    if (!string.IsNullOrEmpty(defaultPath))
                    {
                        return new[] { defaultPath };
                    }
                }
                return new[] { string.Empty };
            }

            // A property value that is not a string becomes null through the as cast and is
            // treated as not configured.
            var value = ReflectionUtils.GetPropertyValue(OptionManager.Options, installationPathInfo.OptionPropertyName) as string;

            if (string.IsNullOrEmpty(value))
            {
                if (withDefault && installationPathInfo.DefaultPaths != null)
                {
                    string defaultPath = installationPathInfo.DefaultPaths.Select(VariableManager.ExpandVariables).FirstOrDefault(System.IO.Directory.Exists);
                    if (!string.IsNullOrEmpty(defaultPath))
                    {
                        return new[] { defaultPath };
                    }
                }
                return new[] { string.Empty };
            }

            return SplitPath(value, fullPath);
        }

        /// <summary>
        /// Builds the one definition held in the constants above. Its path is the install folder
        /// from the registry, with Program Files plus the application name passed in as the second
        /// argument, and a Phone subfolder appended to the result.
        /// </summary>
        public static IEnumerable<InstallationPathInfo> RegisterInstallationPaths()
        {
            var result = new List<InstallationPathInfo>();

            string installPath = FileUtils.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SKYPE_APPLICATION_NAME);
            result.Add(new InstallationPathInfo(string.Empty, SKYPE_APPLICATION_NAME, ConnectionType.Executable, "SkypeInstallationPath",
                FileUtils.Combine(
                BusinessHelper.GetRegistryInstallPath(SKYPE_APPLICATION_NAME, installPath), @"Phone"), SKYPE_APPLICATION_FILE_NAME,
                Properties.BusinessResources.SkypeInstallationPathLabel, string.Empty, "http://www.skype.com", SvgNames.Skype, false, false, false, null));
            return result;
        }

        /// <summary>
        /// SetPath does not save the options, so the path is persisted only by the SaveOptions call
        /// at the end of SetExecutableOverride; that is why the path is written first.
        /// </summary>
        public static void Save(InstallationPathInfo installationPathInfo, string path, string executableOverride)
        {
            if (installationPathInfo == null) return;

            SetPath(installationPathInfo, path);
            SetExecutableOverride(installationPathInfo, executableOverride);
        }

        /// <summary>
        /// Keeps empty segments, so positions match the input, and a null path yields one empty
        /// entry. Example: "%X%\a;;b" with fullPath gives the expanded absolute path of a, then "",
        /// then b made absolute against the current directory.
        /// </summary>
        public static string[] SplitPath(string path, bool fullPath)
        {
            string[] result = StringUtils.NullToEmpty(path).Split(';');
            if (fullPath)
            {
                for (int i = 0; i < result.Length; i++)
                {
                    if (!string.IsNullOrEmpty(result[i]))
                    {
                        string value = result[i].ExpandVariables().TrimIllegalPathChars();
                        if (string.IsNullOrEmpty(value))
                        {
                            result[i] = string.Empty;
                        }
                        else
                        {
                            result[i] = GetFullPath(value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An empty base yields the bare file name, which File.Exists resolves against the current
        /// directory. An empty file name yields the base itself, a directory, for which File.Exists
        /// returns false.
        /// </summary>
        private static string CombinePath(string basePath, string checkFileName)
        {
            if (string.IsNullOrEmpty(basePath))
            {
                return checkFileName;
            }

            if (string.IsNullOrEmpty(checkFileName))
            {
                return basePath;
            }

            return FileUtils.Combine(basePath, checkFileName);
        }

        /// <summary>
        /// The catch returns the input unchanged when Path.GetFullPath rejects it, so one malformed
        /// segment does not abort SplitPath.
        /// </summary>
        private static string GetFullPath(string value)
        {
            try
            {
                return System.IO.Path.GetFullPath(value);
            }
            catch
            {
                return value;
            }
        }

        /// <summary>
        /// An empty value removes the first override with this name; otherwise the matching entry
        /// is updated in place or a new one is appended. Options are saved in both branches, even
        /// when nothing was removed.
        /// </summary>
        private static void SetExecutableOverride(InstallationPathInfo installationPathInfo, string value)
        {
            if (installationPathInfo == null) return;

            if (string.IsNullOrEmpty(value))
            {
                // The index comes from ExecutableOverrideArray but is removed from
                // ExecutableOverrideList, which relies on both holding the same entries in the
                // same order.
                for (int i = 0; i < OptionManager.Options.ExecutableOverrideArray.Length; i++)
                {
                    if (OptionManager.Options.ExecutableOverrideArray[i].Name == installationPathInfo.Name)
                    {
                        OptionManager.Options.ExecutableOverrideList.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                CustomInstallationPath executableOverride = null;
                foreach (var customInstallationPath in OptionManager.Options.ExecutableOverrideArray)
                {
                    if (customInstallationPath.Name == installationPathInfo.Name)
                    {
                        executableOverride = customInstallationPath;
                        break;
                    }
                }

                if (executableOverride == null)
                {
                    executableOverride = new CustomInstallationPath { Name = installationPathInfo.Name };
                    OptionManager.Options.ExecutableOverrideList.Add(executableOverride);
                }

                executableOverride.Path = value;
            }

            OptionManager.SaveOptions(false);
        }

        /// <summary>
        /// Uses the same two stores GetPaths reads from. An empty path stored here makes GetPaths
        /// fall back to the defaults.
        /// </summary>
        private static void SetPath(InstallationPathInfo installationPathInfo, string path)
        {
            if (installationPathInfo == null) return;

            if (installationPathInfo.OptionPropertyName == null)
            {
                foreach (var customInstallationPath in OptionManager.Options.CustomInstallationPathArray)
                {
                    if (customInstallationPath.Name == installationPathInfo.Name)
                    {
                        customInstallationPath.Path = path;
                        return;
                    }
                }

                OptionManager.Options.CustomInstallationPathList.Add(new CustomInstallationPath { Name = installationPathInfo.Name, Path = path });
                return;
            }

            ReflectionUtils.SetPropertyValue(OptionManager.Options, installationPathInfo.OptionPropertyName, path);
        }
    }
}
