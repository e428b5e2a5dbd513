/*
 * A menu group shown as a gallery: it holds the name of its selected item, a column count, whether
 * items can be selected, and whether item captions and descriptions are shown.
 */
namespace RalnoRa.Framework;

public class GalleryMenuGroup : MenuGroup
{
    private string _selectedItem;
    private int _colCount;
    /// <summary>
    /// Item selection is on unless it is turned off.
    /// </summary>
    private bool _allowItemSelection = true;
    /// <summary>
    /// When no selected item is given, it starts as an empty string.
    /// </summary>
    public GalleryMenuGroup(string selectedItem = "")
    {
        _selectedItem = selectedItem;
    }
    public string SelectedItem
    {
        get { return _selectedItem; }
        set { _selectedItem = value; }
    }
    public int ColCount
    {
        get { return _colCount; }
        set { _colCount = value; }
    }
    public bool AllowItemSelection
    {
        get { return _allowItemSelection; }
        set { _allowItemSelection = value; }
    }
    /// <summary>Whether the gallery items show their captions and descriptions (both by default).</summary>
    public bool IsItemCaptionVisible { get; set; } = true;
    public bool IsItemDescriptionVisible { get; set; } = true;
}
