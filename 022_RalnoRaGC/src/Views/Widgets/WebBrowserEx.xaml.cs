/*
 * Adds an attached Html property for WebBrowser so markup can be bound in XAML. Each change
 * renders the new string with NavigateToString; on any other element type the change is ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Widgets
{
    public class BrowserBehavior
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html",
            typeof(string),
            typeof(BrowserBehavior),
            new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        private static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Null or empty values become a single space, so NavigateToString always receives
            // non-empty text and the page goes blank.
            if (dependencyObject is WebBrowser browser)
                browser.NavigateToString(string.IsNullOrEmpty(e.NewValue as string) ? " " : (string)e.NewValue);
        }
    }


}
