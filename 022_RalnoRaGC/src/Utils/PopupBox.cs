/*
 * Drives a DevExpress popup editor from a single custom button instead of the default one.
 * GlyphKind and ImgButtonSource decide how that button looks when the template is applied. Each
 * click first raises the bubbling EventButtonClick routed event and then toggles the popup, so
 * handlers run before the popup opens or closes.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalnoRa.GC.Utils
{
    public class PopupBox : PopupBaseEdit
    {
        public static DependencyProperty GlyphKindProperty = DependencyProperty.Register("GlyphKind",
            typeof(GlyphKind), typeof(PopupBox));

        public static DependencyProperty ImgButtonSourceProperty = DependencyProperty.Register("ImgButtonSource",
            typeof(ImageSource), typeof(PopupBox));

        public static readonly RoutedEvent EventButtonClickProperty = EventManager.RegisterRoutedEvent("EventButtonClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupBox));

        private bool _hasClickEvent;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Disabled so that the custom button, not the stock dropdown button, controls the
            // popup.
            AllowDefaultButton = false;

            ButtonInfo b = new ButtonInfo()
            {
                Name = "button",
                GlyphKind = GlyphKind,
            };

            // Down becomes the Next glyph and other kinds pass through. Right with an image shows
            // that image at a fixed 10 by 12 instead of a glyph.
            if (GlyphKind == GlyphKind.Down)
            {
                b.GlyphKind = GlyphKind.Next;
            }
            else if (GlyphKind == GlyphKind.Right
                && ImgButtonSource != null)
            {
                b.Content = new Image
                {
                    Source = ImgButtonSource,
                    Width = 10,
                    Height = 12,
                };
            }
            b.Click += Button_Click;
            // A new collection replaces every earlier button, so a second template pass still
            // leaves only one.
            Buttons = new ButtonInfoCollection() { b };
        }

        public GlyphKind GlyphKind
        {
            get
            {
                return (GlyphKind)GetValue(GlyphKindProperty);
            }
            set
            {
                SetValue(GlyphKindProperty, value);
            }
        }

        public ImageSource ImgButtonSource
        {
            get
            {
                return (ImageSource)GetValue(ImgButtonSourceProperty);
            }
            set
            {
                SetValue(ImgButtonSourceProperty, value);
            }
        }

        public event RoutedEventHandler EventButtonClick
        {
            add
            {
                AddHandler(EventButtonClickProperty, value);
            }
            remove
            {
                RemoveHandler(EventButtonClickProperty, value);
            }
        }        

        void Button_Click(object sender, RoutedEventArgs e)
        {
            RouteEvent(EventButtonClickProperty);

            // The open state is read after the handlers have run, so a handler that opens or
            // closes the popup changes which command follows.
            if (IsPopupOpen)
            {
                ClosePopupCommand.Execute(PopupCloseMode.Normal);
            }
            else
            {
                OpenPopupCommand.Execute(PopupCloseMode.Normal);
            }
        }

        /// <summary>
        /// Passing obj sets it as the event source. Without it, WPF reports this control as the
        /// source.
        /// </summary>
        void RouteEvent(RoutedEvent RoutedEvent, object obj = null)
        {
            if (obj != null)
            {
                RaiseEvent(new RoutedEventArgs(RoutedEvent, obj));
            }
            else
            {
                RaiseEvent(new RoutedEventArgs(RoutedEvent));
            }
        }
    }
}
