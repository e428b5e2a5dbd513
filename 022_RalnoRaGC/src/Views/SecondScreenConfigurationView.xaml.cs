/*
 * Code-behind for a window that edits a second-screen configuration held by a view model. The
 * constructor makes the view model the DataContext and subscribes to its CloseViewRequest, so the
 * model can close the window; the finalizer removes that handler. Save goes to the view model, and
 * Cancel uses the same close path. The picker buttons write a chosen file or folder both into a
 * text box and into the view model's SecondScreenConfig. The screen test briefly shows a small
 * window centred on the chosen monitor.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SecondScreenConfigurationView.xaml
    /// </summary>
    public partial class SecondScreenConfigurationView : DXWindow
    {
        private readonly SecondScreenConfigViewModel _viewModel;
        /// <summary>
        /// Set from outside. Validate passes each field change to it with the original sender and
        /// args, and when it is null nothing happens.
        /// </summary>
        public EventHandler<RoutedEventArgs> ValidateFieldRequest { get; set; }

        public SecondScreenConfigurationView(SecondScreenConfigViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            // After this, the view model raising CloseViewRequest closes this window.
            _viewModel.CloseViewRequest += CloseViewRequest;
        }

        ~SecondScreenConfigurationView()
        {
            if (_viewModel == null) return;
            _viewModel.CloseViewRequest -= CloseViewRequest;
        }

        public SecondScreenConfigViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public void SaveClick(object sender, RoutedEventArgs e)
        {
            _viewModel.SaveSetting();
        }

        public void CancelClick(object sender, RoutedEventArgs e)
        {
            // Closes without calling SaveSetting, so edits are not saved by the view model.
            CloseViewRequest(this, EventArgs.Empty);
        }


        public void CloseViewRequest(object sender, EventArgs e)
        {
            this.Close();
        }

        public void ButtonBackgroundPicturePath_Click(object sender, RoutedEventArgs e)
        {
            // The chosen image file goes into the backGroundImg box and into
            // BackgroundPicturePath.
            ButtonUpload_Click("Imagens|*.jpg;*.jpeg;*.png;*.bmp;*.gif", backGroundImg);
        }

        public void ButtonUploadFile_Click(object sender, RoutedEventArgs e)
        {
            // The video and image location is picked as a folder, not a single file.
            ButtonUploadFolder_Click(VideoAndImagePath);
        }

        public void ButtonUpload_Click(string filter, TextButtonBox targetTextBox)
        {
            Microsoft.Win32.OpenFileDialog fileswindow = new Microsoft.Win32.OpenFileDialog
            {
                Filter = filter,
                FilterIndex = 1,
                Multiselect = false
            };

            bool? result = fileswindow.ShowDialog();

            if (result == true)
            {
                var path_uploaded = fileswindow.FileName;
                targetTextBox.Text = path_uploaded;
                // Every path picked here is stored as BackgroundPicturePath, whichever text box
                // was passed in.
                _viewModel.SecondScreenConfig.BackgroundPicturePath = path_uploaded;
            }
        }


        public void ButtonUploadFolder_Click(TextButtonBox targetTextBox)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                // Cancelling or getting a blank path leaves both the text box and the config
                // unchanged.
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    string folderpath = folderBrowserDialog.SelectedPath;
                    targetTextBox.Text = folderpath;

                    // The target is chosen by control name. The VideoAndImagePath box sets Path,
                    // and any other box sets BackgroundPicturePath.
                    if (targetTextBox.Name == VideoAndImagePath.Name)
                        _viewModel.SecondScreenConfig.Path = folderpath;
                    else
                        _viewModel.SecondScreenConfig.BackgroundPicturePath = folderpath;
                }
            }
        }


        /// <summary>
        /// Passes the editor's change args straight on as RoutedEventArgs, so subscribers get the
        /// same event object.
        /// </summary>
        private void ValidateValueChanged(object sender, EditValueChangedEventArgs e)
        {
            Validate(sender, e);
        }

        private void Validate(object sender, RoutedEventArgs e)
        {
            ValidateFieldRequest?.Invoke(sender, e);
        }


        public void ScreenTestClick(object sender, RoutedEventArgs e)
        {
            // Screen is a zero-based index into Screen.AllScreens. With two monitors, only 0 and 1
            // pass this check.
            int screenIndex = _viewModel.SecondScreenConfig.Screen;

            if (screenIndex < 0 || screenIndex >= System.Windows.Forms.Screen.AllScreens.Length)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate("Forneite3FacilityControl:Invalid screen selection."), Language.Translate("Forneite3FacilityControl:Second screen configuration"));
                return;
            }

            // The window is centred inside the screen's bounds. For a screen at Left 1920 with
            // Width 1920, Left becomes 1920 + (1920 - 400) / 2 = 2680.
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.AllScreens[screenIndex];

            // Create a simple message display
            TextBlock messageblock = new TextBlock
            {
                Text = Language.Translate("Forneite3FacilityControl:This is on screen {0}.", screenIndex.ToString()),
                FontSize = 20,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };

            Window messageWindow = new Window
            {
                Title = Language.Translate("Forneite3FacilityControl:Screen test"),
                Content = messageblock,
                Width = 400,
                Height = 150,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.Manual,
                // Position the window on the target screen
                Left = screen.Bounds.Left + (screen.Bounds.Width - 400) / 2,
                Top = screen.Bounds.Top + (screen.Bounds.Height - 150) / 2
            };

            messageWindow.Show();

            // Automatically close after 5 seconds
            DispatcherTimer timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5)
            };
            // Stopping first makes the handler run once. The visibility check skips a window the
            // user has already closed.
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                if (messageWindow.IsVisible)
                {
                    messageWindow.Close();
                }
            };
            timer.Start();
        }
    }
}
