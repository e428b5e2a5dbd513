/*
 * Hosts a UserControl in a DXWindow with one of two layouts, chosen by GlobalVars.XDSpa. One is a
 * borderless, fixed-size window pinned to the top centre, with a GroupBox header showing the icon
 * and title. The other is a resizable tool window centred on its owner, whose template title is
 * trimmed to fit the width. Callers set Title, call SetIcon and then SetContent, then show the
 * window. SetContent reads _icon and Title while building the XDSpa header, so that order matters.
 * The window also keeps a set of SchedulerRefresh entries and a CanShow flag that ShowWindow
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.LayoutControl;
using RalnoRa.UI.Utils;
using RalnoRa.Utils;

namespace RalnoRa.UI.Views.CustomControls
{
    public partial class ToolWindow : DXWindow
    {
        /// <summary>
        /// This is an image file name without extension, resolved under _iconPath.
        /// </summary>
        private string _icon;
        private HashSet<SchedulerRefresh> _schedulerRefresh = new HashSet<SchedulerRefresh>();
        /// <summary>
        /// This is the base pack URI for icons; for example, "world_map" resolves to this path
        /// followed by "world_map.png".
        /// </summary>
        private string _iconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/";
        private bool _canShow = true;

        public ToolWindow()
        {
            new DXToolWindow(this, new DXToolWindowStyle());

            // The layout is fixed here, while WindowLoaded, SetContent and AddIconToWindow read
            // GlobalVars.XDSpa again. The flag has to stay the same for the whole life of the
            // window.
            if (GlobalVars.XDSpa)
            {
                this.WindowStyle = WindowStyle.None;
                this.ResizeMode = ResizeMode.NoResize;
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.SizeToContent = SizeToContent.WidthAndHeight;
            }
            else
            {
                this.WindowStyle = WindowStyle.ToolWindow;
                this.ResizeMode = ResizeMode.CanResize;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.SizeToContent = SizeToContent.Height;
            }

            InitializeComponent();
            this.Loaded += WindowLoaded;
        }


        /// <summary>
        /// This runs on Loaded. In XDSpa mode the window is centred horizontally at the top; with a
        /// 1920-wide primary screen and a Width of 600, Left becomes 660. Otherwise the template's
        /// title text is adjusted.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            if (GlobalVars.XDSpa)
            {
                this.Top = 0;
                this.Left = (SystemParameters.PrimaryScreenWidth / 2) - (this.Width / 2);
            }
            else
            {
                TextBlock titleBox = LayoutHelper.FindElementByName(this, nameof(OtherParts.TitleBox)) as TextBlock;

                if (titleBox != null)
                    titleBox.HorizontalAlignment = HorizontalAlignment.Stretch;

                // Only UserControl content gets trimming. The title width is bound to the window's
                // ActualWidth through RemoveParameterToValueConverter with parameter 50, and it
                // updates on change, so it follows resizing and ends with an ellipsis.
                if (titleBox != null && this.Content != null && this.Content is UserControl)
                {
                    titleBox.TextTrimming = TextTrimming.CharacterEllipsis;
                    BindingOperations.SetBinding(titleBox, TextBlock.WidthProperty,
                        new Binding("ActualWidth")
                        {
                            Source = this,
                            Converter = new RemoveParameterToValueConverter(),
                            ConverterParameter = 50,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                        });
                }
            }
        }

        /// <summary>
        /// In XDSpa mode the content is wrapped in a GroupBox whose header is built now from the
        /// current _icon and Title. Otherwise the window takes the content's width and its size
        /// limits. The content's own size is then set to NaN (automatic) and its minimums to zero
        /// so it fills the window. Height is not copied because SizeToContent.Height sizes the
        /// window vertically.
        /// </summary>
        public void SetContent(UserControl content)
        {
            if (GlobalVars.XDSpa)
            {
                DevExpress.Xpf.LayoutControl.GroupBox groupBox = new DevExpress.Xpf.LayoutControl.GroupBox();
                groupBox.HeaderTemplate = HeaderToolWindow(content);
                groupBox.Content = content;
                this.Content = groupBox;
            }
            else
            {
                this.Content = content;

                this.Width = content.Width;
                this.MinWidth = content.MinWidth;
                this.MaxWidth = content.MaxWidth;
                this.MinHeight = content.MinHeight;
                this.MaxHeight = content.MaxHeight;

                content.Width = double.NaN;
                content.Height = double.NaN;
                content.MinWidth = 0;
                // Each maximum grows by 50; an infinite maximum stays infinite.
                content.MaxWidth += 50;
                content.MinHeight = 0;
                content.MaxHeight += 50;
            }
        }

        /// <summary>
        /// This only records the name and queues AddIconToWindow for Loaded. Each call adds another
        /// handler, and all of them use the latest _icon.
        /// </summary>
        public void SetIcon(string icon)
        {
            _icon = icon;
            this.Loaded += AddIconToWindow;
        }

        /// <summary>
        /// This is skipped in XDSpa mode, where the GroupBox header shows the icon instead. If the
        /// bitmap cannot be created, the template image is collapsed. Lookup errors are swallowed
        /// by the outer catch.
        /// </summary>
        private void AddIconToWindow(Object sender, RoutedEventArgs e)
        {
            if (!GlobalVars.XDSpa && !string.IsNullOrEmpty(_icon))
            {
                try
                {
                    Image image = LayoutHelper.FindElementByName(this, nameof(OtherParts.Image)) as Image;
                    if (image != null)
                    {
                        try
                        {
                            BitmapImage bitmap = new BitmapImage(new Uri(_iconPath + _icon + ".png", UriKind.RelativeOrAbsolute));

                            image.Source = bitmap;
                            image.Visibility = Visibility.Visible;
                        }
                        catch
                        {
                            image.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Builds the header as a horizontal StackPanel. It holds an optional 16-pixel icon scaled
        /// by 1.3, then the title at font size 20. The title's width is bound to the content's
        /// ActualWidth through the converter with parameter 20. Title is copied as a value at this
        /// point, so later changes to Title do not reach the header.
        /// </summary>
        private DataTemplate HeaderToolWindow(UserControl content)
        {
            FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            if (!string.IsNullOrEmpty(_icon))
            {
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                image.SetValue(Image.WidthProperty, 16.0);
                image.SetValue(Image.SourceProperty,
                    new BitmapImage(new Uri(_iconPath + _icon + ".png", UriKind.RelativeOrAbsolute)));
                image.SetValue(Image.LayoutTransformProperty, new ScaleTransform(1.3, 1.3));

                stackPanel.AppendChild(image);
            }

            FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
            textBlock.SetValue(TextBlock.MarginProperty, new Thickness(10, 0, 0, 0));
            textBlock.SetValue(TextBlock.PaddingProperty, new Thickness(0, 0, 0, 3));
            textBlock.SetValue(TextBlock.TextProperty, this.Title);
            textBlock.SetValue(TextBlock.FontSizeProperty, 20.0);
            textBlock.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            textBlock.SetBinding(TextBlock.WidthProperty,
                new Binding("ActualWidth")
                {
                    Source = content,
                    Converter = new RemoveParameterToValueConverter(),
                    ConverterParameter = 20
                });

            stackPanel.AppendChild(textBlock);

            DataTemplate dataTemplate = new DataTemplate();
            dataTemplate.VisualTree = stackPanel;

            return dataTemplate;
        }

        internal HashSet<SchedulerRefresh> SchedulerRefresh
        {
            get
            {
                return _schedulerRefresh;
            }
        }

        /// <summary>
        /// A HashSet already ignores duplicates, so the Contains check only makes that explicit.
        /// Each SchedulerRefresh is kept at most once.
        /// </summary>
        internal void SetRefreshOnClose(SchedulerRefresh schedulerRefresh)
        {
            if (!_schedulerRefresh.Contains(schedulerRefresh))
            {
                _schedulerRefresh.Add(schedulerRefresh);
            }
        }

        internal bool CanShow
        {
            get
            {
                return _canShow;
            }
            set
            {
                _canShow = value;
            }
        }

        /// <summary>
        /// When CanShow is false the window is closed without being shown and false is returned, so
        /// callers see the same result as a cancel.
        /// </summary>
        internal bool? ShowWindow()
        {
            if (_canShow)
            {
                return this.ShowDialog();
            }
            else
            {
                this.Close();
                return false;
            }
        }
    }
}
