using DevExpress.Xpf.Grid;
using System.Windows;

namespace RalnoRa.GC.Utils
{
  public class ColumnGeneratorStyle : Style
  {
    #region Members        
    private static string _fieldName;
    private string _header;
    private string _visible;
    private string _readOnly;
    private string _cellTemplate;
    private string _tag;
    private string _editSettings;
    private string _sortMode;
    private string _width;
    #endregion

    #region Constructors
    public ColumnGeneratorStyle() : base()
    {
      // The target type must be GridColumn because every setter targets a GridColumn dependency
      // property.
      TargetType = typeof(GridColumn);
      Setters.Add(new Setter(GridColumn.FieldNameProperty, _fieldName));
      Setters.Add(new Setter(GridColumn.HeaderProperty, _header));
      Setters.Add(new Setter(GridColumn.WidthProperty, _width));
    }
    #endregion

    #region Public Properties
    public string FieldName
    {
      get
      {
        return _fieldName;
      }
      set
      {
        _fieldName = value;
      }
    }
    public string Header
    {
      get
      {
        return _header;
      }
      set
      {
        _header = value;
      }
    }
    public string Width
    {
      get
      {
        return _width;
      }
      set
      {
        _width = value;
      }
    } 
    #endregion
  }
}
