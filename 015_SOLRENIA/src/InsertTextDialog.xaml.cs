/*
 * Dialog for creating or editing a text widget, with no refresh time. The defaults are Arial and
 * opaque black, and an existing widget's values replace them. The button stores the edits and
 * closes the dialog with a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace SOLRENIA
{
  /// <summary>
  /// Interaction logic for InsertTextDialog.xaml
  /// </summary>
  public partial class InsertTextDialog : Window
  {
    private TextWidget _widget;

    public InsertTextDialog()
    {
      InitializeComponent();

      var uri = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName() + ";component" + "/resources/icons/16x16/font.png", UriKind.RelativeOrAbsolute);
      Icon = new BitmapImage(uri);

      uiFontChooser.Font = new FontFamily("Arial");
      uiColorChooser.Color = new Color() { R = 0, G = 0, B = 0, A = 255 };
    }

    public InsertTextDialog(TextWidget widget)
      : this()
    {  
      _widget = widget;
      uiText.Text = widget.Text;
      uiColorChooser.Color = widget.Color;
      uiFontChooser.Font = widget.Font;
    }

    public TextWidget Widget
    {
      get { return _widget; }
      set { _widget = value; }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // With no widget passed in, a new one is created. Otherwise the given instance is changed in
      // place, so the caller's object sees the edits too.
      if (_widget == null)
      {
        _widget = new TextWidget();
      }

      _widget.Text = uiText.Text;
      _widget.Color = uiColorChooser.Color;
      _widget.Font = uiFontChooser.Font;
      Widget = _widget;
      DialogResult = true;
    }
  }
}
