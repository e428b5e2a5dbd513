/*
 * An attached behaviour that, once its Enabled property is set on a UIElement, handles Ctrl+Tab in
 * PreviewKeyDown so the key press goes no further.
 */
using System.Windows;
using System.Windows.Input;

namespace RalnoRa.GC.Utils
{
    public static class IgnoreCtrlTabBehaviour
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(IgnoreCtrlTabBehaviour), new FrameworkPropertyMetadata(false, OnEnabledSet));

        public static void SetEnabled(DependencyObject depObj, bool value)
        {
            depObj.SetValue(EnabledProperty, value);
        }

        static void OnEnabledSet(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            UIElement element = depObj as UIElement;
            // The handler is added in the property-changed callback and is not removed here.
            element.PreviewKeyDown += (_, e) =>
            {
                // Control is tested as a bit within Modifiers, so Ctrl+Shift+Tab is swallowed as
                // well.
                if (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    e.Handled = true;
                }
            };
        }
    }
}
