/*
 * Holds the library's version string as a compile-time constant.
 */
using System;

namespace XDUpdaterLibrary
{
    public static class AppInfo
    {
        public const string Version = "2022.11.07";
    }
}
