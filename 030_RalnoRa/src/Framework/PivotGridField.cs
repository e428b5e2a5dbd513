/*
 * Describes one pivot grid field: its name, its caption, the data field it reads, the area it is
 * placed in and the format applied to its cells.
 */
namespace RalnoRa.Framework;

public class PivotGridField
{
    private string _name;
    private string _caption;
    private string _fieldName;
    private PivotFieldArea _area;
    private string _cellFormat;
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }
    public string Caption
    {
        get { return _caption; }
        set { _caption = value; }
    }
    public string FieldName
    {
        get { return _fieldName; }
        set { _fieldName = value; }
    }
    public PivotFieldArea Area
    {
        get { return _area; }
        set { _area = value; }
    }
    public string CellFormat
    {
        get { return _cellFormat; }
        set { _cellFormat = value; }
    }
}
