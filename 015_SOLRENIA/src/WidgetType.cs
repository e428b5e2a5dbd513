namespace SOLRENIA
{
  /// <summary>
  /// The kind of widget stored with each widget's JSON in Config.Widgets.
  /// </summary>
  public enum WidgetType
  {
    Text,
    Query
  }
}
