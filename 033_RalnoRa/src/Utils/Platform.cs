/*
 * Detects the operating system once, when the type loads, and builds a readable OS description on
 * request. The static constructor sets the three flags in order: Windows from the path separator,
 * Mac from a native uname call made only when not on Windows, and X11 for any other Unix.
 * SOStringVersion recomputes its text on every read. Windows names come from fixed version tables
 * or, for newer releases, from the output of the ver command; Unix names come from lsb_release,
 * with the runtime's version string as the fallback.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RalnoRa.Utils {
    public static class Platform {
        public static bool IsMac { get; private set; }
        public static bool IsX11 { get; private set; }
        public static bool IsWindows { get; private set; }
        public static string SOStringVersion {
            get {
                return GetOSStringInfo();
            }
        }

        static Platform() {
            // A backslash directory separator is taken to mean Windows.
            IsWindows = System.IO.Path.DirectorySeparatorChar == '\\';
            // uname is called only off Windows, so libc is looked up only there.
            IsMac = !IsWindows && IsRunningOnMac();
            // Mac also reports the Unix platform ID, so it is excluded explicitly.
            IsX11 = !IsMac && Environment.OSVersion.Platform == PlatformID.Unix;
        }

        [DllImport ("libc")]
        static extern int uname(IntPtr buf);

        static bool IsRunningOnMac() {
            IntPtr buf = IntPtr.Zero;
            try {
                // The buffer is larger than the uname structure needs. Its first field is the
                // system name, read below as a null-terminated ANSI string. Any failure, including
                // a missing libc, yields false, and the buffer is freed either way.
                buf = Marshal.AllocHGlobal (8192);
                // This is a hacktastic way of getting sysname from uname ()
                if (uname (buf) == 0) {
                    string os = Marshal.PtrToStringAnsi (buf);
                    if (os == "Darwin")
                        return true;
                }
            } catch {
            } finally {
                if (buf != IntPtr.Zero)
                    Marshal.FreeHGlobal (buf);
            }
            return false;
        }

        private static string GetOSStringInfo() {
            bool WISPExcep = false;
            string infoSys = "";
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;
            switch (os.Platform) {
                case PlatformID.Win32Windows:
                    // Win32Windows versions are told apart by their minor number, 0, 10 or 90; any
                    // other minor number leaves the name empty.
                    switch (vs.Minor) {
                        case 0:
                            infoSys = "95";
                            break;
                        case 10:
                            if (vs.Revision.ToString() == "2222A")
                                infoSys = "98SE";
                            else
                                infoSys = "98";
                            break;
                        case 90:
                            infoSys = "Me";
                            break;
                    }
                    break;
                case PlatformID.Win32NT:
                    // For NT versions, 6.0 and 6.1 come from the table: 6.1 gives 7, which later
                    // becomes Windows 7 plus the service pack. From 6.2 up, and for any major
                    // number not listed, the text comes from the ver command and WISPExcep is set.
                    switch (vs.Major) {
                        case 3:
                            infoSys = "NT 3.51";
                            break;
                        case 4:
                            infoSys = "NT 4.0";
                            break;
                        case 5:
                            if (vs.Minor == 0)
                                infoSys = "2000";
                            else
                                infoSys = "XP";
                            break;
                        case 6:
                            if (vs.Minor == 0)
                                infoSys = "Vista";
                            else if (vs.Minor == 1)
                                infoSys = "7";
                            else {
                                WISPExcep = true;
                                infoSys = GetOSName();
                            }
                            break;
                        default:
                            WISPExcep = true;
                            infoSys = GetOSName();
                            break;
                    }
                    break;
                default:
                    try {
                        if (os.Platform == PlatformID.Unix) {
                            // lsb_release -d prints a label, a tab and the distribution
                            // description; the text after the first tab is kept, including its
                            // trailing newline.
                            string path = "lsb_release -d";
                            string result = "";
                            var psi = new Process();
                            psi.StartInfo.FileName = "/bin/bash";
                            psi.StartInfo.Arguments = "-c \" " + path + " \"";
                            psi.StartInfo.UseShellExecute = false;
                            psi.StartInfo.RedirectStandardOutput = true;

                            psi.Start();

                            while (!psi.StandardOutput.EndOfStream) {
                                result += psi.StandardOutput.ReadLine() + "\n";
                            }
                            if (string.IsNullOrEmpty(result) == false) {
                                infoSys = result.Contains("\t") ? result.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries)[1] : result;
                            }
                        }
                    } catch (Exception e) {
                        Utils.Log.Write(e);
                    }
                    // Without a description, the runtime's version string is used; the result is
                    // also written to the text log.
                    if (string.IsNullOrWhiteSpace(infoSys))
                        infoSys = os.VersionString;

                    Utils.Log.Write(infoSys);
                    break;
            }
            // Unless WISPExcep was set, a non-blank name gets the Windows prefix, plus the service
            // pack when that is not empty; text from ver is returned as printed.
            if (!WISPExcep) {
                if (!string.IsNullOrWhiteSpace(infoSys)) {
                    infoSys = "Windows " + infoSys;
                    if (os.ServicePack != "") {
                        infoSys = infoSys + " " + os.ServicePack;
                    }
                }
            }
            return infoSys;
        }

        private static string GetOSName() {
            Process process = new Process {
                StartInfo =
                {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        FileName = "cmd.exe",
                        Arguments = "/c ver && exit",
                    },
            };

            // ReadToEnd waits for the output stream to close, so the full text has been read
            // before the short wait for exit; removing the line breaks leaves a single line.
            process.Start();
            string name = process.StandardOutput.ReadToEnd();
            process.WaitForExit(250);

            return name.Replace("\r\n", "");
        }
    }
}
