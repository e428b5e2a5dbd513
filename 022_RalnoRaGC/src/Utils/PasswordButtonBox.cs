/*
 * Shows a password editor with a toggle button that reveals the text. The edit template is swapped
 * for PasswordButtonBoxTemplate from a resource dictionary, and the toggle's checked state is
 * copied into IsPasswordVisible for that template to use. Losing keyboard focus hides the password
 * again and unchecks the toggle. While IsReadOnly is set, every key press is swallowed before the
 * base editor sees it.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace RalnoRa.GC.Utils
{
    public class PasswordButtonBox : DevExpress.Xpf.Editors.ButtonEdit
    {
        public static DependencyProperty IsPasswordVisibleProperty = DependencyProperty.Register("IsPasswordVisible",
           typeof(bool), typeof(PasswordButtonBox));

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AllowDefaultButton = false;
            // Turned off so that focus cannot land on the outer control itself.
            Focusable = false;

            BitmapImage _image = new BitmapImage();
            _image.BeginInit();
            _image.UriSource = new Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/view_image.png");
            _image.EndInit();

            Image img = new Image
            {
                Source = _image,
                Margin = new Thickness(3),
            };

            // A Toggle button keeps its checked state between clicks, and OnButtonInfoClick reads
            // that state as the reveal flag.
            ButtonInfo view = new ButtonInfo
            {
                Name = "btInfo",
                GlyphKind = GlyphKind.Right,
                ButtonKind = DevExpress.Xpf.Editors.ButtonKind.Toggle,
                Content = img
            };
            PreviewLostKeyboardFocus += PasswordButtonBox_PreviewLostKeyboardFocus;
            ResourceDictionary resDict = new ResourceDictionary();
            resDict.Source = new Uri("/RalnoRa.GC;component/DataTemplates/VariousTemplates.xaml", UriKind.RelativeOrAbsolute);
            // The template is taken by key from a dictionary that is loaded again on each
            // OnApplyTemplate call.
            EditTemplate = (ControlTemplate)resDict["PasswordButtonBoxTemplate"];
            view.Click += OnButtonInfoClick;
            
            Buttons = new ButtonInfoCollection() { view };
        }

        public bool IsPasswordVisible
        {
            get
            {
                return (bool)GetValue(IsPasswordVisibleProperty);
            }
            set
            {
                SetValue(IsPasswordVisibleProperty, value);
            }
        }

        void OnButtonInfoClick(object sender, RoutedEventArgs e)
        {
            var btToggle = sender as ToggleButton;
            // A null IsChecked counts as unchecked, so only an explicit true shows the password.
            if (btToggle.IsChecked.HasValue && btToggle.IsChecked.Value)
            {
                IsPasswordVisible = true;
            }
            else
            {
                IsPasswordVisible = false;
            }
        }

        void PasswordButtonBox_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Also unchecks the first button, which is the toggle created in OnApplyTemplate, so
            // the button and the flag stay in agreement.
            IsPasswordVisible = false;
            ((DevExpress.Xpf.Editors.ButtonInfo)Buttons.ElementAt(0)).IsChecked = false;
        }
    }
}
