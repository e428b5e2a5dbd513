/*
 * Compares a version number stored in a local file with the current version that an update server
 * reports for AppId, and can start an external updater program. GetFileVersion and
 * GetServerVersion log failures and return 0, so IsUpdateAvailable reports false when the server
 * cannot be reached. LaunchXDUpdate builds the updater's command line from the version file and
 * settings, starts the updater directly on Windows or through mono elsewhere, and then ends the
 * current process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class XDUpdateManager
    {
        private const string VERSION_URL = "https://updates.example/api/version/current/{0}";

        /// <summary>
        /// Public and mutable; it fills the {0} in VERSION_URL and the /App= argument passed to the
        /// updater.
        /// </summary>
        public static int AppId = 2;

        /// <summary>
        /// Reads the whole file and parses it as an integer, allowing surrounding whitespace. If
        /// that fails, the first character is dropped and parsing is tried once more, so v42 gives
        /// 42. A missing or unparsable file yields 0, and an empty file makes Substring throw,
        /// which is logged and also yields 0.
        /// </summary>
        public int GetFileVersion()
        {
            try
            {
                string filePath = Path.Combine(Constant.PathConfig, "version");

                if (File.Exists(filePath))
                {
                    string version = File.ReadAllText(filePath);
                    int intVersion;

                    if (int.TryParse(version, out intVersion))
                    {
                        return intVersion;
                    }
                    else
                    {
                        version = version.Substring(1);

                        if (int.TryParse(version, out intVersion))
                        {
                            return intVersion;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return 0;
        }

        /// <summary>
        /// Only overwrites an existing version file and never creates one, so with no file
        /// GetFileVersion stays at 0.
        /// </summary>
        public void SetFileVersion(int version)
        {
            try
            {
                string filePath = Path.Combine(Constant.PathConfig, "version");

                if (File.Exists(filePath))
                {
                    File.WriteAllText(filePath, version.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        public bool IsUpdateAvailable()
        {
            // With a server version of 5 and no version file this is 5 > 0, which is true; a
            // failed server call gives 0, and 0 is never greater than a file version.
            int serverVersion = GetServerVersion();
            int fileVersion = GetFileVersion();

            return serverVersion > fileVersion;
        }

        /// <summary>
        /// Blocks on Result until the string arrives. Text that is not a whole integer leaves
        /// serverVersion at 0, and network errors surface as exceptions that are logged.
        /// </summary>
        public int GetServerVersion()
        {
            HttpClient httpClient = new HttpClient();
            int serverVersion = 0;

            try
            {
                string url = string.Format(VERSION_URL, AppId);
                int.TryParse(httpClient.GetStringAsync(url).Result, out serverVersion);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return serverVersion;
        }

        /// <summary>
        /// Does nothing unless XDUpdaterClient.exe is in the current directory. The base path is
        /// two levels above the current directory; for example, /opt/xd/app/bin resolves to
        /// /opt/xd. IniFile and LicFile arguments are added only when the configured names differ
        /// from xd.ini and xd.lic. Any exception is swallowed and the application keeps running.
        /// </summary>
        public void LaunchXDUpdate()
        {
            try
            {
                if (File.Exists("XDUpdaterClient.exe"))
                {
                    int localVersion = GetFileVersion();
                    string basePath = Path.GetFullPath(Path.Combine("..", ".."));
                    string mirrorArgument = SolroMex.ClientCountryCode == 55 ? " /Mirror=BR" : "";

                    if (Platform.IsWindows)
                    {
                        ProcessStartInfo process = new ProcessStartInfo
                        {
                            FileName = "XDUpdaterClient.exe",
                            Arguments = $"/App={AppId} /LocalVersion={localVersion} /BasePath=\"{basePath}\""
                        };

                        process.Arguments += mirrorArgument;

                        if (Constant.IniFile != "xd.ini")
                        {
                            process.Arguments += " /IniFile=\"" + Constant.IniFile + "\"";
                        }

                        if (Constant.LicFile != "xd.lic")
                        {
                            process.Arguments += " /LicFile=\"" + Constant.LicFile + "\"";
                        }

                        process.UseShellExecute = true;
                        process.CreateNoWindow = true;
                        process.WindowStyle = ProcessWindowStyle.Hidden;

                        Process.Start(process);
                    }
                    else
                    {
                        // Outside Windows the updater is run through mono, with the executable
                        // name as mono's first argument.
                        ProcessStartInfo process = new ProcessStartInfo
                        {
                            FileName = "mono",
                            Arguments = $" XDUpdaterClient.exe /App={AppId} /LocalVersion={localVersion} /BasePath=\"{basePath}\""
                        };

                        process.Arguments += mirrorArgument;

                        if (Constant.IniFile != "xd.ini")
                        {
                            process.Arguments += " /IniFile=\"" + Constant.IniFile + "\"";
                        }

                        if (Constant.LicFile != "xd.lic")
                        {
                            process.Arguments += " /LicFile=\"" + Constant.LicFile + "\"";
                        }

                        process.UseShellExecute = true;
                        process.CreateNoWindow = true;
                        process.WindowStyle = ProcessWindowStyle.Hidden;

                        Process.Start(process);
                    }

                    // Killing the current process right after Start means no code after a
                    // successful LaunchXDUpdate call runs.
                    Process currentProcess = Process.GetCurrentProcess();
                    currentProcess.Kill();
                }
            }
            catch
            {
                return;
            }
        }
    }
}
