/*
 * A content control that shows either a named vector icon or an image from a URI, both chosen from
 * a single Source value. The change callbacks form a chain. SetSource routes the value to XamlIcon
 * or ImageSource. Those callbacks set IconType, and SetIconType builds the matching content: a
 * Viewbox around a ContentControl bound to XamlIconResource and Foreground, or an Image bound to
 * ImageSource. Setting an image clears XamlIcon, and a found vector icon clears ImageSource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RalnoRa.UI.Views.CustomControls
{
    public partial class Icon : ContentControl
    {
        // Source: Usado para definir se a source é uma imagem ou um xaml icon.
        public static DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source", typeof(object), typeof(Icon), new PropertyMetadata(null, new PropertyChangedCallback(SetSource)));
        // IconType: Usado para alterar o tipo do icone atual.
        public static DependencyProperty IconTypeProperty = DependencyProperty.RegisterAttached("IconType", typeof(string), typeof(Icon), new PropertyMetadata(null, new PropertyChangedCallback(SetIconType)));
        // ImageSource: Url do icone imagem atual.
        public static DependencyProperty ImageSourceProperty = DependencyProperty.RegisterAttached("ImageSource", typeof(Uri), typeof(Icon), new PropertyMetadata(null, new PropertyChangedCallback(SetImageSource)));
        // XamlIcon: Nome do icone xaml atual.
        public static DependencyProperty XamlIconProperty = DependencyProperty.RegisterAttached("XamlIcon", typeof(string), typeof(Icon), new PropertyMetadata(null, new PropertyChangedCallback(SetXamlIcon)));
        // XamlIconResource: Icone atual.
        public static DependencyProperty XamlIconResourceProperty = DependencyProperty.RegisterAttached("XamlIconResource", typeof(object), typeof(Icon));

        public Icon()
        {
            InitializeComponent();
        }

        public object Source
        {
            get { return this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        public string XamlIcon
        {
            get { return (string)this.GetValue(XamlIconProperty); }
            set { this.SetValue(XamlIconProperty, value); }
        }

        public Uri ImageSource
        {
            get { return (Uri)this.GetValue(ImageSourceProperty); }
            set { this.SetValue(ImageSourceProperty, value); }
        }

        private static void SetIconType(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is Icon)
            {
                Icon icon = d as Icon;

                // A null IconType would throw on ToString.
                string _iconType = icon.GetValue(IconTypeProperty).ToString();
                if (_iconType == "XamlIcon")
                {
                    // For a vector icon, the Viewbox scales the resource to the control's size,
                    // and Foreground is passed through to it.
                    if (icon.Content == null || !(icon.Content is Viewbox))
                    {
                        ContentControl _content = new ContentControl();
                        _content.SetBinding(ContentControl.ContentProperty, new Binding("XamlIconResource") { Source = icon, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        _content.SetBinding(Control.ForegroundProperty, new Binding("Foreground") { Source = icon, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });


                        Viewbox _viewBox = new Viewbox();
                        _viewBox.Child = _content;
                        icon.Content = _viewBox;
                        return;
                    }
                }
                else if (_iconType == "ImageIcon")
                {
                    if (icon.Content == null || !(icon.Content is Image))
                    {
                        Image _image = new Image();
                        _image.SetBinding(Image.SourceProperty, new Binding("ImageSource") { Source = icon, Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                        icon.Content = _image;
                        return;
                    }
                }

                // Other type values, such as the empty string that SetSource writes when a value
                // cannot be used, remove the content.
                if (icon.Content != null)
                    icon.Content = null;
            }
        }

        private static void SetSource(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is Icon)
            {
                Icon icon = d as Icon;

                // A null Source, or one that is neither a Uri nor a string, changes nothing, so
                // the previous icon stays.
                if (icon.Source != null)
                {
                    if (icon.Source is Uri)
                    {
                        icon.ImageSource = (Uri)icon.Source;
                        return;
                    }
                    else if (icon.Source is string)
                    {
                        string _source = icon.Source.ToString();

                        // A string that is a key in the control's own Resources is treated as a
                        // vector icon name before any attempt to read it as a URI.
                        if (!string.IsNullOrEmpty(_source) && icon.Resources.Contains(_source))
                        {
                            icon.XamlIcon = _source;
                            return;
                        }

                        Uri _uri = null;
                        // A string that is neither a resource key nor a well-formed relative or
                        // absolute URI resets every icon property and removes the content.
                        if (Uri.IsWellFormedUriString(_source, UriKind.RelativeOrAbsolute) && Uri.TryCreate(_source, UriKind.RelativeOrAbsolute, out _uri))
                        {
                            icon.ImageSource = _uri;
                            return;
                        }

                        icon.XamlIcon = null;
                        icon.ImageSource = null;
                        icon.SetValue(IconTypeProperty, string.Empty);
                        icon.Content = null;
                        return;
                    }
                }
            }
        }

        private static void SetXamlIcon(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is Icon)
            {
                Icon icon = d as Icon;

                if (!string.IsNullOrEmpty(icon.XamlIcon))
                {
                    // The name is checked against the control's own Resources, but the value is
                    // taken from a new dictionary loaded from the XamlIcons.xaml pack URI on each
                    // call.
                    if (icon.Resources.Contains(icon.XamlIcon))
                    {
                        ResourceDictionary _xamlIcons = new ResourceDictionary();
                        _xamlIcons.Source = new Uri("/RalnoRa.UI;component/Images/XamlIcons.xaml", UriKind.RelativeOrAbsolute);

                        // Clearing ImageSource fires SetImageSource, which briefly sets the type
                        // to an image; the IconType write below then switches it back to the
                        // vector icon.
                        icon.ImageSource = null;

                        icon.SetValue(XamlIconResourceProperty, _xamlIcons[icon.XamlIcon]);
                        icon.SetValue(IconTypeProperty, "XamlIcon");
                        return;
                    }
                }

                // An empty or unknown name clears the shown resource but leaves IconType as it is.
                icon.SetValue(XamlIconResourceProperty, null);
            }
        }

        private static void SetImageSource(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is Icon)
            {
                Icon icon = d as Icon;

                // Clearing XamlIcon fires SetXamlIcon, which empties XamlIconResource.
                if ((icon.ImageSource != null) && (icon.XamlIcon != null))
                    icon.XamlIcon = null;

                // The type becomes image even when ImageSource was set to null.
                icon.SetValue(IconTypeProperty, "ImageIcon");
            }
        }
    }
}
