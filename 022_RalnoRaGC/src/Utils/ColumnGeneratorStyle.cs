/*
 * A WPF Style targeting DevExpress GridColumn whose string properties write straight into its
 * setters, so it can be declared in XAML with attributes such as FieldName. Each property setter
 * stores a backing field and calls UpdateSetter, which either replaces the value of an existing
 * Setter for that dependency property or appends a new one.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace RalnoRa.GC.Utils
{
  public class ColumnGeneratorStyle : Style
  {
    #region Members        
    private string _fieldName;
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
      // Fixing TargetType here lets the setters refer to GridColumn dependency properties.
      TargetType = typeof(GridColumn);
    }

    /// <summary>
    /// Assigning a property twice still leaves one setter: Header set to "A" and then "B" ends as a
    /// single HeaderProperty setter holding "B".
    /// </summary>
    private void UpdateSetter(DependencyProperty property, object value)
    {
      foreach (SetterBase setterBase in Setters)
      {
        Setter setter = setterBase as Setter;
        if (setter != null && setter.Property == property)
        {
          setter.Value = value;
          return;
        }
      }
      Setters.Add(new Setter(property, value));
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
        UpdateSetter(GridColumn.FieldNameProperty, _fieldName);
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
        UpdateSetter(GridColumn.HeaderProperty, _header);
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
        UpdateSetter(GridColumn.WidthProperty, _width);
      }
    } 
    #endregion
  }
}
