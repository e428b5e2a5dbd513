/*
 * Turns an existing DXWindow into a tool-style window driven by a DXToolWindowStyle. The
 * constructor copies owner, startup location, topmost and, in one case, the window style onto the
 * window, then hooks Initialized and Loaded. Initialized can swap in a POS theme and template.
 * Loaded, once the template parts exist, sets the title icon, title trimming and caption buttons,
 * then binds the window's WindowState to DXWindowState, whose setter keeps only the states the
 * style allows. Each handler detaches itself so it runs once, and Dispose removes the window's
 * bindings.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Data;
using System.Windows.Controls;
using SysCtrl = System.Windows.Controls;
using RalnoRa.Utils;

namespace RalnoRa.UI.Utils
{
    public class DXToolWindow
    {
        DXWindow _window = null;
        DXToolWindowStyle _windowStyle;
        /// <summary>
        /// Backing value for DXWindowState; it starts at the enum default, WindowState.Normal, and
        /// changes only through the setter's filter.
        /// </summary>
        private WindowState _windowState;

        public DXToolWindow(DXWindow window, DXToolWindowStyle windowStyle)
        {
            _window = window;
            _windowStyle = windowStyle;
            _window.BorderEffect = BorderEffect.None;
            _window.Owner = _windowStyle.Owner;
            _window.WindowStartupLocation = _windowStyle.WindowStartupLocation;
            // The style's WindowStyle (ToolWindow unless changed) is applied only when both
            // Minimize and Maximize are off; if either is allowed, the window keeps its own
            // WindowStyle.
            if(!_windowStyle.Minimize && !_windowStyle.Maximize)
            {
                _window.WindowStyle = _windowStyle.WindowStyle;
            }
            _window.Topmost = _windowStyle.Topmost;
            // When both events fire, Initialized comes first, so a POS template set there is the
            // one that Loaded searches for named parts.
            _window.Loaded += new RoutedEventHandler(_window_Loaded);
            _window.Initialized += new EventHandler(_window_Initialized);
        }

        void _window_Initialized(object sender, EventArgs e)
        {
            // Detaching with a new delegate works because delegates to the same method and target
            // compare equal, so this body runs at most once.
            _window.Initialized -= new System.EventHandler(_window_Initialized);
            // The dictionary is merged before FindResource so that the PosWindowTemplate key can
            // be found; FindResource throws if the key is missing.
            if(RalnoRa.Utils.GlobalVars.PosInForeground)
            {
                ThemeManager.SetThemeName(_window, "DeepBlue");
                _window.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("/RalnoRa.GC;component/Views/POS/DataTemplates/PosOtherWindowsStyles.xaml", UriKind.RelativeOrAbsolute) });
                _window.Template = (ControlTemplate)_window.FindResource("PosWindowTemplate");
            }
        }
        void _window_Loaded(object sender, RoutedEventArgs e)
        {
            _window.Loaded -= new RoutedEventHandler(_window_Loaded);
            AddIconToBar();
            CustomizeTitle();

            // Buttons are touched only when a flag differs from its default (Minimize false,
            // Maximize false, CloseButton true). For example, Minimize true on its own is enough,
            // and then all three buttons are set from the style.
            if(_windowStyle.Minimize != _windowStyle.DefaultMinimize || _windowStyle.Maximize != _windowStyle.DefaultMaximize || _windowStyle.CloseButton != _windowStyle.DefaultCloseButton)
            {
                ShowHideButtonsFromBar();
            }
            WindowStateBlock();
        }

        public WindowState DXWindowState
        {
            get
            {
                return _windowState;
            }
            set
            {
                WindowState state = value;
                // Normal is always accepted, Minimized only when Minimize is on, and Maximized
                // only when Maximize is on; anything else keeps the previous value. Example: with
                // Maximize off, setting Maximized leaves _windowState at Normal.
                if((_windowStyle.Minimize && state == WindowState.Minimized) || (_windowStyle.Maximize && state == WindowState.Maximized) || state == WindowState.Normal)
                {
                    _windowState = value;
                }
            }
        }
        /// <summary>
        /// Replacing the style does not reapply the constructor's settings; it only affects later
        /// reads, such as the DXWindowState filter or a Loaded handler that has not run yet.
        /// </summary>
        public DXToolWindowStyle DXWindowStyle
        {
            get
            {
                return _windowStyle;
            }
            set
            {
                _windowStyle = value;
            }
        }

        /// <summary>
        /// Adds the Icon to the default DXWindow's Icon bar (image), with the correct path
        /// </summary>
        void AddIconToBar()
        {
            //Find Title Image Element
            SysCtrl.Image titleImage = LayoutHelper.FindElementByName(_window, DXWindow.OtherParts.TitleIcon.ToString()) as SysCtrl.Image;

            if(titleImage != null)
            {
                titleImage.Visibility = Visibility.Visible;
                // If building the image from IconPath throws, the default icon path is used
                // instead; an exception from that second attempt is not caught.
                try
                {
                    titleImage.Source = new BitmapImage(new Uri(_windowStyle.IconPath, _windowStyle.IconPathType));
                }
                catch(Exception)
                {
                    titleImage.Source = new BitmapImage(new Uri(_windowStyle.DefaultIconPath, _windowStyle.DefaultIconPathType));
                }
            }
        }

        void CustomizeTitle()
        {
            // Title text is trimmed with an ellipsis. Only when the content is a UserControl, its
            // width follows the content's ActualWidth through RemoveParameterToValueConverter with
            // parameter 50.
            if(LayoutHelper.FindElementByName(_window, DXWindow.OtherParts.TitleElement.ToString()) is TextBlock tb)
            {
                tb.TextTrimming = TextTrimming.CharacterEllipsis;
                if(_window.Content != null && _window.Content is UserControl)
                {
                    tb.SetBinding(FrameworkElement.WidthProperty,
                        new Binding("ActualWidth")
                        {
                            Source = _window.Content,
                            Converter = new RemoveParameterToValueConverter(),
                            ConverterParameter = 50
                        });
                }
            }
        }

        void ShowHideButtonsFromBar()
        {
            // A hidden button is made non-hit-testable, fully transparent and collapsed, and a
            // shown one gets the reverse; the same pattern repeats for maximize and close.
            Button btnMin = (Button)LayoutHelper.FindElementByName(_window, DXWindow.ButtonParts.PART_Minimize.ToString());
            if(_windowStyle.Minimize)
            {
                btnMin.IsHitTestVisible = true;
                btnMin.Opacity = 100;
                btnMin.Visibility = Visibility.Visible;
            }
            else
            {
                btnMin.IsHitTestVisible = false;
                btnMin.Opacity = 0;
                btnMin.Visibility = Visibility.Collapsed;
            }

            Button btnMax = (Button)LayoutHelper.FindElementByName(_window, DXWindow.ButtonParts.PART_Maximize.ToString());
            if(_windowStyle.Maximize)
            {
                btnMax.IsHitTestVisible = true;
                btnMax.Opacity = 100;
                btnMax.Visibility = Visibility.Visible;
            }
            else
            {
                btnMax.IsHitTestVisible = false;
                btnMax.Opacity = 0;
                btnMax.Visibility = Visibility.Collapsed;
            }

            Button btnClose = (Button)LayoutHelper.FindElementByName(_window, DXWindow.ButtonParts.PART_CloseButton.ToString());
            if(_windowStyle.CloseButton)
            {
                btnClose.IsHitTestVisible = true;
                btnClose.Opacity = 100;
                btnClose.Visibility = Visibility.Visible;
            }
            else
            {
                btnClose.IsHitTestVisible = false;
                btnClose.Opacity = 0;
                btnClose.Visibility = Visibility.Collapsed;
            }
        }

        void WindowStateBlock()
        {
            // The binding source is this wrapper, and the path names the public DXWindowState
            // property as a string, so renaming that property breaks the binding only at run time.
            _window.SetBinding(Window.WindowStateProperty, new Binding()
            {
                Path = new PropertyPath("DXWindowState"),
                Source = this
            });
        }

        /// <summary>
        /// ClearAllBindings removes every binding on the window, not only the WindowState binding
        /// made here.
        /// </summary>
        public void Dispose()
        {
            BindingOperations.ClearAllBindings(_window);
        }
    }

    public class DXToolWindowStyle
    {

        /// <summary>
        /// Defaults are tool-window style, the default icon, the close button only, topmost, and
        /// the active window as owner.
        /// </summary>
        public DXToolWindowStyle()
        {
            WindowStyle = WindowStyle.ToolWindow;
            IconPath = DefaultIconPath;
            IconPathType = DefaultIconPathType;
            Minimize = DefaultMinimize;
            Maximize = DefaultMaximize;
            CloseButton = DefaultCloseButton;

            // The window list is read only on the UI thread; off it, or if the lookup throws,
            // Owner stays null and the window later centers on screen.
            if(Application.Current.Dispatcher.CheckAccess())
            {
                try
                {
                    Owner = Application.Current.Windows.OfType<Window>().Where(x => x.IsActive).FirstOrDefault();
                }
                catch
                {
                }
            }
            Topmost = true;
        }

        #region Default Properties

        /// <summary>
        /// Fixed defaults that the constructor copies and that DXToolWindow's Loaded handler
        /// compares against to decide whether buttons need changing.
        /// </summary>
        public bool DefaultMinimize
        {
            get { return false; }
        }

        public bool DefaultMaximize
        {
            get { return false; }
        }

        public bool DefaultCloseButton
        {
            get { return true; }
        }

        public string DefaultIconPath
        {
            get { return "/Images/XD_icon16.png"; }
        }

        public UriKind DefaultIconPathType
        {
            get { return UriKind.RelativeOrAbsolute; }
        }

        #endregion
        #region Properties

        public WindowStyle WindowStyle { get; set; }
        public string IconPath { get; set; }
        public UriKind IconPathType { get; set; }
        public bool Minimize { get; set; }
        public bool Maximize { get; set; }
        public bool CloseButton { get; set; }
        public bool Topmost { get; set; }
        /// <summary>
        /// Derived from Owner on each read: CenterOwner when an owner is set, otherwise
        /// CenterScreen. DXToolWindow reads it once, in its constructor.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation
        {
            get
            {
                if(Owner != null)
                {
                    return WindowStartupLocation.CenterOwner;
                }
                return WindowStartupLocation.CenterScreen;
            }
        }
        public Window Owner { get; set; }

        /// <summary>
        /// Sets the owner only when none is set yet: the active window, or the main window when
        /// findOwner is false. Off the UI thread the Owner stays as it is.
        /// </summary>
        public void SetOwner(bool findOwner = true)
        {
            if (Owner == null && Application.Current.Dispatcher.CheckAccess())
                Owner = findOwner ? Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) : Application.Current.MainWindow;
        }


        #endregion
    }
}
