/*
 * Wraps the DevExpress ButtonEdit as a bare button. When the template is applied, the text, border
 * and default button are hidden, and one custom button is built from GlyphKind and
 * ImgButtonSource. Its Click is raised again as the bubbling EventButtonClick routed event, so
 * parents can handle it without reaching the inner ButtonInfo. Both properties are read only at
 * template time, so later changes show only after the template is applied again.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalnoRa.GC.Utils
{
    public class ButtonBox : ButtonEdit
    {
        public static DependencyProperty GlyphKindProperty = DependencyProperty.Register("GlyphKind",
           typeof(GlyphKind), typeof(ButtonBox));

        public static readonly RoutedEvent EventButtonClickProperty = EventManager.RegisterRoutedEvent("EventButtonClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonBox));

        public static DependencyProperty ImgButtonSourceProperty = DependencyProperty.Register("ImgButtonSource",
            typeof(ImageSource), typeof(ButtonBox));

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Turned off so that the custom button below is the only one shown.
            AllowDefaultButton = false;
            ShowText = false;
            ShowBorder = false;

            ButtonInfo b = new ButtonInfo()
            {
                Name = "button",
                GlyphKind = GlyphKind
            };
            // Down is shown as the Apply glyph instead of a dropdown arrow. Any other kind is
            // passed through unchanged.
            if (GlyphKind == GlyphKind.Down)
            {
                b.GlyphKind = GlyphKind.Apply;
            }
            else if (GlyphKind == GlyphKind.Right
                && ImgButtonSource != null)
            {
                // For Right with an image, the image replaces the glyph as content at a fixed 10
                // by 12 size. Right without an image keeps the plain glyph.
                b.Content = new Image
                {
                    Source = ImgButtonSource,
                    Width = 10,
                    Height = 12,
                };
            }
            b.Click += Button_Click;
            // Assigning a new collection replaces any earlier buttons, so each template pass
            // leaves exactly one button.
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
        void Button_Click(object sender, RoutedEventArgs e)
        {
            RouteEvent(EventButtonClickProperty);
        }

        /// <summary>
        /// When obj is given, the new args carry it as Source. Otherwise WPF reports this control
        /// as the source when the event is raised.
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
