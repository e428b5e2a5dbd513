// DevExpress WPF stand-in: DevExpress.Xpf.Core (windows, themes, tab control, expander, layout helpers), each a plain
// WPF type with the members the back office's code and XAML use.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevExpress.Xpf.Core
{
    public class DXWindow : Window
    {
        public enum ButtonParts { PART_Minimize, PART_Maximize, PART_CloseButton, PART_MinimizeButton, PART_MaximizeButton, CloseButton }
        public enum OtherParts { PART_Icon, PART_Title, PART_WindowIcon, Icon, Image, TitleBox, TitleElement, TitleIcon }

        public BorderEffect BorderEffect { get; set; }

        protected virtual void OnClose() { }
    }

    public enum BorderEffect { None, Default }

    public class ThemedWindow : Window
    {
    }

    public class DXTabControl : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = Dp.Of<DXTabControl, int>(nameof(SelectedIndex));
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public event TabControlSelectionChangedEventHandler SelectionChanged;
    }

    public class DXTabItem : HeaderedContentControl
    {
    }

    public delegate void TabControlSelectionChangedEventHandler(object sender, TabControlSelectionChangedEventArgs e);

    public class TabControlSelectionChangedEventArgs : RoutedEventArgs
    {
        public int NewSelectedIndex { get; set; }
        public int OldSelectedIndex { get; set; }
        public object NewSelectedItem { get; set; }
        public object OldSelectedItem { get; set; }
    }

    /// <summary>A content shown in a window of its own over an owner.</summary>
    public class FloatingContainer : ContentControl
    {
        public static FloatingContainer ShowDialog(UIElement content, FrameworkElement owner, Size size, FloatingContainerParameters parameters)
        {
            var container = new FloatingContainer { Content = content };
            new Window { Content = container, Width = size.Width, Height = size.Height, Title = parameters?.Title, Owner = Window.GetWindow(owner) }.ShowDialog();
            return container;
        }
    }

    public class FloatingContainerParameters
    {
        public bool AllowSizing { get; set; }
        public bool CloseOnEscape { get; set; }
        public string Title { get; set; }
    }

    public class SummaryEditorControl : Control
    {
        public SummaryEditorControl(DevExpress.Data.Summary.ISummaryItemsController controller, DevExpress.Data.Summary.SummaryEditorType editorType) { Controller = controller; }
        public DevExpress.Data.Summary.ISummaryItemsController Controller { get; }
    }

    public class DXExpander : ContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty = Dp.Of<DXExpander, bool>(nameof(IsExpanded));
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
    }

    /// <summary>A theme the application can take: its name and the category it is listed under.</summary>
    public class Theme
    {
        public Theme(string name, string category) { Name = name; Category = category; }
        public string Name { get; }
        public string Category { get; }

        public static readonly Theme DeepBlue = new Theme("DeepBlue", "Standard");
        public static readonly Theme TouchlineDark = new Theme("TouchlineDark", "Touch");
        public static IList<Theme> Themes { get; } = new List<Theme> { DeepBlue, TouchlineDark };
    }

    public delegate void ThemeChangedRoutedEventHandler(DependencyObject sender, ThemeChangedRoutedEventArgs e);
    public delegate void ThemeChangingRoutedEventHandler(DependencyObject sender, ThemeChangingRoutedEventArgs e);

    public class ThemeChangedRoutedEventArgs : RoutedEventArgs
    {
        public ThemeChangedRoutedEventArgs(string themeName) { ThemeName = themeName; }
        public string ThemeName { get; }
    }

    public class ThemeChangingRoutedEventArgs : RoutedEventArgs
    {
        public ThemeChangingRoutedEventArgs(string themeName) { ThemeName = themeName; }
        public string ThemeName { get; }
    }

    /// <summary>The theme of the application and of single elements.</summary>
    public static class ThemeManager
    {
        public static readonly DependencyProperty ThemeNameProperty = Dp.Attached<FrameworkElement, string>("ThemeName");
        public static readonly RoutedEvent ThemeChangedEvent = EventManager.RegisterRoutedEvent(
            "ThemeChanged", RoutingStrategy.Direct, typeof(ThemeChangedRoutedEventHandler), typeof(ThemeManager));

        public static string ApplicationThemeName
        {
            get => ApplicationThemeHelper.ApplicationThemeName;
            set => ApplicationThemeHelper.ApplicationThemeName = value;
        }
        public static string ActualApplicationThemeName => ApplicationThemeHelper.ApplicationThemeName ?? Theme.DeepBlue.Name;

        public static event ThemeChangedRoutedEventHandler ApplicationThemeChanged;
        public static event ThemeChangingRoutedEventHandler ApplicationThemeChanging;

        public static string GetThemeName(DependencyObject d) => (string)d.GetValue(ThemeNameProperty);
        public static void SetThemeName(DependencyObject d, string value) => d.SetValue(ThemeNameProperty, value);
    }

    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
        public static void UpdateApplicationThemeName() { }
    }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>The element named <paramref name="name"/> in the visual tree under <paramref name="root"/>.</summary>
        public static FrameworkElement FindElementByName(DependencyObject root, string name)
        {
            if (root is FrameworkElement element && element.Name == name)
                return element;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var found = FindElementByName(VisualTreeHelper.GetChild(root, i), name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static T FindParentObject<T>(this DependencyObject child) where T : class
        {
            for (var d = child; d != null; d = VisualTreeHelper.GetParent(d))
                if (d is T found)
                    return found;
            return null;
        }
    }

    public static class DependencyObjectExtensions
    {
        /// <summary>The visual parent, or the logical one for an element outside the visual tree.</summary>
        public static DependencyObject GetParent(this DependencyObject d) =>
            VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d);
    }
}

namespace DevExpress.Xpf.WindowsUI
{
    public class WinUIMessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon, MessageBoxResult defaultResult) =>
            MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon) =>
            MessageBox.Show(owner, messageBoxText, caption, button, icon);
    }
}

namespace DevExpress.Xpf.Core.Serialization
{
    public delegate void AllowPropertyEventHandler(object sender, AllowPropertyEventArgs e);

    /// <summary>Asked for each property a layout is saved with: Allow false leaves it out.</summary>
    public class AllowPropertyEventArgs : System.Windows.RoutedEventArgs
    {
        public System.Windows.DependencyProperty DependencyProperty { get; set; }
        public bool Allow { get; set; } = true;
    }

    public static class DXSerializer
    {
        public static readonly System.Windows.RoutedEvent AllowPropertyEvent = System.Windows.EventManager.RegisterRoutedEvent("AllowProperty",
            System.Windows.RoutingStrategy.Direct, typeof(AllowPropertyEventHandler), typeof(DXSerializer));
    }
}
