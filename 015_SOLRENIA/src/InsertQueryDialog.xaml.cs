/*
 * Dialog for creating or editing a query widget. The parameterless constructor sets defaults
 * (Arial, opaque black, a refresh time of 60). The widget constructor chains to it and then
 * replaces those defaults with the widget's values. The button writes the fields back and exposes
 * the result through Widget.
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
  /// Interaction logic for InsertQueryDialog.xaml
  /// </summary>
  public partial class InsertQueryDialog : Window
  {
    private QueryWidget _queryWidget;

    public InsertQueryDialog()
    {
      InitializeComponent();

      var uri = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName() + ";component" + "/resources/icons/16x16/database-execute.png", UriKind.RelativeOrAbsolute);
      Icon = new BitmapImage(uri);
      
      uiFontChooser.Font = new FontFamily("Arial");
      uiColorChooser.Color = new Color() { R = 0, G = 0, B = 0, A = 255 };
      uiRefreshTime.EditValue = 60;
    }

    /// <summary>
    /// Chaining to this() runs InitializeComponent first, so the controls exist before they are
    /// filled. The passed widget is kept and later edited in place.
    /// </summary>
    public InsertQueryDialog(QueryWidget widget)
      : this()
    {
      _queryWidget = widget;
      uiText.Text = widget.Query;
      uiColorChooser.Color = widget.Color;
      uiFontChooser.Font = widget.Font;
      uiRefreshTime.EditValue = widget.RefreshTime;
    }

    public QueryWidget Widget
    {
      get;
      set;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // A refresh time of zero or less keeps the dialog open, shows a warning and puts focus back
      // on the field.
      if ((int)uiRefreshTime.EditValue > 0)
      {
        if (_queryWidget == null)
        {
          _queryWidget = new QueryWidget();
        }

        _queryWidget.Query = uiText.Text;
        _queryWidget.Color = uiColorChooser.Color;
        _queryWidget.Font = uiFontChooser.Font;
        _queryWidget.RefreshTime = (int)uiRefreshTime.EditValue;
        Widget = _queryWidget;
        DialogResult = true;
      }
      else
      {
        MessageBox.Show("O tempo de atualização sem de ser superior a 0", "Aviso");
        uiRefreshTime.Focus();
      }
    }
  }
}
