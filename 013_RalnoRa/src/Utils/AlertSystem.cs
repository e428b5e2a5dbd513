using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RalnoRa.Entities.Brazil.AnotaAi;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The alert sounds of the delivery platforms. Each platform registers its sound under its tag
    /// (SchedulePlay) and plays or stops it by that tag; the sound is played by mplayer (from the
    /// program's tools folder on Windows, installed on the system elsewhere), repeated as set.
    /// </summary>
    public static class AlertSystem
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, MediaProcessInfo> _sounds = new Dictionary<string, MediaProcessInfo>();
        private static readonly Dictionary<string, Process> _playing = new Dictionary<string, Process>();

        /// <summary>
        /// Registers (or replaces) the sound played for info.SoundSystemTag.
        /// </summary>
        public static void SchedulePlay(MediaProcessInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.SoundSystemTag))
            {
                return;
            }

            lock (_lock)
            {
                _sounds[info.SoundSystemTag] = info;
            }
        }

        /// <summary>
        /// Plays the sound registered for the tag, unless it is playing already; nothing happens for
        /// a tag with no sound or a missing file.
        /// </summary>
        public static void Play(string soundSystemTag)
        {
            lock (_lock)
            {
                MediaProcessInfo info;
                Process running;
                if (!_sounds.TryGetValue(soundSystemTag, out info) || string.IsNullOrEmpty(info.AbsolutePath) || !File.Exists(info.AbsolutePath))
                {
                    return;
                }

                if (_playing.TryGetValue(soundSystemTag, out running) && !running.HasExited)
                {
                    return;
                }

                int loops = info.Repetitions > 0 ? info.Repetitions : 1;
                ProcessStartInfo startInfo = new ProcessStartInfo(GetMplayerPath(), $"-really-quiet -loop {loops} \"{info.AbsolutePath}\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                _playing[soundSystemTag] = Process.Start(startInfo);
            }
        }

        public static void Stop(string soundSystemTag)
        {
            lock (_lock)
            {
                Process running;
                if (_playing.TryGetValue(soundSystemTag, out running))
                {
                    Kill(running);
                    _playing.Remove(soundSystemTag);
                }
            }
        }

        public static void StopAll()
        {
            lock (_lock)
            {
                foreach (Process running in _playing.Values)
                {
                    Kill(running);
                }

                _playing.Clear();
            }
        }

        /// <summary>
        /// True when mplayer can be started here.
        /// </summary>
        public static bool IsMplayerAvailable()
        {
            string path = GetMplayerPath();
            if (Path.IsPathRooted(path))
            {
                return File.Exists(path);
            }

            foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
            {
                if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, path)))
                {
                    return true;
                }
            }

            return false;
        }

        private static string GetMplayerPath()
        {
            return Platform.IsWindows
                ? Path.Combine(Path.GetFullPath(Path.Combine("..", "..")), "tools", "mplayer", "mplayer.exe")
                : "mplayer";
        }

        private static void Kill(Process process)
        {
            try
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
