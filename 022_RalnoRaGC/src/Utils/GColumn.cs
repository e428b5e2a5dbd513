/*
 * A DevExpress GridColumn with one extra string dependency property, abc, stored through abcP.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace RalnoRa.GC.Utils
{

  public class GColumn : GridColumn
  {

    public GColumn()
    {

    }
    public string abc
    {
      get { return (string)GetValue(abcP); }
      set { SetValue(abcP, value); }
    }

    public static DependencyProperty abcP = DependencyProperty.Register("abc", typeof(string), typeof(GColumn));
  }
}
