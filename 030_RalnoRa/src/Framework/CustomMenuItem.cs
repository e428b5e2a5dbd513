/*
 * A menu item that carries a string identifier and a view model; both are set by the constructor
 * and can be replaced later through their properties.
 */
namespace RalnoRa.Framework;

public class CustomMenuItem : MenuItem
{
    private ViewModelBase _dataContext;
    private string _identifier;
    public ViewModelBase DataContext
    {
        get { return _dataContext; }
        set { _dataContext = value; }
    }
    public string Identifier
    {
        get { return _identifier; }
        set { _identifier = value; }
    }
    public CustomMenuItem(string identifier, ViewModelBase dataContext)
    {
        _identifier = identifier;
        _dataContext = dataContext;
    }
}
