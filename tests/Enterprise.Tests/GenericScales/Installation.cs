using System;
using System.IO;
using Mono.Unix.Native;

namespace Enterprise.Tests.GenericScales
{
    /// <summary>
    /// Held while a test uses what is one per machine (a named pipe, a fixed port, a fixed temp file
    /// of a driver host), so that test runs side by side on one machine take turns.
    /// </summary>
    public sealed class MachineLock : IDisposable
    {
        private readonly int _fd;

        public MachineLock(string name)
        {
            _fd = Syscall.open(Path.Combine(Path.GetTempPath(), "ralnora-tests-" + name + ".lock"), OpenFlags.O_CREAT | OpenFlags.O_RDWR, FilePermissions.DEFFILEMODE);
            var whole = new Flock { l_type = LockType.F_WRLCK, l_whence = SeekFlags.SEEK_SET };
            Syscall.fcntl(_fd, FcntlCommand.F_SETLKW, ref whole);
        }

        public void Dispose() => Syscall.close(_fd);
    }

    /// <summary>
    /// A folder laid out as an installation: the programs in bin/debug (links to the tests' output,
    /// where the core looks for its driver hosts when it runs from there) and cfg/.
    /// </summary>
    public sealed class Installation : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ralnora-install-" + Guid.NewGuid().ToString("N"));
        public readonly string Bin;
        private readonly string _previous = Directory.GetCurrentDirectory();

        public Installation()
        {
            Bin = Directory.CreateDirectory(Path.Combine(Root, "bin", "debug")).FullName;
            Directory.CreateDirectory(Path.Combine(Root, "cfg"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                new Mono.Unix.UnixFileInfo(file).CreateSymbolicLink(Path.Combine(Bin, Path.GetFileName(file)));
            Directory.SetCurrentDirectory(Bin);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_previous);
            Directory.Delete(Root, true);
        }
    }
}
