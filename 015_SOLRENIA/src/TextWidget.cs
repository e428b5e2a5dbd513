using System.Windows.Media;

namespace SOLRENIA
{
  /// <summary>
  /// A fixed text on the display screen.
  /// </summary>
  public class TextWidget
  {
    public string Text { get; set; }

    public Color Color { get; set; }

    public FontFamily Font { get; set; }
  }
}
