/*
 * Extends ButtonEdit with one image button to the right of the editable text and keeps the
 * DevExpress default button out. The image's source, size and visibility come from dependency
 * properties. These are read once in OnApplyTemplate and copied into a new Image, so later changes
 * take effect only if the template is applied again. A click on that button is raised again as the
 * bubbling ButtonClick routed event.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RalnoRa.GC.Utils
{
    public class ButtonTextEdit : ButtonEdit
    {
        public static readonly DependencyProperty ImageSourceProperty
           = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ButtonTextEdit), new PropertyMetadata(null));

        public static readonly RoutedEvent ButtonClickProperty
           = EventManager.RegisterRoutedEvent("ButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonTextEdit));

        /// <summary>
        /// Height and width both default to 16, which gives a 16 by 16 image when neither is set.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty
          = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ButtonTextEdit), new PropertyMetadata(16D));

        public static readonly DependencyProperty ImageWidthProperty
          = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ButtonTextEdit), new PropertyMetadata(16D));

        /// <summary>
        /// This value is set on the ButtonInfo itself in OnApplyTemplate, so it governs the whole
        /// button, not only the picture inside it.
        /// </summary>
        public static readonly DependencyProperty ImageVisibilityProperty
          = DependencyProperty.Register("ImageVisibility", typeof(Visibility), typeof(ButtonTextEdit), new PropertyMetadata(Visibility.Visible));

        public double ImageHeight
        {
            get
            {
                return (double)GetValue(ImageHeightProperty);
            }
            set
            {
                SetValue(ImageHeightProperty, value);
            }
        }

        public double ImageWidth
        {
            get
            {
                return (double)GetValue(ImageWidthProperty);
            }
            set
            {
                SetValue(ImageWidthProperty, value);
            }
        }

        public Visibility ImageVisibility
        {
            get
            {
                return (Visibility)GetValue(ImageVisibilityProperty);
            }
            set
            {
                SetValue(ImageVisibilityProperty, value);
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return (ImageSource)GetValue(ImageSourceProperty);
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }

        public event RoutedEventHandler ButtonClick
        {
            add
            {
                AddHandler(ButtonClickProperty, value);
            }
            remove
            {
                RemoveHandler(ButtonClickProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AllowDefaultButton = false;


            // The margin of 2 on each side keeps the picture off the button edge. Source and size
            // are copied from the properties at this moment; they are not bindings.
            Image img = new Image
            {
                Source = ImageSource,
                Margin = new Thickness(2),
                Width = ImageWidth,
                Height = ImageHeight
            };

            ButtonInfo b = new ButtonInfo
            {
                Name = "btInfo",
                GlyphKind = GlyphKind.Right,
                Content = img,
                Visibility = ImageVisibility
            };

            b.Click += btInfo_Click;

            // Replaces the whole button collection, so the image button is the only one.
            Buttons = new ButtonInfoCollection() { b };
        }

        void btInfo_Click(object sender, RoutedEventArgs e)
        {
            // The args carry no explicit source, so handlers up the tree see this control as the
            // source.
            RaiseEvent(new RoutedEventArgs(ButtonClickProperty));
        }
    }
}
