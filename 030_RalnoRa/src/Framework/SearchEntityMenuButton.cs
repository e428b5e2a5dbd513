/*
 * A menu button that hosts an entity search box; it holds the box's search parameters, its edit
 * width and an optional hint.
 */
using RalnoRa.Entities;

namespace RalnoRa.Framework;

public class SearchEntityMenuButton : MenuButton
{
    private SearchBoxParameters _searchBoxParameters;
    /// <summary>
    /// This default width is kept when the constructor receives a width of zero or less.
    /// </summary>
    private double _editWidth = 150.0;
    public SearchEntityMenuButton(string key, string caption, double editWidth, SearchBoxParameters searchBoxParameters, string hint = null) : base(key, caption, key)
    {
        _searchBoxParameters = searchBoxParameters;
        // Only a positive width replaces the default: 0 or -1 leaves 150, while 200 gives 200.
        if (editWidth > 0.0)
        {
            _editWidth = editWidth;
        }
        Hint = hint;
    }
    public SearchBoxParameters SearchBoxParameters
    {
        get { return _searchBoxParameters; }
        set { _searchBoxParameters = value; }
    }
    public double EditWidth
    {
        get { return _editWidth; }
        set { _editWidth = value; }
    }
}
