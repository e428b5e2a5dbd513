using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The point of sale's customer screen (PointOfSaleSecondScreenView), set up by this terminal's
    /// SecondScreenConfig: the lines and the total of the current document, beside the pictures
    /// and videos of the configured folder shown one after another (a picture for Timeout seconds,
    /// a video to its end). With PauseActive, after PauseTime seconds without a change of the
    /// document the media fills the screen, and the next change brings the lines back. The view
    /// runs the pause countdown (ResetLeftPanelMarginRequest starts it again, AdjustMediaFrameSize
    /// is its end) and is asked for the next media through PlayNextMediaRequest.
    /// </summary>
    public class SecondScreenViewModel : ViewModelBase
    {
        private static readonly string[] PictureExtensions = { ".png", ".jpg", ".gif" };
        private static readonly string[] VideoExtensions = { ".mp4", ".wmv", ".avi", ".mov" };

        private readonly Timer _pictureTimer = new Timer { AutoReset = false };
        private List<string> _media = new List<string>();
        private int _mediaIndex = -1;
        private string _currentMedia;
        private bool _isFullScreen;
        private string _totalAmount;
        private int _heightListView;
        private int _imageFrameHeight;
        private int _imageFrameWidth;
        private int _totalFontSize;
        private double _screenWidth;
        private double _screenHeight;
        private int _frameWidth;
        private int _frameHeight;

        public event EventHandler PlayNextMediaRequest;
        public event EventHandler ResetLeftPanelMarginRequest;
        public event EventHandler StopFullScreenApplyIntervalTimerRequest;
        /// <summary>The total was rewritten: the view fits its font to the total's column.</summary>
        public event EventHandler<string> FontResizeRequest;

        public SecondScreenViewModel()
        {
            var config = new SecondScreenConfig();
            ConfigProvider provider = new ConfigProvider();
            if (!(provider.ConfigExists(config) && provider.Get(config)))
                config = new SecondScreenConfig();
            SecondScreenConfig = config;

            _totalFontSize = config.TotalFontSize;
            DefaultDecimalPlaces = GlobalVars.GlobalXConfigBE?.OtherConfigurations?.SalesQuantityDecimalsPlaces ?? 0;
            _pictureTimer.Elapsed += (s, e) => PlayNextMediaRequest?.Invoke(this, EventArgs.Empty);
        }

        #region Properties

        public SecondScreenConfig SecondScreenConfig { get; }

        public int DefaultDecimalPlaces { get; }

        public ObservableCollection<SalesDocumentDetail> Details { get; } = new ObservableCollection<SalesDocumentDetail>();

        public string TotalAmount
        {
            get { return _totalAmount; }
            private set { SetProperty(ref _totalAmount, value, nameof(TotalAmount)); }
        }

        /// <summary>The media files of the configured folder, in name order.</summary>
        public IList<string> Media { get { return _media; } }

        public string CurrentMedia
        {
            get { return _currentMedia; }
            private set
            {
                SetProperty(ref _currentMedia, value, nameof(CurrentMedia));
                RaisePropertyChanged(nameof(CurrentMediaIsVideo));
            }
        }

        public bool CurrentMediaIsVideo
        {
            get { return _currentMedia != null && VideoExtensions.Contains(Path.GetExtension(_currentMedia).ToLowerInvariant()); }
        }

        /// <summary>The media fills the screen and the lines and total are hidden.</summary>
        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            private set { SetProperty(ref _isFullScreen, value, nameof(IsFullScreen)); }
        }

        public int HeightListView
        {
            get { return _heightListView; }
            set { SetProperty(ref _heightListView, value, nameof(HeightListView)); }
        }

        public int ImageFrameHeight
        {
            get { return _imageFrameHeight; }
            set { SetProperty(ref _imageFrameHeight, value, nameof(ImageFrameHeight)); }
        }

        public int ImageFrameWidth
        {
            get { return _imageFrameWidth; }
            set { SetProperty(ref _imageFrameWidth, value, nameof(ImageFrameWidth)); }
        }

        public int TotalFontSize
        {
            get { return _totalFontSize; }
            set { SetProperty(ref _totalFontSize, value, nameof(TotalFontSize)); }
        }

        public override Type ModelType { get { return typeof(SecondScreenViewModel); } }
        public override string Title { get { return Language.Translate(47063); } }
        public override MenuGroups Menu { get { return null; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return null; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the pictures (and, with UseVideoPlayer, the videos) of the configured folder and
        /// its subfolders and shows the first; a missing folder leaves no media.
        /// </summary>
        public void LoadAllMedia()
        {
            _pictureTimer.Stop();
            _media = new List<string>();
            _mediaIndex = -1;

            string folder = SecondScreenConfig.Path;
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                var extensions = SecondScreenConfig.UseVideoPlayer ? PictureExtensions.Concat(VideoExtensions) : PictureExtensions;
                _media = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories)
                    .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                    .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            PlayNextMedia();
        }

        /// <summary>
        /// Shows the next media, after the last the first again. A picture stays Timeout seconds
        /// when there is more than one media; a video plays to its end (the view then asks again).
        /// </summary>
        public void PlayNextMedia()
        {
            _pictureTimer.Stop();
            if (_media.Count == 0)
            {
                CurrentMedia = null;
                return;
            }

            _mediaIndex = (_mediaIndex + 1) % _media.Count;
            CurrentMedia = _media[_mediaIndex];

            if (!CurrentMediaIsVideo && _media.Count > 1 && SecondScreenConfig.Timeout > 0)
            {
                _pictureTimer.Interval = SecondScreenConfig.Timeout * 1000;
                _pictureTimer.Start();
            }
        }

        /// <summary>
        /// The window's size once laid out; the media frame's size then is the one a change of the
        /// document gives back after the full-screen pause. The pause countdown starts.
        /// </summary>
        public void InitializeSecondScreenDimensions(double width, double height, int rightPanelWidth)
        {
            _screenWidth = width;
            _screenHeight = height;
            _frameWidth = ImageFrameWidth;
            _frameHeight = ImageFrameHeight;
            ResetLeftPanelMarginRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The pause countdown ended: the media takes the whole screen until the document changes.
        /// </summary>
        public void AdjustMediaFrameSize()
        {
            IsFullScreen = true;
            ImageFrameWidth = (int)_screenWidth;
            ImageFrameHeight = (int)_screenHeight;
            StopFullScreenApplyIntervalTimerRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the lines and the total (VirtualTotalAmount, in the current currency) of the
        /// document, leaves the full-screen pause and starts its countdown again.
        /// </summary>
        public void RefreshSecondScreenDetailsAndTotals(ItemTransactionDocument document)
        {
            Details.Clear();
            if (document?.Details != null)
            {
                foreach (var detail in document.Details)
                    Details.Add(detail);
            }

            decimal total = document?.VirtualTotalAmount ?? 0;
            TotalAmount = GlobalVars.GlobalActualCurrency != null
                ? string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", total)
                : total.ToString("N2");
            FontResizeRequest?.Invoke(this, TotalAmount);

            if (IsFullScreen)
            {
                IsFullScreen = false;
                ImageFrameWidth = _frameWidth;
                ImageFrameHeight = _frameHeight;
            }
            ResetLeftPanelMarginRequest?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
