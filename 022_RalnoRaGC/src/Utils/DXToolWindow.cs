/*
 * Wraps a DevExpress DXWindow and adjusts it from a DXToolWindowStyle. The constructor sets the
 * owner, startup location, window style and Topmost, then hooks Initialized, Loaded and
 * ContentRendered; each handler unsubscribes itself, so each runs at most once. Initialized swaps
 * in the POS theme and template when the POS is in the foreground. Loaded then finds named
 * template parts to set the icon, title width and caption buttons, and binds WindowState to
 * DXWindowState. ContentRendered keeps a window that sizes to its content within the screen
 * working area and then clears Topmost. Dispose removes the bindings made on Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.NotifyMessage;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.GC.Views;
using RalnoRa.Utils;
using RemoveParameterToValueConverter = RalnoRa.UI.Utils.RemoveParameterToValueConverter;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Обертка, настраивает стили DXWindow, also can:
    /// -restrict size to the screen working area.
    /// -keep the window centered on its owner while the size is adjusted after the content is rendered.
    /// </summary>
    public class DXToolWindow
    {
        /// <summary>
        /// The window being configured; every handler, lookup and binding in this class targets it.
        /// </summary>
        private readonly DXWindow _window;
        private DXToolWindowStyle _windowStyle;
        /// <summary>
        /// Filtered state behind DXWindowState. It starts as Normal, which is the state that allows
        /// the ContentRendered size adjustment.
        /// </summary>
        private WindowState _windowState;
        #region restrict_size
        private double _widthRestrict = Double.NaN;
        private double _heightRestrict = Double.NaN;
        #endregion

        /// <summary>
        /// with DXToolWindowStyle and owner variables
        /// </summary>
        public DXToolWindow(DXWindow window, DXToolWindowStyle windowStyle)
        {
            this._window = window;
            this._windowStyle = windowStyle;

            // При разворачивании окна создавался артифакт с тенью, который место ShowInTaskbar DEVEXPRESS22_1 выводил в самый верх экрана
            // библиотека DEVEXPRESS22_1 добавила свойство установки этой тени, теперь здесь можно её убрать
            this._window.BorderEffect = DevExpress.Xpf.Core.BorderEffect.None;

            // Owner and startup location are set only before initialization; a window that is
            // already initialized keeps its own.
            if (!window.IsInitialized)
            {
                if (windowStyle.Owner == null)
                {
                    Boolean findOwner = true;
                    // For a view whose view model is cached, findOwner becomes false, and SetOwner
                    // takes the main window without searching for the active window or a waiting
                    // dialog.
                    if (_window is IView window2)
                    {
                        if (window2.ViewModel != null && window2.ViewModel is ICachedViewModel)
                            findOwner = findOwner && !((ICachedViewModel) window2.ViewModel).Cached; //do not FindOwner for a cached view
                    }

                    windowStyle.SetOwner(findOwner);
                }

                // WindowStartupLocation is read after SetOwner, so it is CenterOwner when an owner
                // was found and CenterScreen otherwise.
                _window.Owner = windowStyle.Owner;
                _window.WindowStartupLocation = _windowStyle.WindowStartupLocation;
            }

            // The style's WindowStyle (ToolWindow by default) is applied only when neither
            // minimize nor maximize is allowed and the POS is not in the foreground.
            if (!_windowStyle.Minimize && !_windowStyle.Maximize)
            {
                if (!GlobalVars.PosInForeground)
                    _window.WindowStyle = _windowStyle.WindowStyle;
            }

            _window.Topmost = _windowStyle.Topmost;

            _window.Loaded += WindowLoaded;
            // A window that is already initialized has raised Initialized before this
            // subscription, so Window_Initialized does not run for it.
            _window.Initialized += Window_Initialized;
            _window.ContentRendered += Window_ContentRendered;
        }

        #region window_size_ajastments

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Removed first so the resizing below happens only after the first render.
            _window.ContentRendered -= Window_ContentRendered;

            // Runs only in the Normal state and for a window sizing itself to content; a Manual
            // window keeps the size it was given.
            if (_windowState == WindowState.Normal && _window.SizeToContent != SizeToContent.Manual)
            {
                // The content-driven mode is saved so it can be restored if the content fits, and
                // it is switched to Manual while the actual size is checked and set.
                SizeToContent size = _window.SizeToContent;
                _window.SizeToContent = SizeToContent.Manual;

                if (_window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
                    //due to blocking of 'base.OnSizeChanged(sizeInfo);'
                    WindowScreenPosition.SetOnSizeChangedCenterOwner(_window, true);

                Tuple<double, double> workingArea = GetScreenFrom(_window);

                // Example: a working area of 1920x1040 and an actual size of 2000x800 take the
                // width-only branch, so Width becomes 1920 and SizeToContent becomes Height,
                // letting the height still follow the content. When both sides are too large, both
                // are fixed and SizeToContent stays Manual.
                if (_window.ActualWidth > workingArea.Item1 && _window.ActualHeight > workingArea.Item2)
                {
                    _window.Width = workingArea.Item1;
                    _window.Height = workingArea.Item2;
                }
                else if (_window.ActualWidth > workingArea.Item1)
                {
                    _window.Width = workingArea.Item1;
                    _window.SizeToContent = SizeToContent.Height;
                }
                else if (_window.ActualHeight > workingArea.Item2)
                {
                    _window.Height = workingArea.Item2;
                    _window.SizeToContent = SizeToContent.Width;
                }
                else
                {
                    // The content fits, so the original mode is put back.
                    _window.SizeToContent = size;
                }

                if (_window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
                    //allow inner content resize handlers
                    WindowScreenPosition.SetOnSizeChangedCenterOwner(_window, false);

                // Topmost from the style lasts only until the first render of a window sized to
                // its content.
                _window.Topmost = false;
            }
        }

        #endregion

        /// <summary>
        /// Replaces the theme, resources and control template for POS foreground mode before Loaded
        /// searches that template for named parts.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            _window.Initialized -= Window_Initialized;

            if (GlobalVars.PosInForeground)
            {
                ThemeManager.SetThemeName(_window, "DeepBlue");
                _window.Resources.MergedDictionaries.Add(
                    new ResourceDictionary()
                    {
                        Source = new Uri("/RalnoRa.GC;component/Views/POS/DataTemplates/PosOtherWindowsStyles.xaml",
                            UriKind.RelativeOrAbsolute)
                    }
                );
                // FindResource throws when the key is not in reach, so the dictionary holding the
                // template is merged first.
                _window.Template = (ControlTemplate) _window.FindResource("PosWindowTemplate");                 
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            _window.Loaded -= WindowLoaded;

            // Template parts exist only once the window is loaded, so the icon and title are set
            // here rather than in the constructor.
            AddIconToBar();
            CustomizeTitle();

            // Caption buttons are handled only when a setting differs from its default, or always
            // in POS mode, where the replaced template also needs its buttons processed.
            if (_windowStyle.Minimize != _windowStyle.DefaultMinimize ||
                _windowStyle.Maximize != _windowStyle.DefaultMaximize ||
                _windowStyle.CloseButton != _windowStyle.DefaultCloseButton ||
                GlobalVars.PosInForeground)
                ShowHideButtonsFromBar();

            WindowStateBlock();
        }

        #region properties

        /// <summary>
        /// The setter always keeps Normal, keeps Minimized only when the style allows minimizing,
        /// and keeps Maximized only when it allows maximizing. Any other value is dropped and the
        /// stored state stays unchanged.
        /// </summary>
        public WindowState DXWindowState
        {
            get => _windowState;
            set
            {
                var windowState = value;

                if ((_windowStyle.Minimize && windowState == WindowState.Minimized) ||
                    (_windowStyle.Maximize && windowState == WindowState.Maximized) ||
                    windowState == WindowState.Normal)
                    _windowState = value;
            }
        }

        public DXToolWindowStyle DXWindowStyle
        {
            get => _windowStyle;
            set => _windowStyle = value;
        }

        #endregion

        private void AddIconToBar()
        {
            // Looks up the icon element in the applied template; if there is no such part, the
            // method does nothing.
            var image = LayoutHelper.FindElementByName(_window, DXWindow.OtherParts.PART_Icon.ToString()) as Image;
            if (image != null)
            {
                image.Visibility = Visibility.Visible;
                image.Width = 16;
                image.Height = 16;

                // An IconPath that cannot form a URI or image falls back to the default icon; a
                // failure of the default path is not caught.
                try
                {
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(_windowStyle.IconPath, _windowStyle.IconPathType));
                }
                catch (Exception)
                {
                    image.Source = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri(_windowStyle.DefaultIconPath, _windowStyle.DefaultIconPathType)
                    );
                }
            }
        }

        private void CustomizeTitle()
        {
            // The title text is trimmed with an ellipsis. For UserControl content, its width is
            // bound to the content's ActualWidth through the converter with parameter 50, so the
            // title follows the content's width.
            var title = LayoutHelper.FindElementByName(_window, DXWindow.OtherParts.PART_Title.ToString()) as TextBlock;
            if (title != null)
            {
                title.TextTrimming = TextTrimming.CharacterEllipsis;

                if (_window.Content != null && _window.Content is UserControl)
                {
                    BindingOperations.SetBinding(title, FrameworkElement.WidthProperty,
                        new Binding("ActualWidth")
                        {
                            Source = _window.Content,
                            Converter = new RemoveParameterToValueConverter(),
                            ConverterParameter = 50
                        }
                    );
                }
            }
        }

        private void ShowHideButtonsFromBar()
        {
            Button button;

            // Buttons are checked in the order Minimize, Maximize, Close. A hidden button is
            // collapsed, transparent and not hit-testable, and the method stops at the first
            // button that must be hidden but is not found.
            if (!_windowStyle.Minimize)
            {
                button = LayoutHelper.FindElementByName(_window, DXWindow.ButtonParts.PART_Minimize.ToString()) as Button;
                if (button == null)
                    return;

                button.IsHitTestVisible = false;
                button.Opacity = 0;
                button.Visibility = Visibility.Collapsed;
            }

            if (!_windowStyle.Maximize)
            {
                button = LayoutHelper.FindElementByName(_window, DXWindow.ButtonParts.PART_Maximize.ToString()) as Button;
                if (button == null)
                    return;

                button.IsHitTestVisible = false;
                button.Opacity = 0;
                button.Visibility = Visibility.Collapsed;
            }

            if (!_windowStyle.CloseButton)
            {
                button = LayoutHelper.FindElementByName(_window, DXWindow.ButtonParts.PART_CloseButton.ToString()) as Button;
                if (button == null)
                    return;

                button.IsHitTestVisible = false;
                button.Opacity = 0;
                button.Visibility = Visibility.Collapsed;
            }
        }

        private void WindowStateBlock()
        {
            // Binds Window.WindowState to DXWindowState on this wrapper, which WPF binds two-way
            // by default, so state changes from the window pass through the property's setter.
            BindingOperations.SetBinding(_window, Window.WindowStateProperty,
                new Binding
                {
                    Path = new PropertyPath("DXWindowState"),
                    Source = this
                }
            );
        }

        /// <summary>
        /// clears all bindings on both the window and title bindings
        /// </summary>
        public void Dispose()
        {
            // Removes the WindowState binding made on Loaded, along with any other bindings on the
            // window.
            BindingOperations.ClearAllBindings(_window);

            var title = LayoutHelper.FindElementByName(_window, DXWindow.OtherParts.PART_Title.ToString()) as TextBlock;
            // Removes the width binding that CustomizeTitle placed on the title part.
            if (title != null)
                BindingOperations.ClearAllBindings(title);
        }

        #region positioning

        /// <summary>
        /// Gets available screen resolution(window_from) == (W,H)
        /// </summary>
        /// <param name="window"></param>
        /// <returns>(W,H) by his returned</returns>
        public Tuple<double, double> GetScreenFrom(Window window)
        {
            // A window that is not shown yet has a zero handle, and Screen.FromHandle then gives
            // the primary screen. The working area is in device pixels; once the window has a
            // presentation source it is converted to WPF units.
            var windowInteropHelper = new WindowInteropHelper(window);
            if (windowInteropHelper != null)
            {
                var screen = System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);
                var source = PresentationSource.FromVisual(window);
                if (source?.CompositionTarget != null)
                {
                    // Example: a 1920x1040 working area at 150% scaling gives M11 = M22 = 1/1.5,
                    // so the result is 1280 by about 693.3.
                    var fromDevice = source.CompositionTarget.TransformFromDevice;
                    return new Tuple<double, double>(screen.WorkingArea.Width * fromDevice.M11,
                        screen.WorkingArea.Height * fromDevice.M22);
                }
                // Without a composition target, the working area is returned in device pixels,
                // unscaled.
                return new Tuple<double, double>(screen.WorkingArea.Width, screen.WorkingArea.Height);
            }

            return null;
        }

        #endregion
    }
}
