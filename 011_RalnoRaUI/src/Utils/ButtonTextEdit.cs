/*
 * A DevExpress ButtonEdit that swaps its default button for a single image button and re-raises
 * that button's click as its own bubbling ButtonClick routed event. The image source, size and
 * visibility come from the dependency properties below. They are read once, when the template is
 * applied.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using System.Windows.Media;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// Based on: http://stackoverflow.com/questions/7866770/devxpress-textbox-with-optional-internal-image-button
    /// </summary>
    public class ButtonTextEdit : ButtonEdit
    {
        #region ImageSource DependencyProperty

        /// <summary>
        /// To specify image source for the button which is there in textbox
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource",
            typeof(ImageSource),
            typeof(ButtonTextEdit), new PropertyMetadata(null));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        #endregion ImageSource Dependency Property

        #region Events

        /// <summary>
        /// Bubbling routing lets ancestors of the editor handle a click on the inner button, as
        /// well as handlers attached to the editor itself.
        /// </summary>
        public static readonly RoutedEvent ButtonClickProperty =
            EventManager.RegisterRoutedEvent("ButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ButtonTextEdit));

        // Provide CLR accessors for the event
        public event RoutedEventHandler ButtonClick
        {
            add { AddHandler(ButtonClickProperty, value); }
            remove { RemoveHandler(ButtonClickProperty, value); }
        }
        #endregion Events

        /// <summary>
        /// Width and height both default to 16. They are copied in OnApplyTemplate rather than
        /// bound, so changing them afterwards does not resize an existing image.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight",
            typeof(double),
            typeof(ButtonTextEdit), new PropertyMetadata(16d));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth",
            typeof(double),
            typeof(ButtonTextEdit), new PropertyMetadata(16d));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageVisibilityProperty = DependencyProperty.Register("ImageVisibility",
            typeof(Visibility),
            typeof(ButtonTextEdit), new PropertyMetadata(Visibility.Visible));

        public Visibility ImageVisibility
        {
            get { return (Visibility)GetValue(ImageVisibilityProperty); }
            set { SetValue(ImageVisibilityProperty, value); }
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // With the editor's own default button turned off, the button built below is the only
            // one shown.
            AllowDefaultButton = false;

            // Source, size and visibility are assigned as plain values, not bindings, so later
            // property changes take effect only on the next template application.
            System.Windows.Controls.Image image = new Image()
            {
                Source = ImageSource,
                Margin = new Thickness(2),
                Width = this.ImageWidth,
                Height = this.ImageHeight,
            };

            ButtonInfo info = new ButtonInfo()
            {
                Name = "btInfo",
                GlyphKind = DevExpress.Xpf.Editors.GlyphKind.Apply,
                Content = image,
                Visibility = this.ImageVisibility,
            };

            info.Click += btInfo_Click;

            // Assigning a new collection replaces any buttons set earlier, so after each template
            // application exactly one button exists.
            var infos = new ButtonInfoCollection();
            infos.Add(info);

            Buttons = infos;
        }

        /// <summary>
        /// Turns the inner button's Click into this control's ButtonClick, raised with this editor
        /// as the source.
        /// </summary>
        void btInfo_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ButtonClickProperty));
        }
    }
}
