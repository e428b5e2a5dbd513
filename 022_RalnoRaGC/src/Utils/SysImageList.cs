using System;
using System.Runtime.InteropServices;

namespace RalnoRa.GC.Utils
{
    /// <summary>The sizes of the shell's system image list (SHIL_LARGE, SHIL_SMALL, SHIL_EXTRALARGE, SHIL_JUMBO).</summary>
    public enum SysImageListSize
    {
        largeIcons = 0,
        smallIcons = 1,
        extraLargeIcons = 2,
        jumbo = 4
    }

    /// <summary>
    /// The shell's system image list of the size chosen (Windows): the index of a file's icon,
    /// looked up by its name (the file need not exist: its extension decides), and that icon.
    /// </summary>
    public class SysImageList
    {
        private const uint SHGFI_SYSICONINDEX = 0x4000;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int ILD_TRANSPARENT = 0x1;
        private static Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll", EntryPoint = "#727")]
        private static extern int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppv);

        [DllImport("comctl32.dll")]
        private static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public SysImageList(SysImageListSize size)
        {
            ImageListSize = size;
        }

        public SysImageListSize ImageListSize { get; set; }

        /// <summary>The index of the icon of a file of that name (of its extension when forceLoadFromDisk is false).</summary>
        public int IconIndex(string fileName, bool forceLoadFromDisk = false)
        {
            var info = new SHFILEINFO();
            uint flags = SHGFI_SYSICONINDEX | (forceLoadFromDisk ? 0 : SHGFI_USEFILEATTRIBUTES);
            SHGetFileInfo(fileName, FILE_ATTRIBUTE_NORMAL, ref info, (uint)Marshal.SizeOf(info), flags);
            return info.iIcon;
        }

        /// <summary>The icon at that index, in the list's size (a copy the caller owns).</summary>
        public System.Drawing.Icon Icon(int index)
        {
            Marshal.ThrowExceptionForHR(SHGetImageList((int)ImageListSize, ref IID_IImageList, out IntPtr list));
            IntPtr handle = ImageList_GetIcon(list, index, ILD_TRANSPARENT);
            try
            {
                return (System.Drawing.Icon)System.Drawing.Icon.FromHandle(handle).Clone();
            }
            finally
            {
                DestroyIcon(handle);
            }
        }
    }
}
