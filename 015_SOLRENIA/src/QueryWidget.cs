using System.Windows.Media;

namespace SOLRENIA
{
  /// <summary>
  /// Shows the first value of an SQL query on the current database, refreshed every RefreshTime seconds.
  /// </summary>
  public class QueryWidget
  {
    public string Query { get; set; }

    public Color Color { get; set; }

    public FontFamily Font { get; set; }

    public int RefreshTime { get; set; }
  }
}
