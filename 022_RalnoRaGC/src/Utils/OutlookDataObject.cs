using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The data of a drag from a mail client (attachments, messages): they come as a file group
    /// descriptor ("FileGroupDescriptorW": the names) and one "FileContents" stream per file, not
    /// as paths on disk. GetData of those two formats gives the names (string[]) and the contents
    /// (MemoryStream[]); any other format is read from the dragged data as it is.
    /// </summary>
    public class OutlookDataObject
    {
        // FILEGROUPDESCRIPTORW: a 4-byte count, then one 592-byte FILEDESCRIPTORW per file whose
        // file name (260 UTF-16 characters) starts at byte 72.
        private const int DescriptorSize = 592;
        private const int FileNameOffset = 72;

        private readonly IDataObject _data;

        public OutlookDataObject(IDataObject data)
        {
            _data = data;
        }

        public object GetData(string format)
        {
            if (format == "FileGroupDescriptorW")
                return ReadFileNames();
            if (format == "FileContents")
            {
                var names = ReadFileNames();
                var streams = new MemoryStream[names.Length];
                for (int i = 0; i < names.Length; i++)
                    streams[i] = ReadFileContents(i);
                return streams;
            }
            return _data.GetData(format);
        }

        private string[] ReadFileNames()
        {
            var stream = _data.GetData("FileGroupDescriptorW") as MemoryStream;
            if (stream == null)
                return new string[0];
            byte[] bytes = stream.ToArray();
            int count = BitConverter.ToInt32(bytes, 0);
            var names = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = Encoding.Unicode.GetString(bytes, 4 + i * DescriptorSize + FileNameOffset, 520).Split('\0')[0];
            }
            return names;
        }

        /// <summary>
        /// The contents of the file at index, asked of the COM data object (the WPF one gives only
        /// the first file's).
        /// </summary>
        private MemoryStream ReadFileContents(int index)
        {
            if (!(_data is ComTypes.IDataObject comData))
                return index == 0 ? _data.GetData("FileContents") as MemoryStream : null;

            var format = new ComTypes.FORMATETC
            {
                cfFormat = (short)DataFormats.GetDataFormat("FileContents").Id,
                dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                ptd = IntPtr.Zero,
                tymed = ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_HGLOBAL
            };
            comData.GetData(ref format, out ComTypes.STGMEDIUM medium);
            try
            {
                if (medium.tymed == ComTypes.TYMED.TYMED_ISTREAM)
                {
                    var comStream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    comStream.Stat(out ComTypes.STATSTG stat, 1);
                    var buffer = new byte[stat.cbSize];
                    comStream.Read(buffer, buffer.Length, IntPtr.Zero);
                    return new MemoryStream(buffer);
                }
                if (medium.tymed == ComTypes.TYMED.TYMED_HGLOBAL)
                {
                    int size = (int)GlobalSize(medium.unionmember);
                    var buffer = new byte[size];
                    Marshal.Copy(GlobalLock(medium.unionmember), buffer, 0, size);
                    GlobalUnlock(medium.unionmember);
                    return new MemoryStream(buffer);
                }
                return null;
            }
            finally
            {
                ReleaseStgMedium(ref medium);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref ComTypes.STGMEDIUM medium);
    }
}
