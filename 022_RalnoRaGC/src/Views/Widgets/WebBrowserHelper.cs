/*
 * Provides two attached properties, Navigation and Body, that drive a WebView2 from bindings. Each
 * change handler casts its target to WebView2 outside its try block, so attaching them to any
 * other element throws InvalidCastException. Body accepts http or https addresses, file URIs, or a
 * local path with a '#' fragment. Navigation loads a BrowserNavigation's Url, or a blank HTML
 * document when the Url is empty. Failures inside either handler's try block show an error message
 * through MessageDispatcher instead of propagating.
 */
using System;
using System.IO;
using System.Windows;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Carries a navigation request; the handlers here read only Url.
    /// </summary>
    public class BrowserNavigation
    {
        public string Url;
        public byte[] PostData;
        public string TargetFrame = string.Empty;
        public string AditionalHeaders = string.Empty;
    }
    public class WebBrowserHelper
    {

        /// <summary>
        /// OnNavigationChanged runs on each change of value; setting the same BrowserNavigation
        /// instance again does not navigate.
        /// </summary>
        public static readonly DependencyProperty NavigationProperty =
           DependencyProperty.RegisterAttached("Navigation",
                                               typeof(BrowserNavigation),
                                               typeof(WebBrowserHelper),
                                               new PropertyMetadata(OnNavigationChanged));
        public static BrowserNavigation GetNavigation(DependencyObject dependencyObject)
        {
            return (BrowserNavigation)dependencyObject.GetValue(NavigationProperty);
        }

        public static void SetNavigation(DependencyObject dependencyObject, BrowserNavigation navigation)
        {
            dependencyObject.SetValue(NavigationProperty, navigation);
        }


        /// <summary>
        /// OnBodyChanged runs on each change of value; setting an equal string again does nothing.
        /// </summary>
        public static readonly DependencyProperty BodyProperty =
          DependencyProperty.RegisterAttached("Body",
                                              typeof(string),
                                              typeof(WebBrowserHelper),
                                              new PropertyMetadata(OnBodyChanged));
        public static string GetBody(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(BodyProperty);
        }

        public static void SetBody(DependencyObject dependencyObject, string body)
        {
            dependencyObject.SetValue(BodyProperty, body);
        }


        private static void OnBodyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Microsoft.Web.WebView2.Wpf.WebView2 browser = (Microsoft.Web.WebView2.Wpf.WebView2)d;

            string body = e.NewValue as string;

            try
            {
                if (body.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) || body.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
                {
                    browser.Source = new Uri(body);
                }
                else
                {
                    Uri url;
                    if (body.StartsWith("file://", StringComparison.CurrentCultureIgnoreCase))
                    {
                        url = new Uri(body);
                    }
                    else
                    {
                        // A plain path must contain '#'. The part before it becomes an absolute
                        // file URI, resolved against the current directory, and only the text
                        // between the first and second '#' is appended. For example,
                        // "..//..//Resources//pt//clock.html#5" ends with "#5". A path without '#'
                        // throws IndexOutOfRangeException and ends in the error message.
                        string[] hash = body.Split(new char[] { '#' });
                        url = new Uri(Path.GetFullPath(hash[0]));
                        url = new Uri(url + "#" + hash[1]);
                    }
                    browser.Source = url;

                    //Forçar reload pra caso tenha apenas mudado o parametro
                    try
                    {
                        browser.Reload();
                    }
                    catch { }
                }
            }
            catch (Exception)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error,
                RalnoRa.Utils.Localization.Language.Translate(41510), RalnoRa.Utils.Localization.Language.Translate(41535));
            }
        }

        private static void OnNavigationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Microsoft.Web.WebView2.Wpf.WebView2 browser = (Microsoft.Web.WebView2.Wpf.WebView2)d;

            BrowserNavigation navigation = e.NewValue as BrowserNavigation;

            try
            {
                // A null navigation throws NullReferenceException here and is reported like any
                // other failure.
                if (!string.IsNullOrEmpty(navigation.Url))
                {
                    browser.Source = new Uri(navigation.Url);
                }
                else
                {
                    // An empty or null Url shows an empty HTML document instead of keeping the
                    // previous page.
                    browser.NavigateToString("<HTML/>");
                }
            }
            catch (Exception)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error,
                    RalnoRa.Utils.Localization.Language.Translate(41510), RalnoRa.Utils.Localization.Language.Translate(41535));
            }
        }
    }
}
