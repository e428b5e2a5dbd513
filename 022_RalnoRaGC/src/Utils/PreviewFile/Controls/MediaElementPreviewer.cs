/*
 * Previewer for audio and video files that displays them in a cached MediaControl. Bytes passed to
 * SetPreview are saved to a temporary file whose path becomes me1's Source; a path set through
 * FileName is used directly. Extensions in the media list make meb visible and leave me1 stopped,
 * while any other extension collapses meb and starts playback at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Linq;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    public class MediaElementPreviewer : IFilePreviewer
    {
        private UIElement _mediaControl;
        private string _filename;

        private List<string> _listMediaExtensions = new List<string>()
              {
                  ".WAV", ".MID", ".MIDI", ".WMA", ".MP3", ".OGG", ".RMA", ".AVI", ".MP4", ".DIVX", ".WMV", ".MPEG",
                  ".FLV", ".VOB", ".MPG", ".MKV"
              };

        private List<string> _listAllExtensions = new List<string>() {};

        public MediaElementPreviewer()
        {
            // Extensions returns this copy and not the media list itself, so entries a caller adds
            // to Extensions never join the media list, and such files take the collapse-and-play
            // branch.
            _listAllExtensions = _listMediaExtensions.ToList();
        }

        /// <summary>
        /// fileName must not be null, since its extension is upper-cased. forcedNewPanel drops the
        /// cached control so that Panel creates a new one.
        /// </summary>
        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel = false)
        {
            if (forcedNewPanel)
                _mediaControl = null;

            var mediaControl = Panel as MediaControl;
            if (mediaControl != null)
            {
                var tempfile = Core.Utils.Utils.SaveTempFile(fileName, content);
                mediaControl.me1.Source = new Uri(tempfile);
                // Example: "clip.mp4" gives ".MP4", which is listed, so meb becomes visible and
                // me1 is stopped.
                if (_listMediaExtensions.Contains(Path.GetExtension(fileName).ToUpper()))
                {
                    mediaControl.meb.Visibility = Visibility.Visible;
                    mediaControl.me1.Stop();
                }
                else
                {
                    mediaControl.meb.Visibility = Visibility.Collapsed;
                    mediaControl.me1.Play();
                }
            }
        }

        public string FileName
        {
            get { return _filename; }
            set
            {
                _filename = value;
                var mediaControl = Panel as MediaControl;
                if (mediaControl != null)
                {
                    // new Uri needs an absolute path or URI here; the extension test below then
                    // repeats the one in SetPreview.
                    mediaControl.me1.Source = new Uri(FileName);
                    if (_listMediaExtensions.Contains(Path.GetExtension(_filename).ToUpper()))
                    {
                        mediaControl.meb.Visibility = Visibility.Visible;
                        mediaControl.me1.Stop();
                    }
                    else
                    {
                        mediaControl.meb.Visibility = Visibility.Collapsed;
                        mediaControl.me1.Play();
                    }
                }
            }
        }

        public List<string> Extensions
        {
            get
            {
                return _listAllExtensions;
            }
        }

        public UIElement Panel
        {
            get
            {
                if (_mediaControl == null)
                {
                    _mediaControl = new MediaControl();
                }
                return _mediaControl;
            }
        }
    }
}
