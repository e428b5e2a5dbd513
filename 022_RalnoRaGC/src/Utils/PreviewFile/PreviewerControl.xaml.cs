/*
 * Shows a file inside this WPF control by picking, from a shared static list, the first previewer
 * whose extensions match the file's extension. When no previewer matches, the file goes instead to
 * a preview handler host inside a Windows Forms host. The constructor fills the list with six
 * built-in previewers only while it is still empty. SetPreview and FindText move onto the
 * application dispatcher when called from another thread. SetPreview remembers the chosen
 * previewer so that a later FindText can search it, and setting FileName runs the same selection
 * with a path instead of bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Utils.PreviewFile.Controls;
using ContentControl = System.Windows.Controls.ContentControl;

namespace RalnoRa.GC.Utils.PreviewFile
{
    /// <summary>
    ///     Interaction logic for PreviewerControl.xaml
    /// </summary>
    public partial class PreviewerControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every instance of the control shares this list. Lookup takes the first match, so
        /// registration order decides which previewer wins when two claim the same extension.
        /// </summary>
        static List<IFilePreviewer> _previewers = new List<IFilePreviewer>();


        private string _fileName;
        /// <summary>
        /// Only SetPreview assigns this, not SetFileName. It is null after the preview handler host
        /// was used, and then FindText does nothing.
        /// </summary>
        private IFilePreviewer _currentPreviewer;
        public static void RegisterPreviewer(IFilePreviewer previewer)
        {
            _previewers.Add(previewer);
        }

        public PreviewerControl()
        {
            InitializeComponent();
            // Defaults are added only while the list is empty, so calling RegisterPreviewer before
            // the first control is built skips all six of them.
            if (_previewers.Count == 0)
            {
                RegisterPreviewer(new MediaElementPreviewer());
                RegisterPreviewer(new RichElementPreviewer());
                RegisterPreviewer(new SpreadsheetElementPreviewer());
                RegisterPreviewer(new PDFFileViewer());
                RegisterPreviewer(new HtmlFileViewer());
                RegisterPreviewer(new global::Utils.PreviewFile.Controls.ImageFileViewer());
            }
        }

        public string FileName
        {
            // Only the name part is returned: setting "C:\docs\a.pdf" reads back "a.pdf", while
            // the full path is kept for previewing.
            get { return Path.GetFileName(_fileName); }
            set
            {
                this._fileName = value;
                this.SetFileName(_fileName);
                RaisePropertyChanged("FileName");
            }
        }

        public void SetPreview(string fileName, byte[] content, bool forcedNewPanel=true)
        {
            // On the UI thread the work runs directly. Otherwise the same steps run through a
            // blocking Invoke at Background priority.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                try
                {
                    // Both hosts are hidden first so that only the one chosen below ends up
                    // visible.
                    wfh1.Visibility = Visibility.Collapsed;
                    FilePreviewPanel.Visibility = Visibility.Collapsed;
                    // The extension keeps its leading dot, so "report.Pdf" gives ".PDF". Matching
                    // against each previewer's Extensions ignores case anyway.
                    var extension = Path.GetExtension(fileName).ToUpper();

                    var previewer = _previewers.FirstOrDefault(x => x.Extensions.Contains(extension, StringComparer.InvariantCultureIgnoreCase));
                    if (previewer != null)
                    {
                        previewer.SetPreview(fileName, content, forcedNewPanel);
                        FilePreviewPanel.Content = previewer.Panel;
                        FilePreviewPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Unmatched content is written to a temporary file because the preview
                        // handler host opens a path, not bytes.
                        string file = Core.Utils.Utils.SaveTempFile(fileName, content);
                        previewHandlerHost1.Open(file);
                        wfh1.Visibility = Visibility.Visible;
                    }

                    _currentPreviewer = previewer;
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, and an error raised before a host is shown
                    // leaves both hosts collapsed.
                    RalnoRa.Utils.Log.Write(e.Message, e.Source);
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        try
                        {
                            wfh1.Visibility = Visibility.Collapsed;
                            FilePreviewPanel.Visibility = Visibility.Collapsed;
                            var extension = Path.GetExtension(fileName).ToUpper();
                            var previewer = _previewers.FirstOrDefault(x => x.Extensions.Contains(extension, StringComparer.InvariantCultureIgnoreCase));
                            if (previewer != null)
                            {
                                // This branch passes false whatever the caller gave as
                                // forcedNewPanel.
                                previewer.SetPreview(fileName, content, false);
                                FilePreviewPanel.Content = previewer.Panel;
                                FilePreviewPanel.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                string file = Core.Utils.Utils.SaveTempFile(fileName, content);
                                previewHandlerHost1.Open(file);
                                wfh1.Visibility = Visibility.Visible;
                            }

                            _currentPreviewer = previewer;
                        }
                        catch (Exception e)
                        {
                            RalnoRa.Utils.Log.Write(e.Message, e.Source);
                        }
                    }));
            }
        }

        /// <summary>
        /// Uses the same selection as SetPreview but gives the previewer a path through its
        /// FileName property. Here nothing catches errors and _currentPreviewer is left unchanged.
        /// </summary>
        private void SetFileName(string fileName)
        {
            wfh1.Visibility = Visibility.Collapsed;
            FilePreviewPanel.Visibility = Visibility.Collapsed;
            var extension = Path.GetExtension(fileName).ToUpper();
            var previewer = _previewers.FirstOrDefault(x => x.Extensions.Contains(extension, StringComparer.InvariantCultureIgnoreCase));
            if (previewer != null)
            {
                previewer.FileName = fileName;
                FilePreviewPanel.Content = previewer.Panel;
                FilePreviewPanel.Visibility = Visibility.Visible;
            }
            else
            {
                previewHandlerHost1.Open(fileName);
                wfh1.Visibility = Visibility.Visible;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means a listener unsubscribing between the null
            // check and the call cannot cause a null call.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only a current previewer that implements IFilePreviewerSearch is searched. Other
        /// previewers and the preview handler host are skipped, and any exception from the search
        /// is swallowed.
        /// </summary>
        public void FindText(string value)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Execute(value);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => Execute(value)));
            }

            void Execute(string text)
            {
                try
                {
                    if (_currentPreviewer is IFilePreviewerSearch previewer)
                    {
                        previewer.FindText(text);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
