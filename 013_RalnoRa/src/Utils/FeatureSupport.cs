using System;
using System.Reflection;
using Microsoft.Win32;

namespace RalnoRa.Utils
{
    /// <summary>
    /// What the machine runs the program on: the operating system, the .NET runtime, and whether
    /// .NET Framework 4.8 is there or can be installed (Windows 7 SP1 / Server 2008 R2 SP1 or later;
    /// on Mono the runtime itself provides the 4.8 profile).
    /// </summary>
    public static class FeatureSupport
    {
        /// <summary>The lowest "Release" value Windows records for .NET Framework 4.8.</summary>
        public const int Net48ReleaseKey = 528040;

        private static readonly Version FirstWindowsForNet48 = new Version(6, 1, 7601);

        public static bool IsMono => Type.GetType("Mono.Runtime") != null;

        public static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The .NET Framework 4 release installed on Windows (registry NDP\v4\Full, Release), null
        /// elsewhere or when it cannot be read.
        /// </summary>
        public static int? GetInstalledFrameworkRelease()
        {
            if (!IsWindows)
            {
                return null;
            }

            try
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                           .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    object release = key?.GetValue("Release");
                    return release == null ? (int?)null : Convert.ToInt32(release);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool IsNet48Installed
        {
            get
            {
                if (IsMono)
                {
                    return true;
                }

                int? release = GetInstalledFrameworkRelease();
                return release.HasValue && release.Value >= Net48ReleaseKey;
            }
        }

        public static bool OperatingSystemSupportsNet48 => !IsWindows || Environment.OSVersion.Version >= FirstWindowsForNet48;

        /// <summary>The runtime the program runs on, e.g. "Mono 6.12.0" or ".NET Framework 4.0.30319.42000".</summary>
        public static string RuntimeDescription
        {
            get
            {
                if (IsMono)
                {
                    MethodInfo displayName = Type.GetType("Mono.Runtime")?.GetMethod("GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static);
                    return "Mono " + (displayName?.Invoke(null, null) as string ?? Environment.Version.ToString());
                }

                return ".NET Framework " + Environment.Version;
            }
        }

        /// <summary>
        /// The operating system and runtime found, and what .NET Framework 4.8 needs here: nothing
        /// when it is present, an upgrade when the system can take it, a newer system otherwise.
        /// </summary>
        public static string GetNet48UpgradeMessage()
        {
            string found = Environment.OSVersion.VersionString + Environment.NewLine + RuntimeDescription + Environment.NewLine;
            if (IsNet48Installed)
            {
                return found + ".NET Framework 4.8: OK";
            }

            return OperatingSystemSupportsNet48
                ? found + "An upgrade to .NET Framework 4.8 is necessary"
                : found + "This operating system cannot run .NET Framework 4.8; Windows 7 SP1 or later is needed";
        }
    }
}
