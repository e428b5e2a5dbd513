/*
 * Modal dialog that returns a colour. Clicking the button copies the chooser's colour into Color
 * and closes the dialog with a true DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SOLRENIA
{
  /// <summary>
  /// Interaction logic for ColorChooserDialog.xaml
  /// </summary>
  public partial class ColorChooserDialog : Window
  {
    public ColorChooserDialog()
    {
      InitializeComponent();

     

    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Color = uiColorChooser.Color;
        DialogResult = true;
    }

    public Color Color {get;set;}
    
  }
}
